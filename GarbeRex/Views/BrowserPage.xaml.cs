/*
 * Shows a URL in a web view under a given title and, unless sharing is turned off, adds a share
 * toolbar button. Tapping it opens an action sheet whose entries start with an open-in-new-window
 * item; PopulateActions subscribers may append to that list first, and ActionTapped hears every
 * other choice.
 */
using GarbeRex.Views;
using Localization;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserPage : ContentPage
    {
        protected string Url;

        public BrowserPage(string url, string title, bool allowShare = true)
        {
            InitializeComponent();

            if (allowShare)
            {
                // Clearing first leaves the share button as the only toolbar item.
                ToolbarItems.Clear();
                ToolbarItems.Add(new ToolbarItem("", "Toolbar_Share", OnShare));
            }
            Url = url;
            webView.Source = url;
            Title = title;
        }
    
        /// <summary>
        /// Share link, allowing customization of options
        /// </summary>
        public async void OnShare()
        {
            var actions = new List<string>();
            var openInNewWindow = Localize.Translate("Browser.Action.OpenInNewWindow");
            actions.Add(openInNewWindow);
            // Handlers get this same list instance, so entries they add appear in the sheet.
            PopulateActions?.Invoke(this, new BrowserShareEventArgs() { Actions = actions });
            var action = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null, actions.ToArray());
            if (action == openInNewWindow)
            {               
                App.PhoneFeatureService.Browse(Url);
            }
            else
            {
                // Cancelling also lands here, since only the open-in-new-window text is handled
                // above.
                ActionTapped?.Invoke(this, new BrowserShareEventArgs() { SelectedAction = action });
            }
        }

        public event EventHandler<BrowserShareEventArgs> PopulateActions;
        public event EventHandler<BrowserShareEventArgs> ActionTapped;
    }

    public class BrowserShareEventArgs : EventArgs
    {
        public List<string> Actions { get; set; }
        public string SelectedAction { get; set; }
    }
}
