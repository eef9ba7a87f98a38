namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "PhotoTransformations"; renaming breaks that resource.
    /// </summary>
    public partial class PhotoTransformationsConverter
    {
    }
}
