/*
 * Places a caller-supplied view in the base cell's grid, so it gains the shared padding,
 * background and tap command.
 */
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.EffectsView;
using GarbeRex.Styles;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public class TVContainerCell : TVCell {
        public TVContainerCell(View content) {
            Cell.Children.Add(content);
        }
    }
}
