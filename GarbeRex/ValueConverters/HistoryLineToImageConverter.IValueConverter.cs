/*
 * Picks a history line's icon from its type and active state.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class HistoryLineToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a HistoryLine keeps this name, with no state suffix.
            var icon = "Members_HistoryStatusInactive";
            var line = value as HistoryLine;
            if (line != null)
            {
                switch (line.Type)
                {
                    case "FUNCTION":
                        {
                            icon = "Members_HistoryFunction";
                            break;
                        }

                    case "STATUS":
                    // "STATUS", null and any other type all use the status icon.
                    default:
                        {
                            icon = "Members_HistoryStatus";
                            break;
                        }
                }

                // Example: an active "FUNCTION" line gives "Members_HistoryFunctionActive".
                icon += line.Active ? "Active" : "Inactive";
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
