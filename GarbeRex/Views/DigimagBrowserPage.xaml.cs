using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels;
using Localize = Localization.Localize;

namespace GarbeRex.Views
{
	/// <summary>
	/// An WebView containing external contents
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DigimagBrowserPage : ContentPage
	{

		protected string Url;
		protected DigimagBrowserViewModel viewModel;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="url"><see cref="string">URL</see> to a resource.</param>
		/// <param name="title"><see cref="string">Title</see> of the webiste.</param>
		public DigimagBrowserPage(string url, string title)
		{
			InitializeComponent();
			ToolbarItems.Clear();
			ToolbarItems.Add(new ToolbarItem("", "Toolbar_Share", OnShare));

			Url = url;

			webView.Source = url;
			Title = title;

			viewModel = new DigimagBrowserViewModel(App.PhoneFeatureService, App.Service);
            viewModel.LoadCompleted += Digimags_Loaded;
			viewModel.LoadDigimags();

			BindingContext = viewModel;

		}

		void Digimags_Loaded(object sender, EventArgs e) {
            // Inserted at index 0 so the selection button sits before the share button; it is only
            // added once the list has loaded, so the popup can't be opened empty.
            ToolbarItems.Insert(0, new ToolbarItem("", "Toolbar_Settings", ShowDigimagsPopup));
            // An empty list keeps the title.
            Title = viewModel.Digimags.FirstOrDefault()?.Name ?? Title;
        }

		/// <summary>
		/// Method which is called when the share button on the toolbar is tapped.
		/// </summary>
		public async void OnShare()
		{
			var actionsheetButtons = new List<string>();
			var openInNewWindow = Localize.Translate("Browser.Action.OpenInNewWindow");
			actionsheetButtons.Add(openInNewWindow);
			string result = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null, actionsheetButtons.ToArray());
			if (result == openInNewWindow)
			{
				// Url is kept in step with the tapped digimag, so this opens whatever page the web
				// view was last pointed to, not the constructor URL.
				App.PhoneFeatureService.Browse(Url);
				return;
			}
		}

		/// <summary>
		/// Method which is called when the settings button on the toolbar is tapped; shows the digimag selection popup.
		/// </summary>
		public void ShowDigimagsPopup()
		{
			this.uxDigimagsPopup.Show(false);
		}

		void OnDigimagTapped(object sender, ItemTappedEventArgs e)
		{
			// Taps on anything that isn't a Digimag are ignored and leave the popup open.
			if (!(e.Item is Digimag digimag))
			{
				return;
			}
			Title = digimag.Name;
			// Updated before loading so a later share opens this digimag.
			Url = digimag.Uri;
			App.PhoneFeatureService.Notify(Localize.Translate("ExternalContent.PleaseWait"));
			webView.Source = digimag.Uri;
			uxDigimagsPopup.Dismiss();
		}
	}
}
