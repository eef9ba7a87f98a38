/*
 * Sorts calendar events into groups keyed by the month and year of their start date, so a list
 * view can show one section per month. Each group can also be enumerated as its own events.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenveVan.Data;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    ///     Group of calendar events sharing the same month.
    /// </summary>
    public class CalendarEventGroup : IEnumerable<CalendarEvent>
    {
        public string Title { get; private set; }

        public List<CalendarEvent> Events { get; private set; }

        public CalendarEventGroup(string title)
        {
            Title = title;
            Events = new List<CalendarEvent>();
        }

        public static ObservableCollection<CalendarEventGroup> CreateGroups(IEnumerable<CalendarEvent> entries)
        {
            var groups = new Dictionary<string, CalendarEventGroup>();
            foreach (var entry in entries)
            {
                // The format string starts with a space, so every key and title begins with a
                // space, and the month name follows the current culture.
                var key = $"{entry.StartDate: MMMM yyyy}";
                if (!groups.TryGetValue(key, out var group))
                {
                    group = new CalendarEventGroup(key);
                    groups.Add(key, group);
                }

                group.Events.Add(entry);
            }

            // Nothing is sorted here, so the group order comes from the input order and the
            // dictionary's enumeration.
            return new ObservableCollection<CalendarEventGroup>(groups.Values);
        }

        /// <summary>
        /// Both enumerators hand out the events list, so a group can serve directly as the item
        /// source of its section.
        /// </summary>
        IEnumerator<CalendarEvent> IEnumerable<CalendarEvent>.GetEnumerator()
        {
            return Events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Events.GetEnumerator();
        }
    }
}
