namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "FolderFileToInformation"; renaming breaks that resource.
    /// </summary>
    public partial class FolderFileToInformationConverter
    {
    }
}
