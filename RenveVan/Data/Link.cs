/*
 * Describes a link by title, URI and type string.
 */
namespace RenveVan.Data
{
    public class Link
    {
        public string Title { get; set; }
        public string Uri { get; set; }
        public string Type { get; set; }
    }
}
