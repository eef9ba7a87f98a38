// Stand-in for Syncfusion's popup layout (Syncfusion.SfPopupLayout.XForms), which is not served here.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AutoSizeMode { None, Height, Width, Both }

    public enum AppearanceMode { OneButton, TwoButton }

    public class PopupStyle : BindableObject
    {
        /// <summary>
        /// Build never uses CornerRadius or HeaderBackgroundColor in this stub, whereas Syncfusion
        /// applies them to the popup's corners and header.
        /// </summary>
        public double CornerRadius { get; set; }

        public Color AcceptButtonBackgroundColor { get; set; }

        public Color AcceptButtonTextColor { get; set; }

        public Color DeclineButtonBackgroundColor { get; set; }

        public Color DeclineButtonTextColor { get; set; }

        public Color HeaderBackgroundColor { get; set; }

        public Color HeaderTextColor { get; set; }
    }

    /// <summary>
    /// The popup: a header with HeaderTitle, the view built from ContentTemplate and a footer with the
    /// accept (and, with TwoButton, decline) button. Built again each time the popup is shown.
    /// </summary>
    public class PopupView : ContentView
    {
        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; } = true;

        public PopupStyle PopupStyle { get; set; } = new PopupStyle();

        public DataTemplate ContentTemplate { get; set; }

        /// <summary>
        /// Only stored in this stub, unlike Syncfusion, which sizes the popup to its content by
        /// this mode.
        /// </summary>
        public AutoSizeMode AutoSizeMode { get; set; }

        public string HeaderTitle { get; set; }

        public AppearanceMode AppearanceMode { get; set; }

        public ICommand AcceptCommand { get; set; }

        public ICommand DeclineCommand { get; set; }

        public string AcceptButtonText { get; set; } = "Accept";

        public string DeclineButtonText { get; set; } = "Decline";

        /// <summary>The accept button while the popup shows a footer, else null.</summary>
        public Button AcceptButton { get; private set; }

        /// <summary>The decline button while the popup shows a TwoButton footer, else null.</summary>
        public Button DeclineButton { get; private set; }

        internal SfPopupLayout Layout { get; set; }

        internal void Build()
        {
            var layout = new StackLayout();
            if (ShowHeader)
                layout.Children.Add(new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold, TextColor = PopupStyle.HeaderTextColor });
            object content = ContentTemplate?.CreateContent();
            View view = content as View;
            if (content is ViewCell cell)
            {
                view = cell.View;
                cell.View = null;
            }
            if (view != null)
            {
                if (view.Parent is Layout<View> oldParent)
                    oldParent.Children.Remove(view);
                else if (view.Parent is ContentView oldContent)
                    oldContent.Content = null;
                layout.Children.Add(view);
            }
            AcceptButton = DeclineButton = null;
            if (ShowFooter)
            {
                var footer = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
                if (AppearanceMode == AppearanceMode.TwoButton)
                {
                    DeclineButton = new Button { Text = DeclineButtonText, TextColor = PopupStyle.DeclineButtonTextColor, BackgroundColor = PopupStyle.DeclineButtonBackgroundColor };
                    DeclineButton.Clicked += (s, e) => Close(DeclineCommand);
                    footer.Children.Add(DeclineButton);
                }
                AcceptButton = new Button { Text = AcceptButtonText, TextColor = PopupStyle.AcceptButtonTextColor, BackgroundColor = PopupStyle.AcceptButtonBackgroundColor };
                AcceptButton.Clicked += (s, e) => Close(AcceptCommand);
                footer.Children.Add(AcceptButton);
                layout.Children.Add(footer);
            }
            Content = layout;
        }

        void Close(ICommand command)
        {
            if (command == null || command.CanExecute(null))
            {
                command?.Execute(null);
                Layout?.Dismiss();
            }
        }
    }

    /// <summary>
    /// A layout whose children are its Content and, while the popup is open, its PopupView, which
    /// keeps the layout's BindingContext. Popups that are open are listed in OpenPopups, also those
    /// that are not in any page.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class SfPopupLayout : Layout<View>
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        /// <summary>The popups now open, the last opened last.</summary>
        public static readonly List<SfPopupLayout> OpenPopups = new List<SfPopupLayout>();

        View content;
        PopupView popupView;

        public SfPopupLayout()
        {
            PopupView = new PopupView();
        }

        public View Content
        {
            get => content;
            set
            {
                if (content != null)
                    Children.Remove(content);
                content = value;
                if (content != null)
                    Children.Insert(0, content);
            }
        }

        public PopupView PopupView
        {
            get => popupView;
            set
            {
                bool open = IsOpen;
                if (popupView != null)
                {
                    Children.Remove(popupView);
                    popupView.Layout = null;
                }
                popupView = value ?? new PopupView();
                popupView.Layout = this;
                if (open)
                {
                    popupView.Build();
                    Children.Add(popupView);
                }
            }
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// isFullScreen is ignored in this stub, whereas Syncfusion shows the popup over the whole
        /// screen when it is true.
        /// </summary>
        public void Show(bool isFullScreen = false) => IsOpen = true;

        /// <summary>
        /// Opens the popup exactly as Show does in this stub, not next to the last touch as
        /// Syncfusion does.
        /// </summary>
        public void ShowAtTouchPoint() => IsOpen = true;

        public void Dismiss() => IsOpen = false;

        void OnIsOpenChanged(bool open)
        {
            if (open)
            {
                popupView.Build();
                if (!Children.Contains(popupView))
                    Children.Add(popupView);
                OpenPopups.Add(this);
            }
            else
            {
                Children.Remove(popupView);
                OpenPopups.Remove(this);
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var child in Children)
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, height));
        }
    }
}
