namespace RenveVan.Data
{
    /// <summary>
    /// A multi-district's country as offered by the club filter; Id is the multi-district number
    /// (e.g. "102") and Flag the flag image.
    /// </summary>
    public class MDCountry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Flag { get; set; }
    }
}
