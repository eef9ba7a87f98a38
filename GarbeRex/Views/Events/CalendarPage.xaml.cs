/*
 * Shows a grouped calendar list backed by CalendarViewModel, setting the list's source each time
 * the view model reports a finished load and showing load errors in an alert after reporting them
 * to AppCenter. Messages from AppShell drive the loading: an unlock message starts a load only
 * while the list still has no source, and a lock message stops the view model and drops the unlock
 * subscription. Each appearance makes sure a settings toolbar item exists. For members allowed to
 * create events, it also adds an item that opens event creation through one lazily built
 * CreateEventViewModel; a successful create closes the modal page and reloads the calendar.
 * Tapping an event row pushes a detail page.
 */
using System;
using System.Linq;
using Localization;
using RenveVan.ViewModels.Events;
using Xamarin.Essentials;
using GarbeRex.Controls;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan.Data;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPage : IPhoneXAwareContentPage
    {
        CalendarViewModel viewModel;
        CreateEventViewModel createEventViewModel;

        public CalendarPage()
        {
            InitializeComponent();
            this.Container = uxPage;

            viewModel = new CalendarViewModel(App.PhoneFeatureService, App.Service);
            listView.GroupHeaderTemplate = new DataTemplate(typeof(Controls.HeaderCell));

            viewModel.LoadCompleted += (sender, e) =>
            {
                if (viewModel.Entries == null)
                {
                    // When Entries is null the list still gets a one-element source holding null
                    // rather than no source, so ItemsSource stops being null and the unlock
                    // handler below will not start another load.
                    listView.ItemsSource = new string[1] { null };
                }
                else
                {
                    listView.ItemsSource = viewModel.GroupedEntries;
                }

                // The "F" format gives the full date and long time in the current culture.
                uxLastUpdate.Text = Localization.Localize.Translate("Calendar.LastUpdated") + " " + System.DateTime.Now.ToString("F");
            };

            viewModel.Error += (sender, e) =>
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e.Exception);
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            MessagingCenter.Subscribe<AppShell, string>(this, "FEATURES_UNLOCKED", (AppShell sender, string username) =>
            {
                // A non-null source means a load has already completed, so repeated unlock
                // messages only trigger the first load.
                if (listView.ItemsSource == null)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the load waits 100 ms and runs once, because returning false
                        // stops the timer.
                        Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                        {
                            viewModel.LoadEventsCommand.Execute(null);
                            listView.RefreshCommand.Execute(null);

                            return false;
                        });
                    }
                    else
                    {
                        viewModel.LoadEventsCommand.Execute(null);
                        listView.RefreshCommand.Execute(null);
                    }
                }
            });

            // A sign-out ends this page, as the next member gets a new one: its calendar stops
            // answering and reloading.
            MessagingCenter.Subscribe<AppShell>(this, "FEATURES_LOCKED", (sender) =>
            {
                MessagingCenter.Unsubscribe<AppShell, string>(this, "FEATURES_UNLOCKED");
                viewModel.Stop();
            });

            BindingContext = viewModel;
        }

        public void ShowEventDetails(CalendarEvent calendarEvent)
        {
            // Each detail page gets its own view model built around the tapped event.
            var eventPage = new EventPage() { BindingContext = new CalendarEventViewModel(App.PhoneFeatureService, App.Service, calendarEvent) };
            this.Navigation.PushAsync(eventPage);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on every return to this page, so the count check keeps the settings
            // item from being added again.
            if (ToolbarItems.Count == 0)
            {
                this.ToolbarItems.Add(new ToolbarItem("", "Toolbar_Settings", () => OnSettings(), ToolbarItemOrder.Primary, 0));
            }

            // The settings item alone gives a count of 1, so the add item is added only while it
            // is missing: on the first appearance the count goes from 1 to 2, and later
            // appearances skip this block.
            if (App.CurrentMember != null && ToolbarItems.Count <= 1)
            {
                if (App.CurrentMember.CanCreateEvents == true)
                {
                    // The create view model and its handlers are built once and reused by every
                    // later add, so the handlers are never attached twice.
                    if (createEventViewModel == null)
                    {
                        createEventViewModel = new CreateEventViewModel(App.PhoneFeatureService, App.Service);
                        createEventViewModel.GetNewEventData();

                        createEventViewModel.CreateEventFailed += (sender, e) =>
                        {
                            DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), Localization.Localize.Translate("CreateEvent.Error.Unknown"), "OK");
                        };

                        createEventViewModel.CreateEventCompleted += (sender, e) =>
                        {
                            App.PhoneFeatureService.Notify(Localization.Localize.Translate("CreateEvent.Message.Success"));

                            Navigation.PopModalAsync();

                            // The calendar is reloaded only for events not marked hidden, 500 ms
                            // later on the main thread and once.
                            if (!createEventViewModel.Event.OptionHidden)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                                    {
                                        viewModel.LoadCalendar();

                                        return false;
                                    });
                                });
                            }
                        };
                    }

                    ToolbarItems.Add(new ToolbarItem("", "Toolbar_Add", () => OnAdd(), ToolbarItemOrder.Primary, 0));
                }
            }
        }

        public async void OnSettings()
        {
            await this.Navigation.PushAsync(new CalendarSettingsPage());
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is CalendarEvent calendarEvent))
            {
                return;
            }

            ShowEventDetails(calendarEvent);
            // Clearing the selection removes the highlight that the tap left on the row.
            listView.ClearValue(ListView.SelectedItemProperty);
        }

        public async void OnAdd()
        {
            // Nothing happens until the create view model has at least one calendar; the field
            // itself is set in OnAppearing before the add item that calls this method exists.
            if (createEventViewModel.Calendars == null ||
                createEventViewModel.Calendars.Count == 0)
            {
                return;
            }

            // The event is prepared before the shared view model is bound to the modal page.
            createEventViewModel.InitializeEvent();
            await Navigation.PushModalAsync(new CreateEventPage() { BindingContext = createEventViewModel });
        }
    }
}
