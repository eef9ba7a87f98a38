/*
 * Builds the spoken description of a history line; any other value gives an empty string.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Localization;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class AccessibilityTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var returnValue = string.Empty;
            var line = value as HistoryLine;
            if (line != null)
            {
                // The result is "GroupName, ExtendedTitle " plus the translated word and then
                // Scope with no space between them, followed by ", " and the Date's string form.
                returnValue = line.GroupName;
                returnValue += ", " + line.ExtendedTitle;
                returnValue += " " + Localize.Translate("Accessibility.Helper.In");
                returnValue += line.Scope;
                returnValue += ", " + line.Date;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
