using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    /// <summary>
    /// Section break: a line, a 6-high themed bar, then another line, stacked with no gaps.
    /// </summary>
    public class TVSeparator : StackLayout {
        public TVSeparator() {
            // Zero spacing keeps the three parts touching so they read as one band.
            Spacing = 0;

            var SeparatorLine1 = new Line { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Both lines use LineColor and the bar SeparatorColor, all as dynamic resources so
            // they follow theme changes.
            SeparatorLine1.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            this.Children.Add(SeparatorLine1);

            var SeparatorBar = new BoxView { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 6 };
            SeparatorBar.SetDynamicResource(BoxView.ColorProperty, "SeparatorColor");
            this.Children.Add(SeparatorBar);

            var SeparatorLine2 = new Line { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
            SeparatorLine2.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            this.Children.Add(SeparatorLine2);
        }
    }
}
