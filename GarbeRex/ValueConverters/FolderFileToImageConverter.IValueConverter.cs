/*
 * Maps a folder item's type to a file-type icon name.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class FolderFileToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var imageName = string.Empty;
            // Uppercasing makes the match case-insensitive, e.g. "pdf" gives "FileTypes_PDF". A
            // null value or null Type matches no case.
            switch ((value as FolderFile)?.Type?.ToUpperInvariant())
            {
                case "DOC":
                    imageName = "FileTypes_DOC";
                    break;
                case "PDF":
                    imageName = "FileTypes_PDF";
                    break;
                case "XLS":
                    imageName = "FileTypes_XLS";
                    break;
                case "FOLDER":
                    imageName = "FileTypes_Folder";
                    break;
            }

            // Unlisted and null types give an empty string rather than null.
            return imageName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
