/*
 * Chooses a calendar event's title colour; any value that is not a CalendarEvent gives null.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public class EventToTitleTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent == null)
            {
                return null;
            }

            // It checks the same HasUnansweredQuestions flag as EventToBackgroundColorConverter
            // and switches to black text on the highlighted background.
            if (calendarEvent.HasUnansweredQuestions)
            {
                return Color.Black;
            }

            // Otherwise the colour comes from the "primaryTextColor" resource.
            return App.LookupResource<Color>("primaryTextColor");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
