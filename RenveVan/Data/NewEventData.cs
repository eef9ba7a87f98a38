/*
 * Supplies the choices for a new event: the calendars, each with its own list of locations.
 * NewEvent's Calendar and Location hold items of these types.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class NewEventData
    {
        public class Calendar
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<CalendarLocation> Locations { get; set; }
        }

        public class CalendarLocation
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public List<Calendar> Calendars { get; set; }
    }
}
