/*
 * Maps an attendance string to a bool for bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class AttendingToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact, case-sensitive "YES" gives true; a null value throws, and a
            // non-string throws InvalidCastException.
            return ((string)value).Equals("YES");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
