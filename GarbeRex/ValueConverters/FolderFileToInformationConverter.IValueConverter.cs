/*
 * Produces the information line shown under a folder item: its date and, for files, a rounded
 * size. GetInformation is static so that DomainModelToAccessibilityHelpTextConverter can reuse it
 * with the long date form.
 */
using System;
using System.Globalization;
using RenveVan.Data;
using Xamarin.Forms;

namespace GarbeRex.ValueConverters
{
    public partial class FolderFileToInformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folderFile = value as FolderFile;
            if (folderFile == null)
            {
                return null;
            }

            return GetInformation(folderFile, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string GetInformation(FolderFile folderFile, bool generateAccessibleDate)
        {
            // The long date follows the current culture; otherwise the item's preformatted
            // DateHuman text is used.
            var information = generateAccessibleDate ? folderFile.Date.ToLongDateString() : folderFile.DateHuman;

            if (folderFile is File file)
            {
                information += ", ";

                // Bytes are converted to whole KiB with Decimal.Round's default
                // round-half-to-even, e.g. 1536 bytes gives 2 KiB.
                var fileSize = Decimal.Round((decimal)file.Size / 1024, 0);
                // Sizes that round to 0, e.g. 500 bytes, are shown as 1 KiB.
                fileSize = Math.Max(1, fileSize);

                if (fileSize < 1024)
                {
                    information += fileSize.ToString() + " KiB";
                }
                else
                {
                    // MiB is computed from the already rounded KiB, e.g. 2048 KiB gives 2.
                    fileSize /= 1024;
                    if (fileSize < 10)
                    {
                        // Below 10 MiB two decimals are shown, e.g. "2.00 MiB", using the current
                        // culture's decimal separator.
                        information += string.Format("{0:0.00}", fileSize);
                    }
                    else
                    {
                        // From 10 MiB up whole numbers are shown, e.g. 15360 KiB gives "15 MiB".
                        information += Decimal.Round(fileSize, 0).ToString();
                    }

                    information += " MiB";
                }
            }

            return information;
        }
    }
}
