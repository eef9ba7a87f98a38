// Stand-in for FFImageLoading's transformations (FFImageLoading.Transformations), which are not served here.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Crops the image to a circle with an optional border.</summary>
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }

        public string Key => "CircleTransformation,borderSize=" + BorderSize + ",borderHexColor=" + BorderHexColor;
    }

    /// <summary>Tones the image in sepia.</summary>
    public class SepiaTransformation : ITransformation
    {
        public string Key => "SepiaTransformation";
    }

    /// <summary>Crops the image: a zoom factor, the offsets and the width and height ratios.</summary>
    public class CropTransformation : ITransformation
    {
        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            ZoomFactor = zoomFactor;
            XOffset = xOffset;
            YOffset = yOffset;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
        }

        public double ZoomFactor { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public double CropWidthRatio { get; set; }

        public double CropHeightRatio { get; set; }

        public string Key => "CropTransformation,zoomFactor=" + ZoomFactor + ",xOffset=" + XOffset + ",yOffset=" + YOffset
            + ",cropWidthRatio=" + CropWidthRatio + ",cropHeightRatio=" + CropHeightRatio;
    }
}
