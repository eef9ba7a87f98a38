/*
 * Identifies a news source by numeric id and display name.
 */
namespace RenveVan.Data
{
    public class NewsSource
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
