/*
 * Builds the About page as a table of three sections and runs the version check started from it.
 * The constructor loads the XAML and then fills the table. Tapping the version cell asks
 * App.Service for the latest release for the current platform, and
 * OnLoadReleaseInformationCompleted receives the result on the UI synchronization context. That
 * handler compares the remote build with the installed package version and shows an error,
 * up-to-date, beta or update dialog; the update dialog can open the store page. A logo tap opens a
 * web page through the same phone feature service.
 */
using RenveVan.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // InitializeComponent must run first because filling the table uses the tableView
            // element created from the XAML.
            InitializeTableView();
        }

        /// <summary>
        /// Intialize TableView cells
        /// </summary>
        private void InitializeTableView()
        {
            var header = new Controls.TableView.TVTableSection(true);

            // The version cell's command starts the release lookup and schedules the continuation
            // on the synchronization context captured when the cell is tapped, so the dialogs
            // shown from it run on the UI thread.
            header.Add(new Controls.TableView.TVTextCell(false)
            {
                Text = Localization.Localize.Translate("About.Version"),
                Detail = "RenveVan v" + App.PhoneFeatureService.GetPackageVersion() + " " + Localization.Localize.Translate("About.Version.Tap"),
                Command = new Command(() =>
                {
                    // Check whether a newer release is available
                    App.Service.GetReleaseInformationAsync(Device.RuntimePlatform == "iOS" ? "iOS" : "android").ContinueWith(OnLoadReleaseInformationCompleted, TaskScheduler.FromCurrentSynchronizationContext());
                })
            });
            header.Add(new Controls.TableView.TVTextCell(false)
            {
                Text = Localization.Localize.Translate("About.Title"),
                Detail = Localization.Localize.Translate("About.Message")
            });

            // Only one store cell is added, chosen by platform: iOS gets the App Store link and
            // every other platform gets the Google Play link.
            var rateAppSection = new Controls.TableView.TVTableSection(true);
            if (Device.RuntimePlatform == "iOS")
            {
                rateAppSection.Add(new Controls.TableView.TVTextCell(false)
                {
                    Text = "RenveVan",
                    Detail = Localization.Localize.Translate("About.AppStore"),
                    Command = new Command(() =>
                    {
                        App.PhoneFeatureService.Browse("https://itunes.apple.com/app/idYOUR_APP_ID?ls=1&mt=8");
                    })
                });
            }
            else
            {
                rateAppSection.Add(new Controls.TableView.TVTextCell(false)
                {
                    Text = "RenveVan",
                    Detail = Localization.Localize.Translate("About.GooglePlay"),
                    Command = new Command(() =>
                    {
                        App.PhoneFeatureService.Browse("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID");
                    })
                });
            }

            var includedAppsSection = new Controls.TableView.TVTableSection(true);
            includedAppsSection.Add(new Controls.TableView.TVTextCell(false)
            {
                Text = Localization.Localize.Translate("About.Help"),
                Detail = Localization.Localize.Translate("About.Documentation"),
                Command = new Command(() =>
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // The documentation address comes from the localized string table, so each
                        // language and platform can point to its own page.
                        App.PhoneFeatureService.Browse(Localization.Localize.Translate("About.Documentation.iOS.URL"));
                    }
                    else
                    {
                        App.PhoneFeatureService.Browse(Localization.Localize.Translate("About.Documentation.Android.URL"));
                    }
                })
            });
            // Only the last section is closed with CloseSection before the sections are added to
            // the table.
            includedAppsSection.CloseSection();

            tableView.Add(header);
            tableView.Add(rateAppSection);
            tableView.Add(includedAppsSection);
            // FillScreen is called only after all three sections are in the table.
            tableView.FillScreen();
        }

        /// <summary>
        /// Load release informaiton completed
        /// </summary>
        /// <param name="loadTask"></param>
        private async void OnLoadReleaseInformationCompleted(Task<AppRelease> loadTask)
        {
            // A failed lookup shows the message of the task's AggregateException in an error
            // dialog and nothing else.
            if (loadTask.IsFaulted)
            {
                await DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), loadTask.Exception.Message, "OK");
            }
            else
            {
                // These default texts are used when no release is returned or when both versions
                // are equal.
                string title = Localization.Localize.Translate("Application.UpToDate.Title");
                string message = Localization.Localize.Translate("Application.UpToDate.Message");

                var release = loadTask.Result;
                if (release != null)
                {
                    // Remote build codes are returned as concatinaton of version bytes (e.g. [1, 0, 4] => 00 01 00 04)
                    // Local information we are able to extract the current build version from a version string (e.g 2.0.2.0)
                    Version localVersion;
                    Version remoteVersion;
                    try
                    {
                        // A dot in the remote build chooses the format for both sides. Without a
                        // dot, the local and remote values are both decoded as two-digit build
                        // codes. With a dot, both are parsed as dotted version strings.
                        if (release.Build.IndexOf('.') == -1)
                        {
                            localVersion = BuildCodeToVersion(App.PhoneFeatureService.GetPackageVersion(false));
                            remoteVersion = BuildCodeToVersion(release.Build);
                        }
                        else
                        {
                            localVersion = new Version(App.PhoneFeatureService.GetPackageVersion(false));
                            remoteVersion = new Version(release.Build);
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse failure ends the check without a dialog, including a build
                        // code with fewer than four parts.
                        return;
                    }

                    if (remoteVersion > localVersion)
                    {
                        message = string.Format(Localization.Localize.Translate("Application.NewVersion.Message"), release.Version, release.Date);
                        // DisplayAlert returns true only for the accept button, so only "Yes"
                        // opens the store page and "Later" just closes the dialog.
                        if (await DisplayAlert(Localization.Localize.Translate("Application.NewVersion.Title"), message, Localization.Localize.Translate("Action.Yes"), Localization.Localize.Translate("Action.Later")))
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                App.PhoneFeatureService.Browse("https://itunes.apple.com/app/idYOUR_APP_ID?ls=1&mt=8");
                            }
                            else
                            {
                                App.PhoneFeatureService.Browse("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID");
                            }
                        }

                        // Returning here keeps the generic dialog at the end from also appearing.
                        return;
                    }
                    else if (localVersion > remoteVersion)
                    {
                        // We are ahead of release stream means we are using a more recent internal build or beta release
                        title = Localization.Localize.Translate("Application.Beta.Title");
                        // The beta texts replace the up-to-date defaults when the installed
                        // version is higher than the published one.
                        message = Localization.Localize.Translate("Application.Beta.Message");
                    }
                }
                // This dialog is shown for a null release, for equal versions, or for a local
                // build ahead of the release.
                await DisplayAlert(title, message, "OK");
            }
        }

        /// <summary>
        /// Display the vendor website in browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LogoImage_Tapped(object sender, EventArgs e)
        {
            App.PhoneFeatureService.Browse("https://www.vendor.example/");
        }
        /// <summary>
        /// Convert a version build code to version
        /// </summary>
        /// <param name="buildCode"></param>
        /// <returns></returns>
        Version BuildCodeToVersion(string buildCode)
        {
            // Two-digit tokens are taken from the right end of the code, so the list holds the
            // revision first and the major part last.
            var tokens = new List<int>();
            while (buildCode.Length > 0)
            {
                // When the remaining length is odd, the last token taken is a single leading
                // digit. For example, "1000402" splits into 02, 04, 00 and 1.
                var token = buildCode.Length >= 2 ? buildCode.Substring(buildCode.Length - 2, 2) : buildCode;
                buildCode = buildCode.Substring(0, buildCode.Length - token.Length);
                // int.Parse throws on any non-digit characters, and the caller's catch handles
                // that.
                tokens.Add(int.Parse(token));
            }
            // Only the first four tokens are used. "01000402" gives tokens [2, 4, 0, 1] and
            // Version 1.0.4.2. Fewer than four tokens throws ArgumentOutOfRangeException.
            return new Version(tokens[3], tokens[2], tokens[1], tokens[0]);
        }
    }
}
