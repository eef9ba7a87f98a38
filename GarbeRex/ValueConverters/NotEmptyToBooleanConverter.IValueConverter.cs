/*
 * Reports whether a bound value is non-empty, using the same rules as EmptyToBooleanConverter,
 * negated.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class NotEmptyToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool empty;
            if (value == null || value is string)
            {
                empty = string.IsNullOrEmpty((string)value);
            }
            else if (value is double)
            {
                // A double counts only when its magnitude is at least 1, e.g. 0.9 gives false and
                // -1.0 gives true.
                empty = System.Math.Abs((double)value) < 1;
            }
            else
            {
                // Other values are unboxed as int, so types such as a boxed long throw
                // InvalidCastException; positive ints give true.
                empty = (int)value < 1;
            }
            return !empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
