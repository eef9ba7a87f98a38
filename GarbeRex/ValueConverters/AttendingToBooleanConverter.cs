namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "AttendingToBoolean"; renaming breaks that resource.
    /// </summary>
    public partial class AttendingToBooleanConverter
    {
    }
}
