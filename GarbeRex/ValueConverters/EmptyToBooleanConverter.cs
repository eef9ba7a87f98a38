namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "EmptyToBoolean"; renaming breaks that resource.
    /// </summary>
    public partial class EmptyToBooleanConverter
    {
    }
}
