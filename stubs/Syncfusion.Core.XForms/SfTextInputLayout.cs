// Stand-in for Syncfusion's text input layout (in Syncfusion.Core.XForms), which is not served here.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum LeadingViewPosition { Inside, Outside }

    public enum ContainerType { Filled, Outlined, None }

    /// <summary>
    /// Shows the Hint above the wrapped InputView (with LeadingView before it) and, below it, the
    /// ErrorText while HasError is true, else the HelperText.
    /// </summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(
            nameof(InputView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Arrange());

        public static readonly BindableProperty LeadingViewProperty = BindableProperty.Create(
            nameof(LeadingView), typeof(View), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Arrange());

        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            nameof(Hint), typeof(string), typeof(SfTextInputLayout), null);

        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(
            nameof(HelperText), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateAssistiveText());

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), null,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateAssistiveText());

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(
            nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateAssistiveText());

        public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(
            nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty UnfocusedColorProperty = BindableProperty.Create(
            nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(
            nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty ErrorColorProperty = BindableProperty.Create(
            nameof(ErrorColor), typeof(Color), typeof(SfTextInputLayout), Color.Default,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateAssistiveText());

        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(
            nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);

        readonly Label hintLabel = new Label();
        readonly StackLayout inputRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly Label assistiveLabel = new Label { IsVisible = false };

        public SfTextInputLayout()
        {
            hintLabel.SetBinding(Label.TextProperty, new Binding(nameof(Hint), source: this));
            // The hint is always drawn in UnfocusedColor here. The real layout switches it to
            // FocusedColor while the input has focus.
            hintLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(UnfocusedColor), source: this));
            Content = new StackLayout { Spacing = 0, Children = { hintLabel, inputRow, assistiveLabel } };
        }

        public View InputView
        {
            get => (View)GetValue(InputViewProperty);
            set => SetValue(InputViewProperty, value);
        }

        public View LeadingView
        {
            get => (View)GetValue(LeadingViewProperty);
            set => SetValue(LeadingViewProperty, value);
        }

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        public string HelperText
        {
            get => (string)GetValue(HelperTextProperty);
            set => SetValue(HelperTextProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public Color ContainerBackgroundColor
        {
            get => (Color)GetValue(ContainerBackgroundColorProperty);
            set => SetValue(ContainerBackgroundColorProperty, value);
        }

        public Color UnfocusedColor
        {
            get => (Color)GetValue(UnfocusedColorProperty);
            set => SetValue(UnfocusedColorProperty, value);
        }

        public Color FocusedColor
        {
            get => (Color)GetValue(FocusedColorProperty);
            set => SetValue(FocusedColorProperty, value);
        }

        public Color ErrorColor
        {
            get => (Color)GetValue(ErrorColorProperty);
            set => SetValue(ErrorColorProperty, value);
        }

        public ContainerType ContainerType
        {
            get => (ContainerType)GetValue(ContainerTypeProperty);
            set => SetValue(ContainerTypeProperty, value);
        }

        public LeadingViewPosition LeadingViewPosition { get; set; }

        /// <summary>
        /// EnablePasswordVisibilityToggle, LeadingViewPosition, ContainerType and
        /// ContainerBackgroundColor are only stored in this stub. The real layout draws its
        /// container from them and, with the toggle on, shows an icon that reveals or hides a
        /// password.
        /// </summary>
        public bool EnablePasswordVisibilityToggle { get; set; }

        void Arrange()
        {
            inputRow.Children.Clear();
            if (LeadingView != null)
                inputRow.Children.Add(LeadingView);
            if (InputView != null)
                inputRow.Children.Add(InputView);
        }

        void UpdateAssistiveText()
        {
            string text = HasError ? ErrorText : HelperText;
            assistiveLabel.Text = text;
            assistiveLabel.TextColor = HasError ? ErrorColor : UnfocusedColor;
            assistiveLabel.IsVisible = !string.IsNullOrEmpty(text);
        }
    }
}
