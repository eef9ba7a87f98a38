/*
 * Describes one app release by version string, build and date.
 */
using System;

namespace RenveVan.Data
{
    public class AppRelease
    {
        public string Version { get; set; }
        public string Build { get; set; }
        public DateTime Date { get; set; }
    }
}
