/*
 * Decides whether a registration-state label is visible for a calendar event, optionally inverted.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class SubscriptionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameterInvert, CultureInfo culture)
        {
            var visible = false;
            var calendarEvent = value as CalendarEvent;
            if (calendarEvent != null)
            {
                // Visible only when the event has a registration that is not enabled; a value that
                // is not an event gives false, or true when inverted.
                visible = calendarEvent.HasRegistration && !calendarEvent.RegistrationEnabled;
            }

            // Turn around labels if required
            if (parameterInvert is true)
            {
                visible = !visible;
            }

            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
