/*
 * Holds a place's contact details and coordinates. It renders them as a one-line query string or
 * as a multi-line display string.
 */
using System;

namespace RenveVan.Data
{
    public class Location
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Www { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Joins the parts into "Address, Country - PostalCode City". Country and postal code
        /// appear only when City is set, and each empty part is skipped along with its separator.
        /// </summary>
        public string ToQueryString()
        {
            string str = string.Empty;
            if (!string.IsNullOrEmpty(this.Address))
            {
                str += this.Address + ", ";
            }
            if (!string.IsNullOrEmpty(this.City))
            {
                if (!string.IsNullOrEmpty(this.Country))
                {
                    str += this.Country + " - ";
                }
                if (!string.IsNullOrEmpty(this.PostalCode))
                {
                    str += this.PostalCode + " ";
                }
                str += this.City;
            }
            return str.Trim();
        }

        /// <summary>
        /// Uses the same layout as ToQueryString but puts Name first and uses line breaks instead
        /// of the comma. The final Trim strips the trailing newline left when City is absent.
        /// </summary>
        public override string ToString()
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(this.Name))
            {
                result += this.Name + "\n";
            }
            if (!string.IsNullOrEmpty(this.Address))
            {
                result += this.Address + "\n";
            }
            if (!string.IsNullOrEmpty(this.City))
            {
                if (!string.IsNullOrEmpty(this.Country))
                {
                    result += this.Country + " - ";
                }
                if (!string.IsNullOrEmpty(this.PostalCode))
                {
                    result += this.PostalCode + " ";
                }
                result += this.City;
            }
            return result.Trim();
        }
    }
}
