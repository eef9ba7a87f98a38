/*
 * Builds a settings page whose table holds one section with a single button for subscribing to the
 * event feed. The constructor creates the view model from the app services, then fills the table.
 * Tapping the button fetches the feed address from the view model. On iOS the address is opened
 * with its https scheme swapped for webcal. Elsewhere it is copied to the clipboard and an alert
 * says so. A null address shows a not-available alert.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Localization;
using RenveVan.ViewModels.Events;
using GarbeRex.Controls.TableView;

namespace GarbeRex.Views.Events {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CalendarSettingsPage : ContentPage {
        CalendarSettingsViewModel viewModel;

        public CalendarSettingsPage () {
            InitializeComponent ();

            viewModel = new CalendarSettingsViewModel (App.PhoneFeatureService, App.Service);
            InitializeTable ();
        }

        void InitializeTable () {
            var section = new TVTableSection (true) {
                Title = Localize.Translate ("CalendarSettings.Subscription")
            };
            section.Add (new TVButtonCell {  Text = Localize.Translate ("CalendarSettings.SubscribeEventFeed"),  
                                             Command = new Command (DoSubscribeEventFeed) });
            tableView.Add (section);
        }

        void DoSubscribeEventFeed() {
            // The wait notice appears before the address is fetched, so the user gets feedback
            // while GetSubscriptionUri runs.
            App.PhoneFeatureService.Notify (Localize.Translate ("ExternalContent.PleaseWait"));

            var subscriptionUri = viewModel.GetSubscriptionUri ();
            if (subscriptionUri != null) {
                if (Device.RuntimePlatform == Device.iOS) {
                    App.PhoneFeatureService.Browse (subscriptionUri.Replace ("https://", "webcal://"));
                }
                else {
                    App.PhoneFeatureService.SendTextToClipboard (subscriptionUri);
                    DisplayAlert (Localize.Translate ("CalendarSettings.Subscription"),
                                  Localize.Translate ("CalendarSettings.Message.UriSentToClipboard"), "OK");
                }
            }
            else {
                DisplayAlert (Localize.Translate ("CalendarSettings.Subscription"),
                              Localize.Translate ("CalendarSettings.Message.SubscriptionNotAvailable"), "OK");
            }
        }
    }
}
