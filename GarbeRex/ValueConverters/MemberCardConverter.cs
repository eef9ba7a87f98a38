namespace GarbeRex.ValueConverters
{
    /// <summary>
    /// Global.xaml creates this under key "MemberCard"; renaming breaks that resource.
    /// </summary>
    public partial class MemberCardConverter
    {
    }
}
