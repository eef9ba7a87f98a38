/*
 * Builds a list header cell in code that shows the bound Title, with a separate layout per
 * platform. iOS gets a bold, accessibility-scaled font on a themed background, and every other
 * platform gets a fixed 45-unit row with a 14-point dark label.
 */
using System;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class HeaderCell : ViewCell
    {
        public HeaderCell() {
            if (Device.RuntimePlatform == Device.iOS)
                LayoutIOS();
            else
                LayoutAndroid();
        }
        void LayoutIOS()
        {
            var accessibilitySizeConverter = new AccessibilitySizeConverter();
            // The converter gets no value, only the parameter "16". Its result is cast straight to
            // double, so it must return one.
            var fontSize = (double)accessibilitySizeConverter.Convert(null, typeof(double), "16", null);

            var titleLabel = new Label
            {
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.End
            };

            // "Title" is resolved against whatever binding context the cell receives.
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var grid = new Grid
            {
                Padding = FormStyles.XamlListHeaderPadding,
                Children =
            {
                titleLabel
            }
            };

            // A dynamic resource makes the background follow later changes to
            // "SfListViewBackground" in the resource dictionaries.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SfListViewBackground");

            View = grid;
        }

        void LayoutAndroid()
        {            
            // The cell height and the stack's HeightRequest are both 45, so the row and its
            // content agree.
            this.Height = 45;

            var titleLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#212121"),
                VerticalOptions = LayoutOptions.Center
            };

            titleLabel.SetBinding(Label.TextProperty, "Title");

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 45,
                Padding = new Thickness(15, 14),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    titleLabel
                }
            };

            View = stackLayout;
        }
    }
}
