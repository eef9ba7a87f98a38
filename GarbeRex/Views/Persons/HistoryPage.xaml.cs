/*
 * Code-behind for a compiled XAML page: the constructor loads the XAML, then passes its named
 * uxPage element to the inherited Container member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using RenveVan.ViewModels.Persons;
using GarbeRex.Styles;
using Localization;

namespace GarbeRex.Views.Persons
{
    /// <summary>
    /// Shows the history lines, grouped, with a busy indicator while loading.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : IPhoneXAwareContentPage
    {
        public HistoryPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which assigns the x:Name field uxPage; before
            // that call it is still null.
            Container = uxPage;
        }
    }
}
