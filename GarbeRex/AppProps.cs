namespace GarbeRex
{
    /// <summary>
    /// Names of theme colour resources (Styles/*Theme.xaml) that code looks up by key.
    /// </summary>
    public static class AppProps
    {
        public const string CalendarEventBackgroundColor = nameof(CalendarEventBackgroundColor);
        public const string SectionCellSecondaryTextColor = nameof(SectionCellSecondaryTextColor);
    }
}
