/*
 * Records an award by its year, type and display label.
 */
using System;

namespace RenveVan.Data
{
    public class Award
    {
        public int Year { get; set; }
        public string Type { get; set; }
        public string Label { get; set; }
    }
}
