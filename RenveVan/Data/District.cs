/*
 * Describes a district with its regions, website and committee flag.
 */
namespace RenveVan.Data {
    public class District {
        public int Id { get; set;  }
        public string Uuid { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Website { get; set; }
        public Region[] Regions { get; set; }
        public bool HasCommittee { get; set; }

        /// <summary>
        /// Always "DISTRICT", a fixed type tag not stored with the other properties.
        /// </summary>
        public string Type{
            get
            {
                return "DISTRICT";
            }
        }
    }
}
