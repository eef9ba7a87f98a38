/*
 * Describes a meeting by day and time text, description and address.
 */
namespace RenveVan.Data
{
    public class Meeting
    {
        public string DayTime { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
    }
}
