namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "SubscriptionToBoolean"; renaming breaks that resource.
    /// </summary>
    public partial class SubscriptionToBooleanConverter
    {
    }
}
