/*
 * Chooses a calendar event's background colour; any value that is not a CalendarEvent gives null.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public class EventToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent == null)
            {
                return null;
            }

            // Events with unanswered questions get a fixed hex colour instead of the resource
            // colour.
            if (calendarEvent.HasUnansweredQuestions)
            {
                return Color.FromHex("FABF0C");
            }

            // Otherwise the colour is looked up by the resource key from AppProps.
            return App.LookupResource<Color>(AppProps.CalendarEventBackgroundColor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
