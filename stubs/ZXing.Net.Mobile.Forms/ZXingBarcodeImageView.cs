// Stand-in for ZXing.Net.Mobile's Xamarin.Forms barcode view (ZXing.Net.Mobile.Forms), which is not served here.
using ZXing.Common;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// An Image of BarcodeValue encoded as BarcodeFormat by the ZXing.Net package, in the size and
    /// margin of BarcodeOptions. Matrix holds the encoded modules (true = dark); nothing is drawn.
    /// </summary>
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Encode());

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Encode());

        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
            defaultValueCreator: b => new EncodingOptions(),
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Encode());

        string encodedKey;
        BitMatrix matrix;

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>The encoded barcode, worked out again if the value, format or options changed; null without a value.</summary>
        public BitMatrix Matrix
        {
            get
            {
                Encode();
                return matrix;
            }
        }

        void Encode()
        {
            var options = BarcodeOptions ?? new EncodingOptions();
            string key = BarcodeFormat + "|" + options.Width + "x" + options.Height + "|" + options.Margin + "|" + BarcodeValue;
            if (key == encodedKey)
                return;
            encodedKey = key;
            matrix = string.IsNullOrEmpty(BarcodeValue) ? null
                : new MultiFormatWriter().encode(BarcodeValue, BarcodeFormat, options.Width, options.Height, options.Hints);
        }
    }
}
