/*
 * Lays out a row with an icon, a title with an optional detail line, and a disclosure arrow in the
 * base cell's three-column grid. Every child binds to this cell's own properties through the
 * binding context set by the base constructor, so setting ImageSource, Text, Detail or
 * ShowDisclosure updates the row. The icon and the arrow are kept out of the accessibility tree,
 * which leaves the two labels as the readable content.
 */
using System;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVImageCell : TVCell {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            "ImageSource", typeof (ImageSource), typeof (TVImageCell), null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text", typeof (string), typeof (TVImageCell), null);

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            "Detail", typeof (string), typeof (TVImageCell), null);

        public static readonly BindableProperty ShowDisclosureProperty = BindableProperty.Create(
            "ShowDisclosure", typeof (bool), typeof (TVImageCell), false);

        /// <summary>
        /// The setter raises PropertyChanged explicitly after SetValue, so the notification fires
        /// even when the value is unchanged; a value set through a binding or by calling SetValue
        /// directly does not pass through this setter.
        /// </summary>
        public ImageSource ImageSource {
            get { return (ImageSource) GetValue(ImageSourceProperty); }
            set {
                SetValue(ImageSourceProperty, value);
                OnPropertyChanged("ImageSource");
            }
        }

        public string Text {
            get { return (string) GetValue(TextProperty); }
            set {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public string Detail {
            get { return (string) GetValue(DetailProperty); }
            set {
                SetValue(DetailProperty, value);
                OnPropertyChanged("Detail");
            }
        }

        public bool ShowDisclosure {
            get { return (bool) GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }

        public TVImageCell() {
            // Fixed 40-unit columns hold the icon and the arrow, and the star column between them
            // gets all the remaining width for the text.
            Cell.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() {
                    Width = 40
                },
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition() {Width = 40}
            };
            // The right margin of 10 keeps the 30-unit-high icon clear of the text column.
            var iconImage = new Image() {
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };
            AutomationProperties.SetIsInAccessibleTree(iconImage, false);
            iconImage.SetBinding(Image.SourceProperty, "ImageSource");
            Cell.Children.Add(iconImage, 0, 0);
            var textStack = new StackLayout() {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 2, 0, 0)
            };

            Cell.Children.Add(textStack, 1, 0);
            // Font sizes pass through TVTableView.GetFontSize; the int cast drops any fraction of
            // the style size.
            var primaryLabel = new Label() {
                FontSize = TVTableView.GetFontSize((int) FormStyles.DetailFontSize),
                VerticalOptions = LayoutOptions.Center
            };
            primaryLabel.SetDynamicResource(Label.TextColorProperty, "SectionCellPrimaryTextColor");

            var secondaryLabel = new Label() {
                FontSize = TVTableView.GetFontSize((int) FormStyles.TextFontSize),
            };
            // The secondary colour key comes from AppProps rather than from a string literal like
            // the primary label's key.
            secondaryLabel.SetDynamicResource(Label.TextColorProperty, AppProps.SectionCellSecondaryTextColor);

            primaryLabel.SetBinding(Label.TextProperty, "Text");
            secondaryLabel.SetBinding(Label.TextProperty, "Detail");

            // Visibility comes from Detail through NotEmptyToBooleanConverter, so the label's text
            // and its visibility follow the same property.
            secondaryLabel.SetBinding(IsVisibleProperty, new Binding() {
                Path = "Detail",
                Converter = new NotEmptyToBooleanConverter()
            });
            textStack.Children.Add(primaryLabel);
            textStack.Children.Add(secondaryLabel);

            // The arrow sits at the end of its column and shows only when ShowDisclosure is true,
            // which is false by default.
            var discloseStack = new StackLayout() {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 2, 0, 0),
                Children = {
                    new Image() {Source = "Controls_Disclosure", HeightRequest = 13}
                }
            };
            discloseStack.SetBinding(IsVisibleProperty, "ShowDisclosure");
            AutomationProperties.SetIsInAccessibleTree(discloseStack, false);
            Cell.Children.Add(discloseStack, 2, 0);
        }
    }
}
