using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Styles
{
    public partial class LightTheme : ResourceDictionary
    {
        /// <summary>
        /// Loads the light colour resources from the matching XAML.
        /// </summary>
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
