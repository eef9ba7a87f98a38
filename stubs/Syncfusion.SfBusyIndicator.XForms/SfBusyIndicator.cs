// Stand-in for Syncfusion's busy indicator (Syncfusion.SfBusyIndicator.XForms), which is not served here.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, Box, Gear }

    /// <summary>Shows its Title while IsBusy is true; the spinner itself is not drawn.</summary>
    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(
            nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).label.IsVisible = (bool)n);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(SfBusyIndicator), null);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Color.Default);

        /// <summary>
        /// ViewBoxWidth and ViewBoxHeight are only stored in this stub, whereas Syncfusion's
        /// SfBusyIndicator uses them to size the drawn animation.
        /// </summary>
        public static readonly BindableProperty ViewBoxWidthProperty = BindableProperty.Create(
            nameof(ViewBoxWidth), typeof(double), typeof(SfBusyIndicator), 0d);

        public static readonly BindableProperty ViewBoxHeightProperty = BindableProperty.Create(
            nameof(ViewBoxHeight), typeof(double), typeof(SfBusyIndicator), 0d);

        readonly Label label = new Label { IsVisible = false };

        public SfBusyIndicator()
        {
            label.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Content = label;
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double ViewBoxWidth
        {
            get => (double)GetValue(ViewBoxWidthProperty);
            set => SetValue(ViewBoxWidthProperty, value);
        }

        public double ViewBoxHeight
        {
            get => (double)GetValue(ViewBoxHeightProperty);
            set => SetValue(ViewBoxHeightProperty, value);
        }

        public AnimationTypes AnimationType { get; set; }
    }
}
