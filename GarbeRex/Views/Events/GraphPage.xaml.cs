/*
 * Sets the chart's vertical axis when a GraphViewModel becomes the binding context: the view model
 * picks a logarithmic or linear scale, and the axis then gets a localized title.
 */
using RenveVan.ViewModels.Events;
using Syncfusion.SfChart.XForms;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GraphPage : ContentPage
	{
        public GraphPage()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or other context type returns before touching the chart, so the previous axis
            // stays.
            if (!(this.BindingContext is GraphViewModel viewModel))
            {
                return;
            }

            if (viewModel.ShouldUseLogarithmicScale())
            {
                this.uxChart.SecondaryAxis = new LogarithmicAxis();
            }
            else
            {
                // An interval of 1 places a tick at every whole count.
                this.uxChart.SecondaryAxis = new NumericalAxis
                {
                    Interval = 1
                };
            }

            // The title is set after the branch because either branch creates a new axis with no
            // title.
            this.uxChart.SecondaryAxis.Title = new ChartAxisTitle
            {
                Text = Localization.Localize.Translate("Graph.Count")
            };
        }
    }
}
