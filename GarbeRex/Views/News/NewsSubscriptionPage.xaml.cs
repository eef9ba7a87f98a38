/*
 * Shows the user's news source subscriptions in a list, lets them add sources they are not yet
 * subscribed to, and lets them remove one from a row. The constructor wires the view model's
 * events and then starts the subscription fetch. The list fills only when that fetch completes.
 * Adding loads the available sources first if needed, then opens a picker that shares this view
 * model. Each saved change is broadcast to other pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Localization;

using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.News;

using GarbeRex.Styles;

namespace GarbeRex.Views.News
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsSubscriptionPage : ContentPage
    {
        NewsSubscriptionViewModel viewModel;
        public NewsSubscriptionPage()
        {
            this.InitializeComponent();

            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("", "Toolbar_Add", OnAdd));

            viewModel = new NewsSubscriptionViewModel(App.PhoneFeatureService, App.Service);
            // Errors are sent to App Center crash tracking and shown in an alert that is not
            // awaited.
            viewModel.Error += (sender, e) => {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e.Exception);
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            viewModel.FetchSubscriptionCompleted += (sender, e) => {
                ListView.ItemsSource = viewModel.Subscription;
            };

            viewModel.PersistSubscriptionCompleted += (sender, e) => {
                // Any subscriber listening for this message with a Page sender is told that the
                // subscription changed.
                MessagingCenter.Send<Page>(this, "NEWS_SUBSCRIPTION_UPDATED");
            };

            BindingContext = viewModel;
            viewModel.FetchSubscription();
        }

        private void SourcesLoaded(object sender, EventArgs e)
        {
            viewModel.FetchSourcesCompleted -= SourcesLoaded;
            OnAdd();
        }

        public void OnAdd()
        {
            if (viewModel.Sources == null)
            {
                // The page opens only after sources load; the handler unsubscribes itself so later
                // fetches do not reopen it, then calls OnAdd again with Sources set. It is
                // subscribed once however often Add is tapped before then.
                viewModel.FetchSourcesCompleted -= SourcesLoaded;
                viewModel.FetchSourcesCompleted += SourcesLoaded;
                viewModel.FetchSources();
                return;
            }

            // Only sources whose Id is not already subscribed are offered. For example,
            // subscriptions 1 and 3 with sources 1, 2 and 3 leave only source 2.
            List<int> subscriptionIds = new List<int>();

            foreach (NewsSource news in viewModel.Subscription)
            {
                subscriptionIds.Add(news.Id);
            }

            List<NewsSource> possibleSources = new List<NewsSource>();

            foreach (NewsSource source in viewModel.Sources)
            {
                if (!subscriptionIds.Contains(source.Id))
                {
                    possibleSources.Add(source);
                }
            }

            Navigation.PushAsync(new NewsSourcesPage(viewModel, possibleSources));
        }

        private void RemoveNewsSource(object sender, EventArgs eventArgs)
        {
            // The sender is the row's Grid, which is bound to a NewsSource. If the source is null,
            // nothing is removed, but the swipe and the selection are still reset.
            NewsSource source = (sender as Grid).BindingContext as NewsSource;

            if (source != null)
            {
                viewModel.RemoveSubscription(source);
            }

            ListView.ResetSwipe(false);
            ListView.SelectedItems.Clear();
        }
    }
}
