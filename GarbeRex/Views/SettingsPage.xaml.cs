/*
 * Builds the settings table in code and shows or hides its signed-in parts according to the
 * current user name. InitializeTableView creates three sections but adds only the login and info
 * sections to the table. It then calls UpdatePage with the main page's user name, and calls it
 * again on every "AUTHENTICATION" message. UpdatePage adds the exchange cell and inserts the
 * application section when a name is present, and removes both when the name is null or empty. The
 * platform check fills the application section with either an iOS settings-launcher cell or an
 * external-scanner switch.
 */
using System;

using Xamarin.Forms;

using GarbeRex.Controls.TableView;
using Localization;

namespace GarbeRex.Views
{
    public partial class SettingsPage : ContentPage
    {
        TVTableSection loginSection;
        TVImageCell loginCell;

        /// <summary>
        /// Created once but left out of every section during setup, so that UpdatePage alone
        /// decides whether it appears.
        /// </summary>
        TVImageCell exchangeCell;

        /// <summary>
        /// Kept as a field so that it can be removed and reinserted between the login and info
        /// sections as the user signs in or out.
        /// </summary>
        TVTableSection applicationSection;

        public SettingsPage()
        {
            InitializeComponent();
            InitializeTableView();
        }

        private void InitializeTableView()
        {
            loginSection = new TVTableSection(true) { Title = Localize.Translate("Settings.Groups.Authentication") };
            applicationSection = new TVTableSection(true) { Title = Localize.Translate("Settings.Groups.Application") };
            var infoSection = new TVTableSection(true);

            // Login section.
            loginCell = new TVImageCell()
            {
                Text = Localize.Translate("Login.Title"),
                ImageSource = "Cells_SettingsLogin",
                ShowDisclosure = true,
                Command = new Command(() =>
                {
                    Navigation.PushAsync(LoginPage.GetInstance());
                })
            };
            loginSection.Add(loginCell);
            Routing.RegisterRoute("login", typeof(LoginPage));

            // Data exchange.
            exchangeCell = new TVImageCell()
            {
                Text = Localize.Translate("Settings.Exchange"),
                ImageSource = "Cells_SettingsExchange",
                ShowDisclosure = true,
                Command = new Command(() =>
                {
                    Navigation.PushAsync(new DataExchangePage());
                })
            };
            Routing.RegisterRoute("exchange", typeof(DataExchangePage));

            // Application section.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS settings screen
                var iOSSettingsCell = new TVImageCell()
                {
                    Text = Localize.Translate("Settings.Application.iOSSettings"),
                    ImageSource = "Cells_Settings",
                    Command = new Command(() =>
                    {
                        Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    })
                };
                applicationSection.Add(iOSSettingsCell);
            }
            else
            {
                var enableExternalScannerCell = new TVSwitchCell(true)
                {
                    Text = Localize.Translate("Settings.Application.EnableExternalScanner"),
                    ImageSource = "Cells_Settings",
                    IsOn = App.PhoneFeatureService.EnableExternalScanner
                };
                // Each toggle writes the switch's IsOnStrict value straight to the phone feature
                // service, so this page has no separate save step.
                enableExternalScannerCell.StateChanged += (sender, e) =>
                {
                    App.PhoneFeatureService.EnableExternalScanner = (sender as TVSwitchCell).IsOnStrict;
                };
                applicationSection.Add(enableExternalScannerCell);
            }

            var newsCell = new TVImageCell()
            {
                Text = Localize.Translate("Settings.News"),
                ImageSource = "Cells_SettingsNews",
                ShowDisclosure = true,
                Command = new Command(() =>
                {
                    Navigation.PushAsync(new News.NewsSubscriptionPage());
                })
            };
            applicationSection.Add(newsCell);
            Routing.RegisterRoute("news-subscription", typeof(News.NewsSubscriptionPage));

            // Info Section.
            var aboutCell = new TVImageCell()
            {
                Text = Localize.Translate("About.Title"),
                ImageSource = "Cells_SettingsInfo",
                ShowDisclosure = true,
                Command = new Command(() =>
                {
                    Navigation.PushAsync(new AboutPage());
                })
            };
            infoSection.Add(aboutCell);
            infoSection.CloseSection();

            // The application section is deliberately not added here; UpdatePage inserts it at
            // index 1 once a user name is known.
            tableView.Add(loginSection);
            tableView.Add(infoSection);
            tableView.FillScreen();

            // If GetMainPage returns null, the name is null and the page starts in its signed-out
            // layout.
            UpdatePage((App.Current as App).GetMainPage()?.UserName);
            MessagingCenter.Subscribe<Page, string>(this, "AUTHENTICATION", (sender, userName) =>
            {
                // Each message carries the new user name, and a null or empty name switches the
                // page back to its signed-out layout.
                UpdatePage(userName);
            });
        }

        private void UpdatePage(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                loginCell.Text = Localize.Translate("Login.Title");
                tableView.Remove(applicationSection);
                // The Contains checks make repeated calls with the same state harmless, so no cell
                // is added twice or removed when it is absent.
                if (loginSection.Contains(exchangeCell))
                {
                    loginSection.Remove(exchangeCell);
                }
            }
            else
            {
                loginCell.Text = userName;
                if (!loginSection.Contains(exchangeCell))
                {
                    loginSection.Add(exchangeCell);
                }
                // IndexOf returns -1 when the section is absent. For example, a signed-out table
                // holds [login, info]; after sign-in it becomes [login, application, info], and a
                // second sign-in leaves it unchanged.
                if (tableView.IndexOf(applicationSection) == -1)
                {
                    tableView.Insert(1, applicationSection);
                }
            }
        }

        void CausalImage_Tapped(object sender, EventArgs e)
        {
            // Opens a fixed web address through the phone feature service rather than through
            // navigation.
            App.PhoneFeatureService.Browse("https://www.northwind.example/");
        }
    }
}
