/*
 * Builds the app's flyout navigation and shows or hides its feature entries as the user signs in
 * and out. The constructor creates every flyout and menu entry once, adds only dashboard and
 * settings, subscribes to messages and tries an automatic sign-in from stored credentials. An
 * AUTHENTICATION message with a user name unlocks calendar, directory, clubs and multi-district,
 * then loads the multi-district to add documents, magazine and skill base. An empty name locks
 * them again and clears their pages. Other messages toggle the barcode scanner entry and the
 * calendar badge, and a new-release event prompts the user and schedules another check.
 */
using System;
using System.Collections.Generic;
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using GarbeRex.Controls;
using GarbeRex.Views.CZRDM;
using GarbeRex.Views.Documents;
using GarbeRex.Views.Events;
using GarbeRex.Views.Persons;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Set only through RegisterOldDeviceToken and sent with the current token after sign-in;
        /// stays null until then.
        /// </summary>
        private string previousDeviceToken;
        /// <summary>
        /// Records whether barcodeScannerItem is in Items, so the entry is inserted once and
        /// removed only when present.
        /// </summary>
        private bool hasBarcodeScanner;

        /// <summary>
        /// These page fields are replaced with new pages on each unlock.
        /// </summary>
        public CalendarPage calendarPage;
        public ClubsPage clubsPage;
        public MultiDistrictPage multiDistrictPage;

        /// <summary>
        /// These entries are built once and reused across sign-ins. LockFeatures and UnlockFeatures
        /// add and remove these same instances, and the Items.Contains checks depend on that
        /// identity.
        /// </summary>
        public readonly ShellItem dashboardItem;
        public readonly ShellItem calendarItem;
        public readonly MenuItem barcodeScannerItem;
        public readonly ShellItem directoryItem;
        public readonly ShellItem clubsItem;
        public readonly MenuItem digimagItem;
        public readonly MenuItem skillbaseItem;
        public readonly ShellItem multiDistrictItem;
        public readonly ShellItem documentsItem;
        public readonly ShellItem settingsItem;

        private AppShellViewModel ViewModel { get; set; }

        /// <summary>
        /// Set from each AUTHENTICATION message; null or empty while signed out.
        /// </summary>
        public string UserName { get; private set; }

        public AppShell()
        {
            InitializeComponent();

            ViewModel = new AppShellViewModel(App.PhoneFeatureService, App.Service);
            ViewModel.NewReleaseAvailable += OnNewReleaseAvailable;

            // Dashboard and settings get their pages here because they are visible before sign-in.
            // Calendar, clubs, multi-district and documents get content only on unlock.
            var dashboard = new FlyoutItemBadge();
            dashboard.Title = Localize.Translate("Drawer.Dashboard");
            dashboard.Icon = "Drawer_Dashboard";
            dashboard.Route = "dashboard";
            dashboard.Items.Add(new ShellContent { Content = new DashboardPage() });
            dashboardItem = dashboard;

            var calendar = new FlyoutItemBadge();
            calendar.Title = Localize.Translate("Drawer.Calendar");
            calendar.Icon = "Drawer_Calendar";
            calendar.Route = "calendar";
            calendarItem = calendar;

            // Not added to Items here; the CAN_REVIEW_EVENT_TICKETS handler inserts and removes
            // it.
            barcodeScannerItem = new MenuItem
            {
                Text = Localize.Translate("Drawer.BarcodeScanner"),
                IconImageSource = "Drawer_BarcodeScanner",
                Command = new Command(() =>
                {
                    DependencyService.Get<IScanner>().Scan(null);
                })
            };

            var directory = new FlyoutItemBadge();
            directory.Title = Localize.Translate("Drawer.Directory");
            directory.Icon = "Drawer_Directory";
            directory.Route = "directory";
            // A template rather than a page, so the directory page is built only when the entry is
            // first shown.
            directory.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(DirectoryPage)) });
            directoryItem = directory;

            var clubs = new FlyoutItemBadge();
            clubs.Title = Localize.Translate("Drawer.Clubs");
            clubs.Icon = "Drawer_Clubs";
            clubs.Route = "clubs";
            clubsItem = clubs;

            digimagItem = new MenuItem
            {
                Text = Localize.Translate("Drawer.Digimag"),
                IconImageSource = "Drawer_Digimag",
                Command = new Command(async () =>
                {
                    // The address is read when the command runs, from the CommandParameter set in
                    // PopulateItemsAfterMultiDistrictIsLoaded.
                    string uri = digimagItem.CommandParameter as string;
                    Shell.Current.FlyoutIsPresented = false;
                    App.PhoneFeatureService.Notify(Localize.Translate("ExternalContent.PleaseWait"));
                    // Navigation goes back to the root before the browser page is pushed, so the
                    // browser does not stack on other pages; the push waits for the pop, which
                    // would otherwise drop it.
                    await Navigation.PopToRootAsync(false);
                    await Navigation.PushAsync(new DigimagBrowserPage(uri, digimagItem.Text));
                })
            };

            skillbaseItem = new MenuItem
            {
                Text = Localize.Translate("Drawer.Skillbase"),
                IconImageSource = "Drawer_Skillbase",
                Command = new Command(() =>
                {
                    // The skill base address is set on the dispatcher before this entry is
                    // inserted, in PopulateItemsAfterMultiDistrictIsLoaded.
                    LBDispatcher.GetInstance().ShowSkillBase();
                })
            };

            var multiDistrict = new FlyoutItemBadge();
            multiDistrict.Title = Localize.Translate("Drawer.MultiDistrict");
            multiDistrict.Icon = "Drawer_MultiDistrict";
            multiDistrict.Route = "multidistrict";
            multiDistrictItem = multiDistrict;

            var documents = new FlyoutItemBadge();
            documents.Title = Localize.Translate("Drawer.Documents");
            documents.Icon = "Drawer_Documents";
            documents.Route = "documents";
            documentsItem = documents;

            var settings = new FlyoutItemBadge();
            settings.Title = Localize.Translate("Drawer.Settings");
            settings.Icon = "Drawer_Settings";
            settings.Route = "settings";
            settings.Items.Add(new ShellContent { Content = new SettingsPage() });
            settingsItem = settings;

            // Settings sits at index 1, so later inserts before it keep it last.
            Items.Add(dashboardItem);
            Items.Add(settingsItem);

            // Both AUTHENTICATION handlers run for each message. This one records the name and, on
            // sign-in, schedules token registration 10 seconds later. Returning false makes the
            // timer fire once. Registration runs if either token is non-null, so a previous token
            // is still sent when no current token is available.
            MessagingCenter.Subscribe<Page, string>(this, "AUTHENTICATION", (sender, userName) =>
            {
                UserName = userName;
                if (!string.IsNullOrEmpty(userName))
                {
                    Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                    {
                        string deviceToken = App.PhoneFeatureService.GetNotificationDeviceToken();
                        if (previousDeviceToken != null || deviceToken != null)
                        {
                            App.Service.RegisterDeviceTokensAsync(previousDeviceToken, deviceToken);
                        }
                        return false;
                    });
                }
            });

            // A null or empty name locks the features and clears the current member. A real name
            // unlocks them and checks for a newer release.
            MessagingCenter.Subscribe<Page, string>(this, "AUTHENTICATION", (sender, userName) =>
            {
                if (string.IsNullOrEmpty(userName))
                {
                    LockFeatures();
                    App.CurrentMember = null;
                    return;
                }
                UnlockFeatures();
                CheckNewRelease();
            });

            // A count of 3 shows "3"; zero or a negative count sets an empty badge.
            MessagingCenter.Subscribe<AbstractViewModel, int>(this, "EVENTS_UNANSWERED", (sender, unansweredEvents) =>
            {
                (calendarItem as FlyoutItemBadge).BadgeText = unansweredEvents > 0 ? unansweredEvents.ToString() : string.Empty;
            });

            // Repeated true or false messages change nothing, because hasBarcodeScanner is checked
            // first.
            MessagingCenter.Subscribe<AbstractViewModel, bool>(this, "CAN_REVIEW_EVENT_TICKETS", (sender, canReviewEventTickets) =>
            {
                if (barcodeScannerItem == null)
                {
                    return;
                }
                if (canReviewEventTickets)
                {
                    if (!hasBarcodeScanner)
                    {
                        // Index 2 puts the scanner after the dashboard and, when present, the
                        // calendar.
                        Items.Insert(2, barcodeScannerItem);
                        hasBarcodeScanner = true;
                    }
                }
                else if (hasBarcodeScanner)
                {
                    RemoveMenuItem(barcodeScannerItem);
                    hasBarcodeScanner = false;
                }
            });

            // Stored credentials are copied into the login page's view model. Without a possible
            // sign-in, no AUTHENTICATION message comes from here and the shell stays locked until
            // the user signs in elsewhere.
            LoginViewModel loginViewModel = LoginPage.ViewModel;
            loginViewModel.CurrentMultiDistrict = App.PhoneFeatureService.MultiDistrict;
            loginViewModel.Username = App.PhoneFeatureService.Username;
            loginViewModel.Password = App.PhoneFeatureService.Password;
            if (loginViewModel.CanSignIn)
            {
                // Subscribed before DoLogin is called, so the completion is not missed.
                loginViewModel.DoLoginCompleted += OnDoLoginCompleted;
                loginViewModel.DoLogin();
            }

            // Keeps the stored setting, the login view model and the client credentials on the
            // same user name.
            MessagingCenter.Subscribe<object, string>(this, "USERNAME_CHANGED", (sender, username) =>
            {
                App.PhoneFeatureService.Username = username;
                loginViewModel.Username = username;
                App.Service.Client.Credentials.Username = username;
            });

            // Registered so DistrictPage can be reached by the route name "district".
            Routing.RegisterRoute("district", typeof(DistrictPage));
        }

        /// <summary>
        /// Unsubscribing first makes this handler run once per automatic sign-in. The client is
        /// copied only when App.Service has none. A failed sign-in sends nothing, so features stay
        /// locked.
        /// </summary>
        private void OnDoLoginCompleted(object sender, LoginViewModel.LoginCompletedEventArgs e)
        {
            LoginPage.ViewModel.DoLoginCompleted -= OnDoLoginCompleted;
            if (App.Service.Client == null)
            {
                App.Service.Client = LoginPage.ViewModel.Service.Client;
            }
            if (e.Authenticated)
            {
                MessagingCenter.Send<Page, string>(this, "AUTHENTICATION", e.UserName);
            }
        }

        protected async void OnNewReleaseAvailable(object sender, EventArgs e)
        {
            // The version fills the first format placeholder and the date the second.
            string message = string.Format(Localize.Translate("Application.NewVersion.Message"), ViewModel.Release.Version, ViewModel.Release.Date);
            if (await DisplayAlert(Localize.Translate("Application.NewVersion.Title"), message, Localize.Translate("Action.Yes"), Localize.Translate("Action.Later")))
            {
                // The store page opened depends on the running platform.
                if (Device.RuntimePlatform == "iOS")
                {
                    App.PhoneFeatureService.Browse("https://itunes.apple.com/app/idYOUR_APP_STORE_ID?ls=1&mt=8");
                }
                else
                {
                    App.PhoneFeatureService.Browse("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME");
                }
            }
            // Whatever the answer, one release check runs four hours later. If that check raises
            // this event again, the prompt and the timer repeat.
            Device.StartTimer(TimeSpan.FromHours(4), () =>
            {
                CheckNewRelease();
                return false;
            });
        }

        /// <summary>
        /// Only a token set before the timer fires, 10 seconds after sign-in, is sent with the
        /// registration.
        /// </summary>
        public void RegisterOldDeviceToken(string previousToken)
        {
            previousDeviceToken = previousToken;
        }

        /// <summary>
        /// Every platform other than Android queries release information as "iOS".
        /// </summary>
        private void CheckNewRelease()
        {
            if (Device.RuntimePlatform == "Android")
            {
                ViewModel.LoadReleaseInformation("android");
                return;
            }
            ViewModel.LoadReleaseInformation("iOS");
        }

        private void UnlockFeatures()
        {
            // Items is changed on the main thread because it drives the visible flyout.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Missing entries go in after the dashboard, in list order. On a first unlock
                // calendar lands at 1, directory at 2, clubs at 3 and multi-district at 4, pushing
                // settings to 5. Entries already present are skipped without advancing the
                // position.
                int position = 1;
                var featureItems = new List<ShellItem>
                {
                    calendarItem,
                    directoryItem,
                    clubsItem,
                    multiDistrictItem
                };
                foreach (ShellItem item in featureItems)
                {
                    if (item != null && !Items.Contains(item))
                    {
                        // Calendar, clubs and the multi-district get fresh pages on each unlock
                        // because LockFeatures clears their contents; directory keeps the template
                        // set in the constructor.
                        if (item == calendarItem)
                        {
                            calendarPage = new CalendarPage();
                            calendarItem.Items.Add(new ShellContent { Content = calendarPage });
                        }
                        else if (item == clubsItem)
                        {
                            clubsPage = new ClubsPage();
                            clubsItem.Items.Add(new ShellContent { Content = clubsPage });
                        }
                        else if (item == multiDistrictItem)
                        {
                            multiDistrictItem.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(MultiDistrictPage)) });
                        }
                        Items.Insert(position++, item);
                    }
                }

                // The view model instance is shared. The fetch runs only when nothing is loaded
                // yet; otherwise the remaining entries are added at once.
                MultiDistrictViewModel viewModel = MultiDistrictViewModel.GetInstance(App.PhoneFeatureService, App.Service);
                if (viewModel.MultiDistrict == null)
                {
                    // This handler is added on every unlock while no multi-district is loaded, and
                    // removes itself when the fetch completes.
                    EventHandler<EventArgs> fetched = null;
                    fetched = (sender, e) =>
                    {
                        viewModel.FetchMultiDistrictCompleted -= fetched;
                        PopulateItemsAfterMultiDistrictIsLoaded(viewModel);
                    };
                    viewModel.FetchMultiDistrictCompleted += fetched;
                    // The id is derived from the multi-district stored on the device.
                    viewModel.Fetch(App.Service.GetMultiDistrictId(App.PhoneFeatureService.MultiDistrict));
                }
                else
                {
                    PopulateItemsAfterMultiDistrictIsLoaded(viewModel);
                }

                MessagingCenter.Send(this, "FEATURES_UNLOCKED", App.PhoneFeatureService.Username);

                // The pending notification is popped, so an event notification opens the calendar
                // once after this unlock.
                NotificationEvent notification = App.PhoneFeatureService.PopLastNotification();
                if (notification != null && notification.Type == "EVENT")
                {
                    Shell.Current.GoToAsync("//calendar");
                }
            });
        }

        /// <summary>
        /// Runs on the main thread, like UnlockFeatures, because it changes Items.
        /// </summary>
        private void LockFeatures()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The calendar, clubs, multi-district and documents contents are cleared, and the
                // shared multi-district dropped, so the next unlock can build new pages for the next
                // user.
                calendarItem.Items.Clear();
                clubsItem.Items.Clear();
                multiDistrictItem.Items.Clear();
                documentsItem.Items.Clear();
                multiDistrictPage = null;
                MultiDistrictViewModel.Reset();
                Items.Remove(calendarItem);
                if (hasBarcodeScanner)
                {
                    RemoveMenuItem(barcodeScannerItem);
                    hasBarcodeScanner = false;
                }
                Items.Remove(directoryItem);
                Items.Remove(clubsItem);
                Items.Remove(multiDistrictItem);
                Items.Remove(documentsItem);
                // Menu entries are removed by title; entries that are absent are left alone.
                RemoveMenuItem(digimagItem);
                RemoveMenuItem(skillbaseItem);
                MessagingCenter.Send(this, "FEATURES_LOCKED");
            });
        }

        /// <summary>
        /// The collection holds shell items wrapping menu items rather than the MenuItem itself.
        /// The lookup therefore compares each entry's Title with the menu item's Text. Only the
        /// first match is removed, and nothing happens when no entry matches.
        /// </summary>
        private void RemoveMenuItem(MenuItem item)
        {
            for (int index = 0; index < Items.Count; index++)
            {
                if (Items[index].Title == item.Text)
                {
                    Items.RemoveAt(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Called either directly from UnlockFeatures or from the one-shot fetch handler once the
        /// multi-district has loaded.
        /// </summary>
        private void PopulateItemsAfterMultiDistrictIsLoaded(MultiDistrictViewModel viewModel)
        {
            // Shortcuts are broadcast on every call, even when the entries below already exist.
            if (viewModel.MultiDistrict.Shortcuts != null)
            {
                MessagingCenter.Send(this, "REFRESH_SHORTCUTS", viewModel.MultiDistrict.Shortcuts);
            }
            // Returning when documents is already present keeps repeated calls from adding
            // duplicate entries.
            if (Items.Contains(documentsItem))
            {
                return;
            }

            // Documents, magazine and skill base all go straight before settings. Each goes in
            // after the one before it, so the final order is documents, magazine, skill base,
            // settings. Starting at 1 skips the dashboard at index 0. Documents get a fresh page.
            documentsItem.Items.Add(new ShellContent { ContentTemplate = new DataTemplate(typeof(DocumentsPage)) });
            for (int index = 1; index < Items.Count; index++)
            {
                if (Items[index].Title == settingsItem.Title)
                {
                    Items.Insert(index, documentsItem);
                    break;
                }
            }

            // The magazine entry appears only when the multi-district supplies a non-empty
            // address. The address is stored as the command parameter, then inserted before
            // settings by the same search.
            string digimag = viewModel.MultiDistrict?.Digimag;
            if (!string.IsNullOrEmpty(digimag))
            {
                digimagItem.CommandParameter = digimag;
                for (int index = 1; index < Items.Count; index++)
                {
                    if (Items[index].Title == settingsItem.Title)
                    {
                        Items.Insert(index, digimagItem);
                        break;
                    }
                }
            }

            // The skill base entry also appears only for a non-empty address, which goes to the
            // dispatcher before the entry is inserted before settings.
            string skillbase = viewModel.MultiDistrict?.Skillbase;
            if (!string.IsNullOrEmpty(skillbase))
            {
                LBDispatcher.GetInstance().SkillBaseUri = skillbase;
                for (int index = 1; index < Items.Count; index++)
                {
                    if (Items[index].Title == settingsItem.Title)
                    {
                        Items.Insert(index, skillbaseItem);
                        // The return ends the method here, since nothing follows the loop.
                        return;
                    }
                }
            }
        }
    }
}
