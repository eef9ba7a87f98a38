/*
 * Renders the string passed to the constructor as a QR code that fills the whole page, with the
 * image view as its only content.
 */
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace GarbeRex.Views
{
    public class BarcodePage : ContentPage
    {
        private ZXingBarcodeImageView barcode;
        public BarcodePage(string value)
        {
            barcode = new ZXingBarcodeImageView
            {
                AutomationId = "zxingBarcodeImageView",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            barcode.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
            // The code is encoded at 500 by 500 with a margin of 10, then stretched by the fill
            // layout options.
            barcode.BarcodeOptions.Width = 500;
            barcode.BarcodeOptions.Height = 500;
            barcode.BarcodeOptions.Margin = 10;
            barcode.BarcodeValue = value;
            Content = barcode;
        }
    }
}
