/*
 * Maps an entity type string to a logo image name, with an optional suffix taken from the
 * parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class EntityTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = (string)value;
            string icon = null;
            // A null or unlisted type matches no case and leaves icon null.
            switch (type)
            {
                case "LIONS_CLUB":
                    {
                        icon = "LCI_LogoLions";
                        break;
                    }

                case "LEO_CLUB":
                    {
                        icon = "LCI_LogoLeo";
                        break;
                    }

                case "LEO_CLUB_ALPHA":
                    {
                        icon = "LCI_LogoLeoAlpha";
                        break;
                    }

                case "LEO_CLUB_OMEGA":
                    {
                        icon = "LCI_LogoLeoOmega";
                        break;
                    }

                // All four regional levels share the black-and-white Lions logo.
                case "MULTI_DISTRICT":
                case "DISTRICT":
                case "REGION":
                case "ZONE":
                    {
                        icon = "LCI_LogoLionsBW";
                        break;
                    }
            }

            if (parameter != null)
            {
                // Example: "LEO_CLUB" with parameter "_Small" gives "LCI_LogoLeo_Small". For an
                // unlisted type, concatenating with null yields the parameter alone, and a
                // non-string parameter throws InvalidCastException.
                icon += (string)parameter;
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
