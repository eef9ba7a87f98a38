namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "GenderAcceptedToImage"; renaming breaks that resource.
    /// </summary>
    public partial class GenderAcceptedToImageConverter
    {
    }
}
