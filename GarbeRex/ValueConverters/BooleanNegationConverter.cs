namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under the short key "Not"; renaming breaks that resource.
    /// </summary>
    public partial class BooleanNegationConverter
    {
    }
}
