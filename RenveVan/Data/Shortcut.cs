/*
 * Shortcut is a plain record of a type, an image, a title and a URL.
 */
namespace RenveVan.Data
{
    public class Shortcut
    {
        public string Type { get; set; }

        public string Image { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }
    }
}
