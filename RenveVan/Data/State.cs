/*
 * State is an id and name pair.
 */
namespace RenveVan.Data
{
    public class State
    {
        public string Id { get; set; }
        
        public string Name { get; set; }

        /// <summary>
        /// Returning Name means any string conversion of a State shows its display name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
