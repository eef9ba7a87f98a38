/*
 * Shows a wrapping set of label buttons beside an optional edit icon, inside a two-column grid.
 * Callers add the buttons one at a time through AddBubble. A tap on the icon raises EditTapped,
 * and the icon's visibility follows ShowEdit through a binding on the cell itself.
 */
using System;
using GarbeRex.Styles;
using Localization;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVBubblesCell : TVModalCell {
        public static readonly BindableProperty ShowEditProperty = BindableProperty.Create(
            "ShowEdit", typeof (bool), typeof (TVBubblesCell), false);

        /// <summary>
        /// FlexWrap.Wrap lets the bubbles flow onto further lines instead of overflowing a single
        /// row.
        /// </summary>
        private FlexLayout Bubbles;
        public override bool ShowEdit {
            get { return (bool) GetValue(ShowEditProperty); }
            set { SetValue(ShowEditProperty, value); }
        }

        public override event EventHandler EditTapped;

        public TVBubblesCell() {
            Bubbles = new FlexLayout() {
                Padding =
                    new Thickness(FormStyles.HorizontalCellPadding - 2, FormStyles.VerticalListPadding + 2, 0,
                        FormStyles.VerticalListPadding), Wrap = FlexWrap.Wrap
            };

            var cell = new Grid();
            // Column 0 takes all the remaining width for the bubbles, and column 1 is sized by the
            // edit icon's stack.
            cell.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Auto)}
            };
            cell.Margin = new Thickness(0, 0, FormStyles.HorizontalCellPadding + 11, 0);
            cell.Children.Add(Bubbles, 0, 0);

            var editIcon = new Image() {
                Source = "Actions_Edit",
                GestureRecognizers = {
                    new TapGestureRecognizer() {
                        // The handler passes this cell as the sender with a new EventArgs, and
                        // nothing happens if no handler is subscribed.
                        Command = new Command(() => {
                            this.EditTapped?.Invoke(this, new EventArgs());
                        })
                    }
                }
            };

            AutomationProperties.SetHelpText(editIcon, Localize.Translate("Accessibility.Edit.SocialNetworks"));
            var editStack = new StackLayout() {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Children = {editIcon}
            };
            // Source is set explicitly to the cell, so the icon follows ShowEdit whatever binding
            // context it would otherwise inherit.
            editStack.SetBinding(VisualElement.IsVisibleProperty, new Binding() {Source = this, Path = "ShowEdit"});
            cell.Children.Add(new StackLayout() {
                Padding = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {editStack}
            }, 1, 0);
            this.BindingContext = this;
            View = cell;
        }

        /// <summary>
        /// Appends one button wrapped in a horizontal stack whose padding of 2 spaces it from its
        /// neighbours; a null tapCommand leaves the button without a command. Nothing here removes
        /// bubbles or checks labels, so calling this twice with the same label shows it twice.
        /// </summary>
        public void AddBubble(string label, Command tapCommand = null) {
            Bubbles.Children.Add(new StackLayout() {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Padding = 2,
                Children = {
                    new SfButton() {Text = label, CornerRadius = 5, BackgroundColor = Xamarin.Forms.Color.DarkGray, Command = tapCommand}
                }
            });
        }
    }
}
