namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "NotEmptyToBoolean"; renaming breaks that resource.
    /// </summary>
    public partial class NotEmptyToBooleanConverter
    {
    }
}
