// Stand-in for ZXing.Net.Mobile's Xamarin.Forms barcode view (ZXing.Net.Mobile.Forms), which is not served here.
using System.IO;
using ZXing.Common;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// An Image of BarcodeValue encoded as BarcodeFormat by the ZXing.Net package, in the size and
    /// margin of BarcodeOptions. Matrix holds the encoded modules (true = dark).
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
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                matrix = null;
                Source = null;
                return;
            }
            matrix = new MultiFormatWriter().encode(BarcodeValue, BarcodeFormat, options.Width, options.Height, options.Hints);
            byte[] bitmap = ToBitmap(matrix);
            Source = ImageSource.FromStream(() => new MemoryStream(bitmap));
        }

        /// <summary>A 24-bit BMP file of the matrix, one pixel per module.</summary>
        static byte[] ToBitmap(BitMatrix matrix)
        {
            int width = matrix.Width, height = matrix.Height;
            int rowSize = (width * 3 + 3) / 4 * 4;
            int imageSize = rowSize * height;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(54 + imageSize);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(imageSize);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                var row = new byte[rowSize];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        byte shade = matrix[x, y] ? (byte)0 : (byte)255;
                        row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = shade;
                    }
                    writer.Write(row);
                }
                return stream.ToArray();
            }
        }
    }
}
