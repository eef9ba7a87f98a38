namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "EventToRSVP"; renaming breaks that resource.
    /// </summary>
    public partial class EventToRSVPConverter
    {
    }
}
