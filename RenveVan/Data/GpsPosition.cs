/*
 * Holds a latitude and longitude pair as doubles.
 */
namespace RenveVan.Data
{
    public class GpsPosition
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
