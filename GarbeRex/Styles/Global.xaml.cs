/*
 * Code-behind for a XAML-compiled resource dictionary whose entries are defined in its paired
 * markup.
 */
using Xamarin.Forms.Xaml;

namespace GarbeRex.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Global:Xamarin.Forms.ResourceDictionary
    {
        public Global()
        {
            // Loads the entries from the compiled XAML into this dictionary.
            InitializeComponent();
        }
    }
}
