/*
 * ShareConfiguration holds data-sharing settings: an enable switch, when and from which user agent
 * the sharing was accepted, a disclaimer, and a list of fields that can each be titled, valued and
 * enabled on their own.
 */
using System;
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class ShareConfiguration
    {
        public bool Enable { get; set; }
        
        /// <summary>
        /// This is nullable, so a configuration can exist without any acceptance time recorded.
        /// </summary>
        public DateTime? AcceptDateTime { get; set; }
        
        public string AcceptUseragent { get; set; }
        
        public string Disclaimer { get; set; }

        public List<ShareConfigurationField> Fields { get; set; }

        public class ShareConfigurationField
        {
            public string Field { get; set; }
            
            public string Title { get; set; }
            
            public string Value { get; set; }
            
            public bool Enable { get; set; }
        }
    }
}
