/*
 * Inverts a bool in both directions, so a two-way binding round-trips.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool, or the cast throws.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
