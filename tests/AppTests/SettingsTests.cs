// Documents, magazine, SkillBase, data exchange, app settings, about, release check and notifications (issue 14),
// driven through the phone stand-in against the portal stand-in.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// All tests in this class share one portal through the fixture. Changes made here, such as
    /// data exchange settings and device registrations, stay for later tests, so counts are taken
    /// as differences.
    /// </summary>
    public class SettingsTests : IClassFixture<PortalFixture>
    {
        readonly PortalServer portal;

        /// <summary>
        /// xUnit passes in the one fixture instance it creates for this class.
        /// </summary>
        public SettingsTests(PortalFixture fixture) => portal = fixture.Portal;

        /// <summary>Signs a seed user in (password NAME123) from the dashboard and lets the menu fill.</summary>
        internal static string SignIn(PhoneSession phone, PortalServer portal, string user, int md = 102)
        {
            // Signs in against the chosen multi-district, 102 unless given. The one-second wait
            // lets the menu fill, and the screen after it is returned.
            phone.SignIn(portal, user, multiDistrict: md);
            return phone.Do("wait 1");
        }

        static string Title(string key) => "== " + key.Translate() + " ==";

        [Fact]
        public void DocumentsListFoldersFirstAndAFileOpensItsDownload()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna");
            var root = phone.Do("open " + "Drawer.Documents".Translate());
            // Folders come before files in the root listing.
            Assert.Matches(@"> Forms · .*\n> Minutes · .*\n> Statutes of MD 102 · ", root);
            phone.Do("tap Minutes");
            Assert.Contains("< == 2025 ==", phone.Do("tap 2025"));
            var opened = phone.Do("tap Minutes of the delegates' assembly 2025");
            // Exactly one line must start with "Phone: browses ". Its 15-character prefix is cut
            // off, which leaves the link.
            var link = opened.Split('\n').Single(l => l.StartsWith("Phone: browses ")).Substring(15).Trim();
            // The download link must be a files route carrying an id-like token and d=1, on
            // localhost with or without a port.
            Assert.Matches(@"^https://localhost(:\d+)?/\?route=/files/601/[A-Za-z0-9_-]+&d=1$", link);
            using var http = new System.Net.Http.HttpClient();
            var reply = http.GetAsync(link.Replace("https://localhost/", "https://localhost:" + portal.Port + "/")).Result;
            // The portal serves the file as an attachment under its stored file name, and its body
            // is the seed's text.
            Assert.Equal("attachment; filename=\"protokoll-dv-2025.pdf\"", reply.Content.Headers.ContentDisposition.ToString());
            Assert.Equal("Minutes of the delegates' assembly of MD 102.", reply.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AMultiDistrictWithoutFilesOrMagazineShowsEmptyDocumentsAndNoMagazineOrSkillBase()
        {
            using var phone = new PhoneSession();
            // Ines signs in against multi-district 111, where Documents is directly followed by
            // Settings in the menu.
            SignIn(phone, portal, "ines", 111);
            var menu = phone.Do("menu");
            Assert.Contains("> " + "Drawer.Documents".Translate() + "\n> " + "Drawer.Settings".Translate(), menu);
            Assert.DoesNotContain("Drawer.Digimag".Translate(), menu);
            Assert.DoesNotContain("Drawer.Skillbase".Translate(), menu);
            Assert.Contains("Documents.EmptyList".Translate(), phone.Do("open " + "Drawer.Documents".Translate()));
        }

        [Fact]
        public void MagazineOpensTheLatestEditionAndSwitchesEdition()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna");
            var page = phone.Do("open " + "Drawer.Digimag".Translate());
            Assert.Contains("< == LION 11/2026 (deutsch) ==", page);
            Assert.Contains("web page https://digimag.md102.example/latest", page);
            Assert.Contains("> LION 10/2026 (deutsch)", phone.Do("tap Toolbar_Settings"));
            var edition = phone.Do("tap LION 11/2026 (français)");
            Assert.Contains("< == LION 11/2026 (français) ==", edition);
            Assert.Contains("web page https://digimag.md102.example/2026-11-fr", edition);
            Assert.DoesNotContain("-- popup --", edition);
            phone.Do("tap Toolbar_Share");
            Assert.Contains("Phone: browses https://digimag.md102.example/2026-11-fr", phone.Do("answer " + "Browser.Action.OpenInNewWindow".Translate()));
        }

        [Fact]
        public void SkillBaseOpensFromTheMenuAndFromMyProfile()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna");
            Assert.Contains("Phone: browses https://skillbase.md102.example/", phone.Do("open " + "Drawer.Skillbase".Translate()));
            phone.Do("menu");
            var profile = phone.Do("tap Anna Keller");
            Assert.Contains("[Architecture]", profile);
            // The skills pencil is the second edit image of the profile (the first edits the social networks).
            Assert.Contains("Phone: browses https://skillbase.md102.example/", phone.Do("tap " + "Accessibility.Edit.SocialNetworks".Translate() + " #2"));
        }

        [Fact]
        public void DataExchangeIsSavedShownAgainAndUnlocksMembersWhoShare()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "gabi");
            phone.Do("open " + "Drawer.Directory".Translate());
            phone.Do("type " + "Directory.SearchFor".Translate() + " = Konstanz");
            var hidden = phone.Do("enter " + "Directory.SearchFor".Translate());
            // The search shows that two matching entries are locked. Tapping that line asks
            // whether to open the data exchange settings.
            Assert.Contains(string.Format("Exchange.AccessRestricted.Search.MoreLocked".Translate(), 2), hidden);
            phone.Do("tap " + string.Format("Exchange.AccessRestricted.Search.MoreLocked".Translate(), 2));
            var page = phone.Do("answer " + "Action.Yes".Translate());
            Assert.Contains(Title("DataExchange.Title"), page);
            Assert.Contains("DataExchange.Enable".Translate() + ": (off)", page);
            Assert.DoesNotContain("DataExchange.Section.OptionalFields".Translate(), page);

            var enabled = phone.Do("toggle " + "DataExchange.Enable".Translate());
            // The headers are compared upper-cased, so the section header matches whatever case
            // the screen shows it in.
            Assert.Contains("DataExchange.Section.OptionalFields".Translate().ToUpper(), enabled.ToUpper());
            Assert.Contains("> " + "DataExchange.AcceptDevice".Translate() + " · RenveVan/", enabled);
            // The birthday field's label is taken from the screen: everything after the
            // 13-character "> Birthday · " prefix.
            var birthday = enabled.Split('\n').First(l => l.StartsWith("> Birthday · ")).Substring(13);
            Assert.Contains(birthday + ": (off)", enabled);
            phone.Do("toggle " + birthday);
            phone.Do("back");
            // Reopening the page shows that both the switch and the birthday field were kept.
            var again = phone.Do("tap " + "Settings.Exchange".Translate());
            Assert.Contains("DataExchange.Enable".Translate() + ": (on)", again);
            Assert.Contains(birthday + ": (on)", again);

            phone.Do("open " + "Drawer.Directory".Translate());
            phone.Do("type " + "Directory.SearchFor".Translate() + " = Konst");
            var shown = phone.Do("type " + "Directory.SearchFor".Translate() + " = Konstanz");
            // After enabling the exchange, the Konstanz search shows one locked entry and shows
            // Ines.
            Assert.Contains("Exchange.AccessRestricted.Search.1Locked".Translate(), shown);
            Assert.Contains("Ines", shown);

            phone.Do("open " + "Drawer.Settings".Translate());
            phone.Do("tap " + "Settings.Exchange".Translate());
            // Switching the exchange off hides the device row and the optional fields again.
            var off = phone.Do("toggle " + "DataExchange.Enable".Translate());
            Assert.Contains("DataExchange.Enable".Translate() + ": (off)", off);
            Assert.DoesNotContain("DataExchange.AcceptDevice".Translate(), off);
            Assert.DoesNotContain(birthday, off);
        }

        [Fact]
        public void ExternalScannerSwitchPersistsAndNewsOpensTheSubscriptions()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "beat");
            phone.Do("open " + "Drawer.Settings".Translate());
            var scanner = "Settings.Application.EnableExternalScanner".Translate();
            Assert.Contains(scanner + ": (on)", phone.Do("toggle " + scanner));
            // The scanner switch is still on after the phone restarts.
            phone.Restart();
            Assert.Contains(scanner + ": (on)", phone.Do("open " + "Drawer.Settings".Translate()));
            Assert.Contains("< " + Title("NewsSubscription.Title"), phone.Do("tap " + "Settings.News".Translate()));
        }

        [Fact]
        public void AboutLinksBrowseTheStoreHelpAndVendorPages()
        {
            using var phone = new PhoneSession();
            phone.Do("open " + "Drawer.Settings".Translate());
            // The same logo image browses a different page on the settings screen than on the
            // about screen.
            Assert.Contains("Phone: browses https://www.northwind.example/", phone.Do("tap image Misc_LogoCausal"));
            phone.Do("tap " + "About.Title".Translate());
            Assert.Contains("Phone: browses https://play.google.com/store/apps/details?id=", phone.Do("tap " + "About.GooglePlay".Translate()));
            Assert.Contains("Phone: browses " + "About.Documentation.Android.URL".Translate(), phone.Do("tap " + "About.Help".Translate()));
            Assert.Contains("Phone: browses https://www.vendor.example/", phone.Do("tap image Misc_LogoCausal"));
        }

        [Fact]
        public void AnEventNotificationWaitingAtSignInOpensTheCalendar()
        {
            using var phone = new PhoneSession();
            // The notification arrives before sign-in. An EVENT notification makes sign-in end on
            // the calendar, while NEWS in the next test does not.
            phone.Do("notification EVENT 5");
            Assert.Contains(Title("Calendar.Title"), SignIn(phone, portal, "anna"));
        }

        [Fact]
        public void AnotherNotificationLeavesTheSignInWhereItIs()
        {
            using var phone = new PhoneSession();
            phone.Do("notification NEWS 5");
            Assert.DoesNotContain(Title("Calendar.Title"), SignIn(phone, portal, "anna"));
        }

        [Fact]
        public void TheDeviceTokenIsRegisteredTenSecondsAfterSignIn()
        {
            using var phone = new PhoneSession();
            SignIn(phone, portal, "carla");
            // Sign-in already waited one second. After five more seconds, six in total, nothing is
            // registered, and after six more, twelve in total, exactly one registration has been
            // added.
            int before = Registrations();
            phone.Do("wait 5");
            Assert.Equal(before, Registrations());
            phone.Do("wait 6");
            Assert.Equal(before + 1, Registrations());
        }

        /// <summary>
        /// Counts the log lines of successful device registrations.
        /// </summary>
        int Registrations() => portal.Log.Split('\n').Count(l => l.StartsWith("POST /?route=/device/register -> 200"));

        /// <summary>The release check against a portal whose seed carries another release build (the phone is 1.0.0.0).</summary>
        public class ReleaseCheck
        {
            /// <summary>
            /// Copies the built seed, changes only release.build and writes it to a unique temp
            /// file. PORTAL_SEED is set so the started portal process inherits it. After the
            /// constructor returns, once the portal accepts connections, the variable is cleared
            /// and the file is deleted.
            /// </summary>
            static PortalServer PortalReleasing(string build)
            {
                var seed = JsonNode.Parse(File.ReadAllText(Paths.Built("Portal", "seed.json")));
                seed["release"]["build"] = build;
                var file = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(file, seed.ToJsonString());
                Environment.SetEnvironmentVariable("PORTAL_SEED", file);
                try { return new PortalServer(); }
                finally
                {
                    Environment.SetEnvironmentVariable("PORTAL_SEED", null);
                    File.Delete(file);
                }
            }

            /// <summary>
            /// Opens Settings, then About, taps the version row and returns the screen that
            /// follows.
            /// </summary>
            static string CheckVersion(PhoneSession phone)
            {
                phone.Do("open " + "Drawer.Settings".Translate());
                phone.Do("tap " + "About.Title".Translate());
                return phone.Do("tap " + "About.Version".Translate());
            }

            [Fact]
            public void AnEqualReleaseIsUpToDate()
            {
                // The test treats this build code as equal to the phone's release. No alert
                // appears after sign-in; only the version row reports up to date.
                using var portal = PortalReleasing("01000000");
                using var phone = new PhoneSession();
                SignIn(phone, portal, "anna");
                Assert.DoesNotContain("-- alert", phone.Screen);
                Assert.Contains("-- alert: " + "Application.UpToDate.Title".Translate() + " --", CheckVersion(phone));
            }

            [Fact]
            public void ANewerReleaseOffersTheStoreAfterSignInAndOnTheVersionRow()
            {
                // A newer build alerts right after sign-in. Answering Later leaves the same offer
                // on the version row, and Yes browses the store.
                using var portal = PortalReleasing("01000001");
                using var phone = new PhoneSession();
                var signedIn = SignIn(phone, portal, "anna");
                Assert.Contains("-- alert: " + "Application.NewVersion.Title".Translate() + " --", signedIn);
                phone.Do("answer " + "Action.Later".Translate());
                var check = CheckVersion(phone);
                Assert.Contains("-- alert: " + "Application.NewVersion.Title".Translate() + " --", check);
                Assert.Contains("Phone: browses https://play.google.com/store/apps/details?id=", phone.Do("answer " + "Action.Yes".Translate()));
            }

            [Fact]
            public void TheVersionRowAsksForTheReleaseSignedOutToo()
            {
                using var portal = PortalReleasing("01000001");
                using var phone = new PhoneSession();
                // The version row asks the portal even without signing in.
                Assert.Contains("-- alert: " + "Application.NewVersion.Title".Translate() + " --", CheckVersion(phone));
            }

            [Fact]
            public void AnOlderReleaseMeansABetaBuild()
            {
                using var portal = PortalReleasing("00090000");
                using var phone = new PhoneSession();
                SignIn(phone, portal, "anna");
                Assert.Contains("-- alert: " + "Application.Beta.Title".Translate() + " --", CheckVersion(phone));
            }

            [Fact]
            public void AShortBuildCodeEndsSilently()
            {
                // A five-character code ends the check without any alert.
                using var portal = PortalReleasing("10000");
                using var phone = new PhoneSession();
                SignIn(phone, portal, "anna");
                Assert.DoesNotContain("-- alert", CheckVersion(phone));
            }
        }
    }
}
