namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "HistoryLineToImage"; renaming breaks that resource.
    /// </summary>
    public partial class HistoryLineToImageConverter
    {
    }
}
