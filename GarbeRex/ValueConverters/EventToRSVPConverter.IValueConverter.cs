/*
 * Builds the image name for an event's yes or no RSVP button. The parameter states which answer
 * the button stands for.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class EventToRSVPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent == null)
            {
                return null;
            }

            var attending = parameter as string;
            // "YES" selects "Actions_Yes" and any other string selects "Actions_No". A null
            // parameter, or a null Attending on the event, throws.
            var suffix = "Actions_" + (attending.Equals("YES") ? "Yes" : "No");

            // Precedence: the button matching the current answer is Active, and the others are
            // Inactive when a registration URL exists.
            if (calendarEvent.Attending.Equals(attending))
            {
                suffix += "Active";
            }
            else if (!string.IsNullOrEmpty(calendarEvent.RegistrationUrl))
            {
                suffix += "Inactive";
            }
            else
            {
                // Without a URL the button is Disabled when registration is off, e.g. parameter
                // "NO", Attending "YES", registration off gives "Actions_NoDisabled".
                suffix += !calendarEvent.RegistrationEnabled ? "Disabled" : "Inactive";
            }

            return suffix;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
