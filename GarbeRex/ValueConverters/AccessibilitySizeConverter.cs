namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "AccessibilitySize"; renaming breaks that resource.
    /// </summary>
    public partial class AccessibilitySizeConverter
    {
    }
}
