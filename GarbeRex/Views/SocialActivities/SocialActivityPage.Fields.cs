using RenveVan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.SocialActivities
{
    public partial class SocialActivityPage : IPhoneXAwareContentPage
    {
        /// <summary>
        /// Both are assigned only in InitializeComponent and are null before it runs.
        /// </summary>
        private ScrollView uxPage;
        private Picker uxCategory;
    }

}
