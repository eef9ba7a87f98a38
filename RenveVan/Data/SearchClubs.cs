/*
 * SearchClubs holds a named club search, with its query text and its result list.
 */
using System.Collections.ObjectModel;

namespace RenveVan.Data
{
    public class SearchClubs
    {
        public string Name { get; set; }
        
        public string Text { get; set; }

        public Collection<Club> Results { get; set; }
        
        /// <summary>
        /// The parameterless constructor chains to the named one, so every construction starts with
        /// empty text and a non-null, empty Results collection.
        /// </summary>
        public SearchClubs() : this("")
        {
        }

        public SearchClubs(string name)
        {
            Name = name;
            Text = "";
            Results = new Collection<Club>();
        }
    }
}
