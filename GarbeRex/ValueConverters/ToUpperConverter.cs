namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "ToUpper"; renaming breaks that resource.
    /// </summary>
    public partial class ToUpperConverter
    {
    }
}
