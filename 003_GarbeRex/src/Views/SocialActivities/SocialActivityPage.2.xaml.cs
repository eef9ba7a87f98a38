using RenveVan;
using RenveVan.Resources;
using GarbeRex.Common.iOS;
using GarbeRex.ViewModels.SocialActivities;
using GarbeRex.Views.IEPS;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfListView.XForms.Control;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.SocialActivities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialActivityPage : IPhoneXAwareContentPage
    {
    }

}
