using RenveVan.Data;
using RenveVan.ViewModels.Events;
using Localization;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    public partial class ParticipantsPage : ContentPage
    {
    }
}
