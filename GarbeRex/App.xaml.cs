/*
 * Sets up the app's shared services and routes screen-to-screen requests through the Shell. App
 * holds static singletons for the rest of the code. It also exposes a typed resource lookup that
 * falls back to a default value. LBDispatcher navigates to Shell routes and hands data to the
 * destination through one static parameter slot. That parameter is written before the route is
 * requested.
 */
using System;
using RenveVan.Services;
using RenveVan.Utilities;
using GarbeRex.Views;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace GarbeRex
{
    public partial class App : Application
    {
        public static double ScreenDensity { get; set; }

        /// <summary>
        /// Current application theme -- light or dark
        /// </summary>
        public static string AppTheme { get; set; }

        /// <summary>
        /// Singleton instance of IDirectoryService
        /// </summary>
        public static IDirectoryService Service { get; private set; }

        /// <summary>
        /// Singleton instance of IPhoneFeatureService
        /// </summary>
        static IPhoneFeatureService phoneFeatureService;
        public static IPhoneFeatureService PhoneFeatureService
        {
            get
            {
                return phoneFeatureService;
            }
            set
            {
                // Each assignment also rebuilds WebService.UserAgent from the new service's
                // package, hardware and software versions, so the value must be non-null when it
                // is assigned.
                phoneFeatureService = value;
                string hardwareVersion = phoneFeatureService.GetHardwareVersion();
                string softwareVersion = phoneFeatureService.GetSoftwareVersion();
                // Resulting form: "RenveVan/<package version> (<hardware>; <software>)".
                WebService.UserAgent = $"RenveVan/{phoneFeatureService.GetPackageVersion(false)} ({hardwareVersion}; {softwareVersion})";
            }
        }

        /// <summary>
        /// Currently logged in member
        /// </summary>
        public static RenveVan.Data.Member CurrentMember { get; set; }

        public App()
        {
            InitializeComponent();
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            // Each App construction creates a fresh directory service and replaces any earlier
            // one.
            Service = new RenveVanDirectoryService();

            // Records the current app version with Xamarin.Essentials so version history and
            // first-launch checks are available later.
            VersionTracking.Track();
        }

        /// <summary>
        /// Trigger the main application page
        /// </summary>
        public void LaunchMainPage()
        {
            // Assigning a new AppShell discards the whole previous page tree.
            MainPage = new AppShell();
        }

        /// <summary>
        /// Get the main application page
        /// </summary>
        /// <returns></returns>
        public AppShell GetMainPage()
        {
            // Yields null when MainPage has not been set to an AppShell.
            return MainPage as AppShell;
        }

        /// <summary>
        /// Tries to find a resource of the given name of the given type. Resources could be Styles,
        /// OnPlatform or anything else that can be put in a ResourceDictionary. Returns
        /// null if a resource by that name is not found or is not assignable to T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T LookupResource<T>(string key)
        {
            try
            {
                // A missing key leaves value null, so the GetType call below throws and the catch
                // returns default(T).
                Application.Current.Resources.TryGetValue(key, out object value);
                if (value.GetType() == typeof(OnPlatform<T>))
                {
                    // The implicit conversion from OnPlatform<T> picks the value for the running
                    // platform.
                    return (OnPlatform<T>)value;
                }
                else
                {
                    // A mismatched type throws InvalidCastException, which is also caught. For
                    // value types the caller then gets 0 or false rather than null.
                    return (T)value;
                }
            }
            catch
            {
                return default(T);
            }
        }
    }

    public class LBDispatcher
    {
        static LBDispatcher instance;
        /// <summary>
        /// A single slot shared by all callers, so each SetParameter overwrites the previous value.
        /// </summary>
        static object sharedParameter;
        public string SkillBaseUri { get; set; }

        /// <summary>
        /// Lazily creates the single instance on first request and returns that same object on
        /// every later call.
        /// </summary>
        public static LBDispatcher GetInstance()
        {
            if (instance == null)
            {
                instance = new LBDispatcher();
            }
            return instance;
        }

        public static T GetParameter<T>()
        {
            // Throws InvalidCastException if the stored object is not a T.
            return (T)sharedParameter;
        }

        public static void SetParameter(object parameter)
        {
            sharedParameter = parameter;
        }

        public void ShowDistrict(RenveVan.Data.District district)
        {
            // The district is stored before navigation starts. The GoToAsync call is not awaited,
            // so this method returns before the route is shown.
            SetParameter(district);
            (Shell.Current as AppShell).GoToAsync("//multidistrict/district?o=1");
        }

        public async void ShowZone(RenveVan.Data.Zone zone)
        {
            AppShell app = Shell.Current as AppShell;
            await app.GoToAsync("//multidistrict");
            // Right after navigation the page field may still be unset. In that case ShowZone is
            // retried once after 250 ms. Returning false stops the timer, and if the page is still
            // null the zone is not shown.
            if (app.multiDistrictPage == null)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    app.multiDistrictPage?.ShowZone(zone);
                    return false;
                });
            }
            else
            {
                app.multiDistrictPage.ShowZone(zone);
            }
        }

        public async void ShowClub(RenveVan.Data.Club club)
        {
            AppShell app = Shell.Current as AppShell;
            await app.GoToAsync("//clubs");
            // If the clubs page is not yet available, no details are shown.
            app.clubsPage?.ShowClubDetails(club);
        }

        public void ShowMember(RenveVan.Data.Member member)
        {
            SetParameter(member);
            (Shell.Current as AppShell).GoToAsync("//directory?o=1");
        }

        public async void ShowPersonalEvent(RenveVan.Data.CalendarEvent calendarEvent)
        {
            AppShell app = Shell.Current as AppShell;
            await app.GoToAsync("//calendar");
            app.calendarPage?.ShowEventDetails(calendarEvent);
        }

        public void ShowExchangeSettings()
        {
            (Shell.Current as AppShell).GoToAsync("//settings/exchange");
        }

        public void ShowSkillBase()
        {
            // Android opens the address in an external browser. Other platforms close the flyout,
            // reset the navigation stack without animation and push an in-app BrowserPage.
            if (Device.RuntimePlatform == Device.Android)
            {
                App.PhoneFeatureService.Browse(SkillBaseUri);
            }
            else
            {
                Shell.Current.FlyoutIsPresented = false;
                App.PhoneFeatureService.Notify(Localization.Localize.Translate("ExternalContent.PleaseWait"));

                Shell.Current.Navigation.PopToRootAsync(false);
                Shell.Current.Navigation.PushAsync(new BrowserPage(SkillBaseUri, "SkillBase", false));
            }
        }
    }
}
