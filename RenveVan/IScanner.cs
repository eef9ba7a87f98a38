/*
 * IScanner is a single-method contract for starting a scan.
 */
using RenveVan.Data;

namespace RenveVan
{
    public interface IScanner
    {
        /// <summary>
        /// The CalendarEvent argument is optional and defaults to null.
        /// </summary>
        void Scan(CalendarEvent calendarEvent = null);
    }
}
