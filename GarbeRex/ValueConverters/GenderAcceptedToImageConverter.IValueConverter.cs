/*
 * Maps a club's accepted-gender string to an icon name, with the parameter appended as a suffix.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class GenderAcceptedToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var genderAccepted = (string)value;
            string icon = null;
            // A null value goes to the default case; a non-string value throws
            // InvalidCastException at the cast.
            switch (genderAccepted)
            {
                case "WOMEN":
                    {
                        icon = "Clubs_Female";
                        break;
                    }

                case "MEN/WOMEN":
                    {
                        icon = "Clubs_MaleFemale";
                        break;
                    }

                case "MEN":
                    {
                        icon = "Clubs_Male";
                        break;
                    }

                default:
                    {
                        // Returning here skips the suffix, so unknown values give null rather than
                        // "_" plus the parameter.
                        return null;
                    }
            }

            // Example: "MEN/WOMEN" with parameter "Dark" gives "Clubs_MaleFemale_Dark"; a null
            // parameter leaves a trailing "_".
            icon += "_" + (string)parameter;

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
