namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "DomainModelToAccessibilityHelpText"; keep names in step.
    /// </summary>
    public partial class DomainModelToAccessibilityHelpTextConverter
    {
    }
}
