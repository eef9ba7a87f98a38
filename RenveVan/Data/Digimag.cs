/*
 * Describes a digital magazine entry; FlagImage builds an image name by prefixing the Flag code.
 */
namespace RenveVan.Data
{
    public class Digimag
    {
        public string Flag { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }

        public string FlagImage
        {
            get { return "Flags_" + Flag; }
        }
    }
}
