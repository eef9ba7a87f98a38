/*
 * Lists news sources the user can subscribe to. Tapping one passes it to the subscription view
 * model and removes it from the bound ObservableCollection, so it disappears from the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RenveVan.Data;
using RenveVan.ViewModels.News;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.News
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewsSourcesPage : ContentPage
	{
		public NewsSourcesPage(NewsSubscriptionViewModel viewModel, List<NewsSource> sources)
		{
			this.InitializeComponent();
			this.ViewModel = viewModel;
			// Wraps a new collection around the items, so removals here leave the caller's list
			// unchanged.
			this.Sources = new ObservableCollection<NewsSource>(sources);
			this.listView.ItemsSource = this.Sources;
		}

		private void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			NewsSource newsSource = e.Item as NewsSource;
			if (newsSource != null)
			{
				this.ViewModel.AddSubscription(newsSource);
				this.Sources.Remove(newsSource);
			}
		}

		private NewsSubscriptionViewModel ViewModel;

		private ObservableCollection<NewsSource> Sources;
	}
}
