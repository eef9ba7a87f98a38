/*
 * SearchMembers holds a named member search, with its query text and its result list.
 */
using System.Collections.ObjectModel;

namespace RenveVan.Data
{
    public class SearchMembers
    {
        public string Name { get; set; }
        
        public string Text { get; set; }

        public Collection<Member> Results { get; set; }
        
        /// <summary>
        /// Chaining to the named constructor gives empty text and a ready, empty Results
        /// collection.
        /// </summary>
        public SearchMembers() : this("")
        {
        }

        public SearchMembers(string name)
        {
            Name = name;
            Text = "";
            Results = new Collection<Member>();
        }
    }
}
