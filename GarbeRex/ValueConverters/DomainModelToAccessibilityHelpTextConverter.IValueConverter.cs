/*
 * Builds a folder item's accessibility text as its title plus the shared information line.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class DomainModelToAccessibilityHelpTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folderFile = value as FolderFile;
            if (folderFile == null)
            {
                return null;
            }

            // Passing true makes GetInformation use the long date form instead of DateHuman, which
            // reads better when spoken.
            return folderFile.Title + ", " + FolderFileToInformationConverter.GetInformation(folderFile, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
