/*
 * A section used as a fixed 30-unit spacer with the separator background colour.
 */
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
	public class TVTablePaddingSection : TVTableSection
	{
		public TVTablePaddingSection() : base(true)
		{
			this.SetDynamicResource(StackLayout.BackgroundColorProperty, "SeparatorColor");
			HeightRequest = 30;
		}
	}
}
