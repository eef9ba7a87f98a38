/*
 * Holds a postal address with value-based equality. Equals and GetHashCode both go through Hash,
 * which joins the trimmed component fields into one key, so addresses whose trimmed parts match
 * compare equal and hash alike. Clone copies the component fields into a new instance.
 */
using System;

namespace RenveVan.Data
{
    public class Address
    {
        public string Street { get; set; }
        public string PoBox { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Formatted { get; set; }

        /// <summary>
        /// Equality needs the exact same run-time type, so a derived-class instance never equals a
        /// plain Address. Otherwise it compares Hash keys, which means a null field matches an
        /// empty one and surrounding spaces are ignored, while letter case still matters.
        /// </summary>
        public override bool Equals(Object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                Address address = (Address)obj;
                return this.Hash().Equals(address.Hash());
            }
        }

        /// <summary>
        /// Hashes the same fields that Equals compares, so equal addresses hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Hash().GetHashCode();
        }

        /// <summary>
        /// Builds the key from six fields, each trimmed (null or empty becomes empty) and followed
        /// by a separator character; Formatted is left out. The separator keeps field boundaries
        /// apart: Street "AB" with empty PoBox and Street "A" with PoBox "B" produce different
        /// keys.
        /// </summary>
        internal String Hash()
        {
            string hash = string.Empty;
            string SEP = "\u0000";
            hash += (!string.IsNullOrEmpty(this.Street) ? this.Street.Trim() : string.Empty) + SEP;
            hash += (!string.IsNullOrEmpty(this.PoBox) ? this.PoBox.Trim() : string.Empty) + SEP;
            hash += (!string.IsNullOrEmpty(this.PostalCode) ? this.PostalCode.Trim() : string.Empty) + SEP;
            hash += (!string.IsNullOrEmpty(this.City) ? this.City.Trim() : string.Empty) + SEP;
            hash += (!string.IsNullOrEmpty(this.State) ? this.State.Trim() : string.Empty) + SEP;
            hash += (!string.IsNullOrEmpty(this.Country) ? this.Country.Trim() : string.Empty) + SEP;

            return hash;
        }

        /// <summary>
        /// Copies the six component fields only; Formatted is not set, so it is null on the copy.
        /// </summary>
        public Address Clone()
        {
            return new Address
            {
                Street = Street,
                PoBox = PoBox,
                PostalCode = PostalCode,
                City = City,
                State = State,
                Country = Country
            };
        }
    }
}
