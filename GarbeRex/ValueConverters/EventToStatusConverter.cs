namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "EventToStatus"; renaming breaks that resource.
    /// </summary>
    public partial class EventToStatusConverter
    {
    }
}
