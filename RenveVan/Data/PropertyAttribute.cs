/*
 * An attribute that tags a target with a Group name string.
 */
using System;

namespace RenveVan.Data
{
    public class PropertyAttribute : Attribute
    {
        public string Group { get; set; }
    }
}
