/*
 * Groups MDCountry and Club lists in one container, using public fields.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class ClubsMDCountries
    {
        public IList<MDCountry> MDCountries;
        public IList<Club> Clubs; 
    }
}
