/*
 * Fills the base cell's grid with one full-width button whose text, colour, command and parameter
 * all mirror this cell's own properties.
 */
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVButtonCell : TVCell {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text", typeof(string), typeof(TVButtonCell));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor", typeof(Color), typeof(TVButtonCell));

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public TVButtonCell() {
            var basicButton = new Button() {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // These string paths resolve against the cell itself, because the base constructor
            // makes the cell the grid's binding context and the button inherits it once added, so
            // a Command set on the cell also runs when the button is pressed.
            basicButton.SetBinding(Button.TextProperty, "Text");
            basicButton.SetBinding(Button.TextColorProperty, "TextColor");
            basicButton.SetBinding(Button.CommandProperty, "Command");
            basicButton.SetBinding(Button.CommandParameterProperty, "CommandParameter");
            this.Cell.Children.Add(basicButton);
        }
    }
}
