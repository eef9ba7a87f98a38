/*
 * XY pairs a string X with a double Y.
 */
namespace RenveVan.Data
{
    public class XY
    {
        public string X { get; set; }
        
        public double Y { get; set; }
    }
}
