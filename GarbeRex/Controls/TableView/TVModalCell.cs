using System;
using Xamarin.Forms;

namespace GarbeRex.Controls.TableView
{
    /// <summary>
    /// Cell with an edit icon, shown while ShowEdit is true, whose tap raises EditTapped so the
    /// page can open a modal editor.
    /// </summary>
    public abstract class TVModalCell : ViewCell
    {
        public abstract bool ShowEdit { get; set; }

        public abstract event EventHandler EditTapped;
    }
}
