/*
 * Zone describes a zone record, which a Region lists in its Zones.
 */
namespace RenveVan.Data
{
    public class Zone
    {
        public int Id { get; set; }

        public string Uuid { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Website { get; set; }

        public bool HasCommittee { get; set; }

        /// <summary>
        /// The fixed value ZONE mirrors REGION on Region, so the two kinds can be told apart.
        /// </summary>
        public string Type => "ZONE";
    }
}
