/*
 * Records a certification by year, type and the number of years it stays valid.
 */
using System;

namespace RenveVan.Data
{
    public class Certification
    {
        public int Year { get; set; }
        public string Type { get; set; }
        public int ValidityYears { get; set; }
    }
}
