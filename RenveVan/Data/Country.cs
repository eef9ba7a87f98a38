/*
 * Names a country and lists its states. ToString returns Name, so text display of the object shows
 * the name, or null if unset.
 */
using System;
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class Country
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IList<State> States { get; set; }

        public override String ToString()
        {
            return Name;
        }
    }
}
