/*
 * Reports whether a bound value counts as empty; NotEmptyToBooleanConverter applies the same rules
 * and negates the result.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class EmptyToBooleanConverter : IValueConverter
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
                // Any double between -1 and 1 exclusive is empty, e.g. 0.5 is empty and -1.0 is
                // not.
                empty = System.Math.Abs((double)value) < 1;
            }
            else
            {
                // All other values are unboxed as int, so negative ints count as empty and other
                // types such as a boxed long throw InvalidCastException.
                empty = (int)value < 1;
            }
            return empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
