namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "AccessibilityText"; renaming breaks that resource.
    /// </summary>
    public partial class AccessibilityTextConverter
    {
    }
}
