using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class ToUpperConverter : IValueConverter
    {
        /// <summary>
        /// Uppercases a bound string with the current culture's casing rules.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A non-null value that is not a string becomes null through the as cast, so the call
            // then throws.
            return (value as string).ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
