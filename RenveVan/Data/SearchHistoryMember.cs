/*
 * SearchHistoryMember is a member search-history entry that can be stored as the single string
 * Uuid_Name. ToString writes that format and the string constructor reads it back.
 */
using System;

namespace RenveVan.Data
{
    public class SearchHistoryMember
    {
        public string Uuid { get; set; }
        
        public string Name { get; set; }

        public SearchHistoryMember()
        {
        }
        
        public SearchHistoryMember(string stringifiedObject)
        {
            // The split limit of 2 cuts only at the first underscore, so "a1_Jo_Ann" gives Uuid a1
            // and Name Jo_Ann. Input with no underscore throws ArgumentException.
            var parameters = stringifiedObject.Split(new[] {'_'}, 2);
            if (parameters.Length != 2) throw new ArgumentException("Invalid object", nameof(stringifiedObject));

            Uuid = parameters[0];
            Name = parameters[1];
        }

        public override string ToString()
        {
            return Uuid + "_" + Name;
        }
    }
}
