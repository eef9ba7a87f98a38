// Signed-out jobs (issue 5): what a visitor reaches before signing in, driven through the phone stand-in.
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Each test starts a fresh, signed-out phone session.
    /// </summary>
    public class SignedOutTests
    {
        /// <summary>
        /// Joins each message on its own line between the translated error header and the OK
        /// button. Three messages give three lines.
        /// </summary>
        static string Alert(params string[] lines) => "-- alert: " + "Dialog.Error.Title".Translate() + " --\n" + string.Join("\n", lines) + "\n[OK]";

        [Fact]
        public void StartShowsTheWelcomeAndAMenuOfDashboardAndSettings()
        {
            using var phone = new PhoneSession();
            Assert.Contains("Dashboard.Welcome".Translate(), phone.Screen);
            Assert.Contains("Dashboard.Message".Translate(), phone.Screen);
            var menu = phone.Do("menu");
            // The asterisk comes right after the dashboard entry, and settings must directly
            // follow it with nothing between.
            Assert.Contains("> " + "Drawer.Dashboard".Translate() + "  *\n> " + "Drawer.Settings".Translate() + "\n", menu);
            Assert.DoesNotContain("Drawer.Calendar".Translate(), menu);
        }

        [Fact]
        public void SettingsOpensAboutAndTheLoginPage()
        {
            using var phone = new PhoneSession();
            Assert.Contains("== " + "Settings.Title".Translate() + " ==", phone.Do("open " + "Drawer.Settings".Translate()));
            var about = phone.Do("tap " + "About.Title".Translate());
            Assert.Contains("< == " + "About.Title".Translate() + " ==", about);
            // The About page shows the app name with its version.
            Assert.Contains("RenveVan v1.0.0", about);
            phone.Do("back");
            var login = phone.Do("tap " + "Login.Title".Translate());
            Assert.Contains("< == " + "Login.Title".Translate() + " ==", login);
            Assert.Contains("[" + "Login.PasswordForgotten".Translate() + "]", login);
        }

        [Fact]
        public void SignInWithEmptyFieldsListsEachMissingValue()
        {
            using var phone = new PhoneSession();
            Assert.Contains("== " + "Login.Title".Translate() + " ==", phone.Do("tap " + "Dashboard.Authenticate".Translate()));
            // Tapping sign in with no district, user name or password entered.
            var reply = phone.Do("tap " + "Login.SignIn".Translate());
            // A single alert lists all three missing values in this order: district, user name,
            // password.
            Assert.Contains(Alert("Login.Message.ChooseMultiDistrict".Translate(), "Login.Message.EnterUsername".Translate(),
                "Login.Message.EnterPassword".Translate()), reply);
            // Answering OK closes the alert without raising another one.
            Assert.DoesNotContain("-- alert", phone.Do("answer OK"));
        }
    }
}
