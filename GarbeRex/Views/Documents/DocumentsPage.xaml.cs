/*
 * Shows a documents tree and opens whatever the user taps. The parameterless constructor starts at
 * the top level: it builds a fresh view model, routes its errors to an alert and starts loading
 * files. Tapping a folder pushes another instance of this page, built from a child view model the
 * current one creates. Tapping a file resolves a URI and opens it in a platform-specific way.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenveVan.ViewModels.Documents;
using Localization;
using RenveVan.Data;

namespace GarbeRex.Views.Documents
{
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class DocumentsPage : IPhoneXAwareContentPage
	{
        DocumentsViewModel ViewModel;

        public DocumentsPage()
		{
			InitializeComponent ();
            Container = uxPage;

            ViewModel = new DocumentsViewModel(App.PhoneFeatureService, App.Service);
            // The handler is attached before LoadFiles runs, so any error raised while loading can
            // be shown.
            ViewModel.Error += (sender, e) => DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            ViewModel.LoadFiles();

            BindingContext = ViewModel;
        }

        public DocumentsPage(DocumentsViewModel viewModel)
        {
            InitializeComponent();
            Container = uxPage;

            ViewModel = viewModel;

            // The title is set only for folder pages, from the folder's root.
            Title = ViewModel.Root.Title;

            BindingContext = ViewModel;
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            FolderFile selected = e.Item as FolderFile;
            // Taps on items that are not a FolderFile do nothing.
            if (selected == null)
            {
                return;
            }

            if (selected is Folder)
            {
                var page = new DocumentsPage(ViewModel.CreateFromFolder(selected as Folder));

                Navigation.PushAsync(page);
            }
            else
            {
                // The platform flag passed here is true only on Android; a null or empty URI means
                // the tap is ignored.
                string uri = App.Service.GetFileURI(selected as File, Device.RuntimePlatform == Device.Android);
                if (!string.IsNullOrEmpty(uri))
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        App.PhoneFeatureService.Browse(uri);
                    }
                    else
                    {
                        Shell.Current.FlyoutIsPresented = false;
                        App.PhoneFeatureService.Notify(Localize.Translate("ExternalContent.PleaseWait"));

                        Navigation.PushAsync(new BrowserPage(uri, selected.Title, true));
                    }
                }
            }
        }
    }
}
