// Sign-in jobs (issue 6, S1-S3): sign in, silent sign-in at start, a refused sign-in, sign out, the reset link.
using System;
using System.IO;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    public class SignInTests : IClassFixture<PortalFixture>
    {
        /// <summary>
        /// Taken from the shared fixture, so all tests in this class sign in against the same
        /// portal server instance.
        /// </summary>
        readonly PortalServer portal;

        /// <summary>
        /// xUnit builds one PortalFixture for the whole class and passes that same instance to each
        /// test's constructor.
        /// </summary>
        public SignInTests(PortalFixture fixture) => portal = fixture.Portal;

        /// <summary>
        /// Builds the exact text expected for an error alert: a header with the translated error
        /// title, the message, then an OK button. For example, Alert("x") gives "-- alert: " plus
        /// the title, then " --\nx\n[OK]". It is public so OutdatedAppTests can reuse it.
        /// </summary>
        public static string Alert(string message) => "-- alert: " + "Dialog.Error.Title".Translate() + " --\n" + message + "\n[OK]";

        [Fact]
        public void SignInWelcomesUnlocksTheMenuAndTheSavedCredentialsSignInSilentlyAfterARestart()
        {
            // Each test gets its own phone session, which is disposed when the test ends, so no
            // saved sign-in carries over between tests.
            using var phone = new PhoneSession();
            var reply = phone.SignIn(portal, "anna", "anna123");
            // The welcome toast is the translated template with the member's display name filled
            // in through string.Format.
            Assert.Contains("Phone: toast \"" + string.Format("Login.Message.Welcome".Translate(), "Anna Keller") + "\"", reply);
            Assert.Contains("[" + "Login.SignOut".Translate() + "]", reply);
            Assert.DoesNotContain("[" + "Login.SignIn".Translate() + "]", reply);
            // Every drawer entry that is hidden while signed out must now be listed in the menu.
            foreach (var item in new[] { "Drawer.Calendar", "Drawer.Directory", "Drawer.Clubs", "Drawer.MultiDistrict", "Drawer.Documents" })
                Assert.Contains("> " + item.Translate(), phone.Do("menu"));
            var dashboard = phone.Do("open " + "Drawer.Dashboard".Translate());
            Assert.Contains("> Lions Club Bern\n", dashboard);
            Assert.Contains("> Monthly meeting · ", dashboard);
            Assert.Contains("> Council meeting in Olten · Fritz Huber · ", dashboard);

            // After a restart the saved credentials sign in again on their own. Screen and the
            // reply to "wait 1" are joined so that a toast appearing a moment after start is also
            // caught, because a silent sign-in must not show the welcome toast.
            phone.Restart();
            var started = phone.Screen + phone.Do("wait 1");
            Assert.DoesNotContain("Phone: toast", started);
            Assert.Contains("> Lions Club Bern\n", phone.Screen);
            Assert.Contains("> " + "Drawer.Calendar".Translate(), phone.Do("menu"));
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessageAndATooOldPasswordTheAppsOwn()
        {
            using var phone = new PhoneSession();
            // The server's refusal text is expected verbatim and untranslated, while the
            // password-too-old case below expects the app's own translated message.
            Assert.Contains(Alert("Unknown user name or wrong password."), phone.SignIn(portal, "anna", "wrong"));
            // The alert must be dismissed before the fields can be typed into.
            phone.Do("answer OK");
            // The user name field gets whatever portal.User returns for this key, not the key
            // itself.
            phone.Do("type " + "Login.Username".Translate() + " = " + portal.User("hans"));
            phone.Do("type " + "Login.Password".Translate() + " = hans123");
            Assert.Contains(Alert("Login.Message.PasswordTooOld".Translate()), phone.Do("tap " + "Login.SignIn".Translate()));
            phone.Do("answer OK");
            // A refused sign-in leaves the signed-in drawer entries hidden.
            Assert.DoesNotContain("Drawer.Calendar".Translate(), phone.Do("menu"));
        }

        [Fact]
        public void SignOutLocksTheMenuAndForgetsThePassword()
        {
            using var phone = new PhoneSession();
            phone.SignIn(portal, "anna", "anna123");
            phone.Do("open " + "Drawer.Settings".Translate());
            // Tapping the member's name in settings leads to the page that holds the sign-out
            // button.
            phone.Do("tap Anna Keller");
            var reply = phone.Do("tap " + "Login.SignOut".Translate());
            // Signing out resets the app icon's badge to 0.
            Assert.Contains("Phone: the app icon's badge shows 0", reply);
            Assert.Contains("[" + "Login.SignIn".Translate() + "]", reply);
            Assert.DoesNotContain("Settings.Exchange".Translate(), phone.Do("back"));
            var menu = phone.Do("menu");
            Assert.DoesNotContain("Drawer.Calendar".Translate(), menu);
            Assert.DoesNotContain("Drawer.Documents".Translate(), menu);
            Assert.Contains("Dashboard.Welcome".Translate(), phone.Do("open " + "Drawer.Dashboard".Translate()));

            // The restart lands on the signed-out welcome page, which shows that the password was
            // not kept for a silent sign-in.
            phone.Restart();
            Assert.Contains("Dashboard.Welcome".Translate(), phone.Screen);
            Assert.DoesNotContain("Drawer.Calendar".Translate(), phone.Do("menu"));
        }

        [Fact]
        public void SignOutThenASignInToAnotherMultiDistrictAndBackShowsNothingOfTheMemberBefore()
        {
            using var phone = new PhoneSession();
            // Opens the multi-district, documents and settings pages so each one holds the current
            // member's data, then signs out. It checks that no badge count from 1 to 9 shows and
            // that the barcode scanner entry is gone, signs in as user in district md, and returns
            // the dashboard reply.
            string SignOutAndIn(string before, string user, int md)
            {
                phone.Do("open " + "Drawer.MultiDistrict".Translate());
                phone.Do("open " + "Drawer.Documents".Translate());
                phone.Do("open " + "Drawer.Settings".Translate());
                phone.Do("tap " + before);
                phone.Do("tap " + "Login.SignOut".Translate());
                var signedOut = phone.Do("open " + "Drawer.Dashboard".Translate()) + phone.Do("wait 1") + phone.Do("menu");
                // The pattern matches a badge count starting with 1 to 9, so a badge of 0 still
                // passes.
                Assert.DoesNotMatch("badge shows [1-9]", signedOut);
                Assert.DoesNotContain("Drawer.BarcodeScanner".Translate(), signedOut);
                phone.Do("open " + "Drawer.Dashboard".Translate());
                SettingsTests.SignIn(phone, portal, user, md);
                return phone.Do("open " + "Drawer.Dashboard".Translate());
            }
            // Called without a district, so the helper's default is used for the first member.
            SettingsTests.SignIn(phone, portal, "anna");

            var dashboard = SignOutAndIn("Anna Keller", "ines", 111);
            Assert.Contains("> Lions Club Konstanz\n", dashboard);
            // None of the first member's club, meeting or private-email confirmation may remain on
            // the new member's dashboard.
            foreach (var before in new[] { "Lions Club Bern", "Monthly meeting", "Inbox.Confirm.Short.privateEmail".Translate() })
                Assert.DoesNotContain(before, dashboard);
            var menu = phone.Do("menu");
            // These two entries are not offered to the member in this district.
            Assert.DoesNotContain("Drawer.Digimag".Translate(), menu);
            Assert.DoesNotContain("Drawer.Skillbase".Translate(), menu);
            Assert.Contains("> District 111 Süd-Mitte", phone.Do("open " + "Drawer.MultiDistrict".Translate()));
            Assert.Contains("Documents.EmptyList".Translate(), phone.Do("open " + "Drawer.Documents".Translate()));

            // Switching back must bring back the first district's content and drop everything from
            // the second.
            dashboard = SignOutAndIn("Ines Wagner", "anna", 102);
            Assert.Contains("> Lions Club Bern\n", dashboard);
            Assert.DoesNotContain("Konstanz", dashboard);
            Assert.Contains("> " + "Drawer.Skillbase".Translate(), phone.Do("menu"));
            Assert.Contains("> District 102 West", phone.Do("open " + "Drawer.MultiDistrict".Translate()));
            Assert.Contains("> Statutes of MD 102", phone.Do("open " + "Drawer.Documents".Translate()));
        }

        [Fact]
        public void PasswordForgottenBrowsesTheChosenMultiDistrictsResetPage()
        {
            using var phone = new PhoneSession();
            phone.Do("tap " + "Dashboard.Authenticate".Translate());
            // Without a chosen multi-district the app shows an alert instead of opening a browser.
            var reply = phone.Do("tap " + "Login.PasswordForgotten".Translate());
            Assert.Contains(Alert("Login.Message.ChooseMultiDistrict".Translate()), reply);
            Assert.DoesNotContain("Phone: browses", reply);
            phone.Do("answer OK");
            // Once a district is picked, the same tap browses that district's reset page, and the
            // URL ends with a locale parameter.
            phone.Do("pick " + "Login.MD.Placeholder".Translate() + " = 111");
            Assert.Contains("Phone: browses https://md111.portal.example/redirects/reset_password.php?locale=",
                phone.Do("tap " + "Login.PasswordForgotten".Translate()));
        }
    }

    /// <summary>A portal whose seed asks for a newer app than this one.</summary>
    public class OutdatedAppTests
    {
        [Fact]
        public void AnOutdatedAppIsToldSoAndShownTheAboutPage()
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own temporary
            // seed file.
            string seed = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N") + ".json");
            // Copies the built seed and raises the minimum app version. Replace needs the exact
            // text, including the single space after the colon.
            File.WriteAllText(seed, File.ReadAllText(Paths.Built("Portal", "seed.json")).Replace("\"minimum\": \"1.0.0.0\"", "\"minimum\": \"9.0\""));
            // Set before the PortalServer below is created. It is cleared in finally, so later
            // tests never see this seed even if an assertion fails.
            Environment.SetEnvironmentVariable("PORTAL_SEED", seed);
            try
            {
                // A separate server is used so the shared fixture's portal keeps its normal seed.
                using var outdated = new PortalServer();
                using var phone = new PhoneSession();
                Assert.Contains(SignInTests.Alert("Login.Message.ApplicationTooOld".Translate()), phone.SignIn(outdated, "anna"));
                // Dismissing the alert opens the About page.
                Assert.Contains("< == " + "About.Title".Translate() + " ==", phone.Do("answer OK"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PORTAL_SEED", null);
                File.Delete(seed);
            }
        }
    }
}
