/*
 * Login screen code-behind that binds one shared view model, preselects the saved district in the
 * picker, and handles sign-in, sign-out and password-reset taps. Each sign-in attempt subscribes
 * to the login-completed event, and both the completion handler and the error handler unsubscribe
 * it. A successful login saves the credentials and sends the user name on the "AUTHENTICATION"
 * message. Sign-out clears the credentials and the badge, then sends null on the same message.
 */
using RenveVan.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.TextInputLayout;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Created once in the static constructor and shared by every LoginPage object, so entered
        /// fields and the chosen district carry over between page objects.
        /// </summary>
        public static LoginViewModel ViewModel { get; private set; }
        static LoginPage()
        {
            ViewModel = new LoginViewModel(App.PhoneFeatureService, App.Service);
        }

        /// <summary>
        /// Filled lazily by GetInstance; the public constructor can still create further pages, and
        /// they all share ViewModel.
        /// </summary>
        private static LoginPage instance = null;
        public static LoginPage GetInstance()
        {
            if (instance == null)
            {
                instance = new LoginPage();
            }
            return instance;
        }

        public LoginPage()
        {
            this.InitializeComponent();
            // Removing first means this page object is never attached twice to the shared Error
            // event; other page objects keep their own subscriptions.
            ViewModel.Error -= OnError;
            ViewModel.Error += OnError;
            this.BindingContext = ViewModel;
            // Finds the position of the district whose Id equals the saved one, e.g. saved 111 in
            // ids [102, 103, 111] gives index 2; with no match the picker is left unselected.
            // Setting SelectedIndex raises MultiDistrict_SelectedIndexChanged, which copies the Id
            // into CurrentMultiDistrict.
            int i = 0;
            foreach (var multiDistrict in ViewModel.MultiDistricts)
            {
                if (multiDistrict.Id == App.PhoneFeatureService.MultiDistrict)
                {
                    uxMultiDistrict.SelectedIndex = i;
                    break;
                }
                i++;
            }
        }

        void MultiDistrict_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoginViewModel.MultiDistrict multiDistrict = (sender as Picker).SelectedItem as LoginViewModel.MultiDistrict;
            if (multiDistrict != null)
            {
                ViewModel.CurrentMultiDistrict = multiDistrict.Id;
            }
        }

        void SignIn_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.CanSignIn)
            {
                // Subscribed per attempt and removed again in OnDoLoginCompleted or OnError,
                // whichever the view model raises.
                ViewModel.DoLoginCompleted += OnDoLoginCompleted;
                ViewModel.DoLogin();
            }
            else
            {
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), ViewModel.ValidationErrors, "OK");
            }
        }

        void OnError(object sender, RenveVan.ViewModels.ErrorEventArgs e)
        {
            ViewModel.DoLoginCompleted -= OnDoLoginCompleted;
            bool appVersionTooOld = false;
            string message = e.Exception.Message;
            if (e.Exception is AggregateException) {
                // When the message body starts with "{", it is read as JSON with a "message"
                // field. Any other text, or JSON without it, is shown unchanged as the exception
                // message.
                string exceptionJson = (e.Exception as AggregateException).InnerExceptions[0].GetBaseException().Message;
                if (exceptionJson.Length > 1 && exceptionJson.Substring(0, 1) == "{")
                {
                    // When the JSON has no "message" field, the cast gives null and the original
                    // text is kept. Two known prefixes are replaced with localized text, and the
                    // outdated-application case also opens AboutPage after the alert.
                    message = (string)JObject.Parse(exceptionJson)["message"] ?? message;
                    if (message.StartsWith("Your password is too old", StringComparison.CurrentCulture))
                    {
                        message = Localization.Localize.Translate("Login.Message.PasswordTooOld");
                    }
                    if (message.StartsWith("Your application is outdated", StringComparison.CurrentCulture))
                    {
                        message = Localization.Localize.Translate("Login.Message.ApplicationTooOld");
                        appVersionTooOld = true;
                    }
                }
            }
            DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), message, "OK");
            if (appVersionTooOld)
            {
                // Neither the alert nor the navigation is awaited, so the page is pushed while the
                // alert is still showing.
                Navigation.PushAsync(new AboutPage());
            }
        }

        void OnDoLoginCompleted(object sender, RenveVan.ViewModels.LoginViewModel.LoginCompletedEventArgs e)
        {
            ViewModel.DoLoginCompleted -= OnDoLoginCompleted;
            string msg;
            if (e.Authenticated)
            {
                // The username is stored trimmed, but the password is stored exactly as entered.
                App.PhoneFeatureService.SaveCredentials(ViewModel.Username.Trim(), ViewModel.Password, ViewModel.CurrentMultiDistrict);
                msg = string.Format(Localization.Localize.Translate("Login.Message.Welcome"), e.UserName);
                MessagingCenter.Send<Page, string>(this, "AUTHENTICATION", e.UserName);
            }
            else
            {
                msg = Localization.Localize.Translate("Login.Message.InvalidCredentials");
            }
            App.PhoneFeatureService.Notify(msg);
        }

        void ForgotPassword_Clicked(object sender, EventArgs e)
        {
            // Zero means no district has been chosen yet.
            if (ViewModel.CurrentMultiDistrict == 0)
            {
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), Localization.Localize.Translate("Login.Message.ChooseMultiDistrict"), "OK");
            }
            else
            {
                string url = "";
                // Only the four listed district ids have a reset page. Any other id leaves url
                // empty, and nothing is opened. Otherwise the current locale is added as a query
                // parameter.
                switch (ViewModel.CurrentMultiDistrict)
                {
                    case 102: url = "https://md102.portal.example/redirects/reset_password.php"; break;
                    case 103: url = "https://md103.portal.example/redirects/reset_password.php"; break;
                    case 111: url = "https://md111.portal.example/redirects/reset_password.php"; break;
                    case 114: url = "https://md114.portal.example/redirects/reset_password.php"; break;
                }
                if (!string.IsNullOrEmpty(url))
                {
                    url = url + "?locale=" + Localization.Localize.Locale;
                    App.PhoneFeatureService.Browse(url);
                }
            }
        }

        void SignOut_Clicked(object sender, EventArgs e)
        {
            // The view model is signed out before the stored credentials and the badge are
            // cleared, and listeners are notified last with a null user name.
            ViewModel.DoSignOut();
            App.PhoneFeatureService.DiscardCredentials();
            App.PhoneFeatureService.UpdateApplicationBadge(0);
            MessagingCenter.Send<Page, string>(this, "AUTHENTICATION", null);
        }
    }
}
