// Stand-in for Syncfusion's badge view (Syncfusion.SfBadgeView.XForms), which is not served here.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeType { None, Primary, Secondary, Success, Info, Warning, Error, Dark, Light }

    public class BadgeSetting : BindableObject
    {
        public BadgeType BadgeType { get; set; }
    }

    /// <summary>Shows BadgeText; an empty text shows no badge.</summary>
    public class SfBadgeView : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(
            nameof(BadgeText), typeof(string), typeof(SfBadgeView), null,
            propertyChanged: (b, o, n) => ((SfBadgeView)b).label.IsVisible = !string.IsNullOrEmpty((string)n));

        /// <summary>
        /// BadgeSettings and its BadgeType are only stored in this stub and the label keeps its
        /// default look, whereas in Syncfusion's SfBadgeView the BadgeType picks the badge's
        /// predefined colours.
        /// </summary>
        public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(
            nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView), null,
            defaultValueCreator: b => new BadgeSetting());

        readonly Label label = new Label { IsVisible = false };

        public SfBadgeView()
        {
            label.SetBinding(Label.TextProperty, new Binding(nameof(BadgeText), source: this));
            Content = label;
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public BadgeSetting BadgeSettings
        {
            get => (BadgeSetting)GetValue(BadgeSettingsProperty);
            set => SetValue(BadgeSettingsProperty, value);
        }
    }
}
