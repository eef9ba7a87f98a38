/*
 * A WebView subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class HybridWebView : WebView
    {
        public HybridWebView()
        {
        }
    }
}
