/*
 * Turns a comma-separated size parameter into a font or element size scaled by the accessibility
 * factor. The bound value is ignored.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class AccessibilitySizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter of "14,16" gives 14 on iOS and 16 elsewhere, and a single value is used
            // on every platform; a null parameter throws.
            var parameters = (parameter as string).Split(',');
            var size = parameters[0];

            if (parameters.Length > 1)
            {
                size = Device.RuntimePlatform == Device.iOS ? parameters[0] : parameters[1];
            }

            return float.Parse(size) * App.PhoneFeatureService.AccessibilitySizeFactor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
