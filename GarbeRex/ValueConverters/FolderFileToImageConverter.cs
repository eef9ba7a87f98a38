namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "FolderFileToImage"; renaming breaks that resource.
    /// </summary>
    public partial class FolderFileToImageConverter
    {
    }
}
