using RenveVan.Data;
using RenveVan.ViewModels.Events;
using Localization;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParticipantsPage : ContentPage
    {
    }
}
