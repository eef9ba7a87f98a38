/*
 * A table cell showing a caption over a detail value, with an optional disclosure arrow and an
 * optional tappable edit icon on the right. Text and Detail are bindable properties that the inner
 * views bind to by name. Their setters also announce the two derived accessibility strings, which
 * the cell and the edit icon bind to. The cell is exposed to accessibility as one element, and
 * tapping the edit icon raises EditTapped.
 */
using System;

using Xamarin.Forms;

using GarbeRex.Styles;
using Localization;

namespace GarbeRex.Controls.TableView
{
    public class TVTextCell : TVCell
    {
        #region Properties
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(TVTextCell),
            defaultValue: default(string));
        /// <summary>
        /// Setting Text also notifies both accessibility strings, because each is built from it.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(AccessibilityHelpText));
                OnPropertyChanged(nameof(AccessibilityEditHelpText));
            }
        }
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            propertyName: "Detail",
            returnType: typeof(string),
            declaringType: typeof(TVTextCell),
            defaultValue: default(string));
        public string Detail
        {
            // Never returns null or empty: an unset or empty value reads as a single space.
            get
            {
                var d = (string)GetValue(DetailProperty);
                return ((d?.Length > 0) ? d : " ");
            }
            set
            {
                SetValue(DetailProperty, value);
                OnPropertyChanged(nameof(Detail));
                OnPropertyChanged(nameof(AccessibilityHelpText));
                OnPropertyChanged(nameof(AccessibilityEditHelpText));
            }
        }
        /// <summary>
        /// Joins caption and detail as "caption: detail", or gives the detail alone when the
        /// caption is empty. For example, Name and Value give "Name: Value".
        /// </summary>
        public string AccessibilityHelpText
        {
            get
            {
                var text = string.Empty;
                if (!string.IsNullOrEmpty(Text))
                {
                    text += Text + ": ";
                }
                text += Detail;
                return text;
            }
        }
        public string AccessibilityEditHelpText
        {
            // Localized template filled with Text as argument 0 and Detail as argument 1, used as
            // the edit icon's help text.
            get
            {
                return string.Format(Localize.Translate("Accessibility.Edit.Property"), Text, Detail);
            }
        }
        public static readonly BindableProperty TagProperty = BindableProperty.Create(
            propertyName: "Tag",
            returnType: typeof(object),
            declaringType: typeof(TVTextCell),
            defaultValue: default(object));
        /// <summary>
        /// Holds caller data; nothing in this cell reads it.
        /// </summary>
        public object Tag
        {
            get { return GetValue(TagProperty); }
            set
            {
                SetValue(TagProperty, value);
                OnPropertyChanged("Tag");
            }
        }
        public static readonly BindableProperty ShowDisclosureProperty = BindableProperty.Create(
            propertyName: "ShowDisclosure",
            returnType: typeof(bool),
            declaringType: typeof(TVTextCell),
            defaultValue: false);
        public bool ShowDisclosure
        {
            get { return (bool)GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }
        public static readonly BindableProperty ShowEditProperty = BindableProperty.Create(
            propertyName: "ShowEdit",
            returnType: typeof(bool),
            declaringType: typeof(TVTextCell),
            defaultValue: false);
        public bool ShowEdit
        {
            get { return (bool)GetValue(ShowEditProperty); }
            set { SetValue(ShowEditProperty, value); }
        }
        #endregion

        /// <summary>
        /// enableSelection asks for a selectable detail label and has effect only off Android. The
        /// layout is a star column for the texts and a fixed 40-unit column for the icons.
        /// </summary>
        public TVTextCell(bool enableSelection = false)
        {
            Cell.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition() { Width = 40 }
            };

            // We want to hide all inside views, because the cell has accessibility on it's own
            AutomationProperties.SetIsInAccessibleTree(Cell, true);
            // The help text is bound by name, so it updates whenever AccessibilityHelpText is
            // announced as changed.
            Cell.SetBinding(AutomationProperties.HelpTextProperty, "AccessibilityHelpText");

            // Add the Text and Detail
            var detailStackLayout = new StackLayout();
            Cell.Children.Add(detailStackLayout, 0, 0);
            var header = new Label()
            {
                FontSize = TVTableView.GetFontSize((int)FormStyles.TextFontSize)
            };
            header.SetDynamicResource(Label.TextColorProperty, "TextCellTextColor");
            AutomationProperties.SetIsInAccessibleTree(header, false);
            // Bindings without a source resolve against the BindingContext the child views
            // inherit.
            header.SetBinding(Label.TextProperty, new Binding(nameof(Text)));
            View detail;
            if (enableSelection && Device.RuntimePlatform != Device.Android)
            {
                // On Android, multiline labels with selection is very slow
                detail = new SelectableLabel()
                {
                    FontSize = TVTableView.GetFontSize((int)FormStyles.DetailFontSize)
                };
                detail.SetBinding(SelectableLabel.TextProperty, new Binding(nameof(Detail)));
            }
            else
            {
                detail = new Label()
                {
                    FontSize = TVTableView.GetFontSize((int)FormStyles.DetailFontSize)
                };
                detail.SetBinding(Label.TextProperty, new Binding(nameof(Detail)));
            }
            detail.SetDynamicResource(Label.TextColorProperty, "SectionCellPrimaryTextColor");
            AutomationProperties.SetIsInAccessibleTree(detail, false);
            detailStackLayout.Children.Add(header);
            detailStackLayout.Children.Add(detail);

            // The disclosure indicator
            var disclosure = new Image()
            {
                Source = "Controls_Disclosure",
                HeightRequest = 13
            };
            // Both icons follow flags that default to false, so neither shows unless set.
            disclosure.SetBinding(Image.IsVisibleProperty, new Binding(nameof(ShowDisclosure)));
            AutomationProperties.SetIsInAccessibleTree(disclosure, false);

            // Create the edit link
            var edit = new Image()
            {
                Source = "Actions_Edit"
            };
            // Raises EditTapped with this cell as sender; nothing happens when no handler is
            // attached.
            edit.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { EditTapped?.Invoke(this, new EventArgs()); })
            });
            edit.SetBinding(Image.IsVisibleProperty, new Binding(nameof(ShowEdit)));
            // Unlike the texts and the disclosure arrow, the edit icon is not removed from the
            // accessibility tree, and it gets its own help text.
            edit.SetBinding(AutomationProperties.HelpTextProperty, new Binding(nameof(AccessibilityEditHelpText)));

            // Add all items to the cell
            var rightStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            rightStack.Children.Add(disclosure);
            rightStack.Children.Add(edit);
            Cell.Children.Add(rightStack, 1, 0);
        }

        public event EventHandler EditTapped;
    }
}
