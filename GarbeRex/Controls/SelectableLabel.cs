/*
 * Subclasses Editor without adding members, so it behaves exactly as Editor.
 */
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class SelectableLabel : Editor
    {
        public SelectableLabel() : base()
        {
        }
    }
}
