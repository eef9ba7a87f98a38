using RenveVan.Data;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    public partial class CreateEventPage : IPhoneXAwareContentPage
    {
        /// <summary>
        /// Assigned in InitializeComponent; null until that has run.
        /// </summary>
        private StackLayout uxPage;
        private Picker uxCalendar;
        private Picker uxLocation;
    }
}
