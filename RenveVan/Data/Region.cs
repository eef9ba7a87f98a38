/*
 * Region describes a region and the zones it contains.
 */
namespace RenveVan.Data
{
    public class Region
    {
        public int Id { get; set; }

        public string Uuid { get; set; }
        
        public string Name { get; set; }

        public string FullName { get; set; }

        public string Website { get; set; }
        
        public Zone[] Zones { get; set; }
        
        public bool HasCommittee { get; set; }

        /// <summary>
        /// The fixed value REGION, matched by ZONE on Zone, lets shared code tell the two kinds
        /// apart.
        /// </summary>
        public string Type => "REGION";
    }
}
