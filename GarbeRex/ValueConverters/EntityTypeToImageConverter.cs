namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "EntityTypeToImage"; renaming breaks that resource.
    /// </summary>
    public partial class EntityTypeToImageConverter
    {
    }
}
