/*
 * A BoxView whose requested height is the shared FormStyles.Hairline thickness.
 */
using GarbeRex.Styles;
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class Line : BoxView
    {
		public Line()
		{
			HeightRequest = FormStyles.Hairline;
		}
    }
}
