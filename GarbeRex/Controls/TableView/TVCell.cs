/*
 * Abstract base for the table-view cells: it builds a padded grid as the content, themes its
 * background and runs Command with CommandParameter when the grid is tapped. Subclasses fill the
 * protected Cell grid in their own constructors, which run after this one, so the grid, its
 * padding and its binding context are already in place when they do.
 */
using System.Windows.Input;
using Syncfusion.XForms.EffectsView;
using GarbeRex.Styles;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView {
    public abstract class TVCell : SfEffectsView {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            "Command", typeof (ICommand), typeof (TVImageCell), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            "CommandParameter", typeof (object), typeof (TVImageCell), null);

        public ICommand Command {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected Grid Cell;


        protected TVCell() {
            Margin = new Thickness(0, 0, FormStyles.ListItemPadding().Right, 0);
            Cell = new Grid();
            Content = this.Cell;
            // This is a dynamic resource, so the background follows later changes to the app's
            // resource dictionary.
            this.Cell.SetDynamicResource(BackgroundColorProperty, "SectionCellBackgroundColor");

            Cell.Padding = new Thickness(FormStyles.HorizontalCellPadding, FormStyles.VerticalListPadding);
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) => {
                // The command runs only when it is set and CanExecute accepts the current
                // parameter; otherwise the tap is ignored.
                if (this.Command != null && this.Command.CanExecute(this.CommandParameter)) {
                    this.Command.Execute(this.CommandParameter);
                }
            };

            this.Cell.GestureRecognizers.Add(tapGesture);
            this.Cell.BindingContext = this;
        }

    }
}
