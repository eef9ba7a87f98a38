/*
 * Draws a section divider as a line, a bar 6 units high and a second line, stacked with no spacing
 * between them and each coloured from a dynamic resource so that theme changes update it.
 */
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVSeparator : StackLayout {
        public TVSeparator() {
            Spacing = 0;

            var separatorLine1 = new Line { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
            separatorLine1.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            this.Children.Add(separatorLine1);

            // The bar takes its colour from the SeparatorColor resource, while both lines share
            // LineColor.
            var separatorBar = new BoxView { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 6 };
            separatorBar.SetDynamicResource(BoxView.ColorProperty, "SeparatorColor");
            this.Children.Add(separatorBar);

            var separatorLine2 = new Line { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
            separatorLine2.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            this.Children.Add(separatorLine2);
        }
    }
}
