// Clubs and social activities (issue 12, K1-K7), driven through the phone stand-in against a fresh portal each.
using System;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Signs in, asserts that the screen shows the sign-out button, then opens the main menu and
    /// taps the translated menu item. The sign-out button is taken as proof that the sign-in
    /// worked, so a failed sign-in stops the test here rather than as an unclear mismatch on a
    /// later screen. The menu item is a translation key and is translated here, so callers pass
    /// keys such as "Drawer.Clubs" and get back the text of the screen that opens.
    /// </summary>
    public class ClubsTests
    {
        /// <summary>Signs the user in from the dashboard (multi-district 102) and opens the menu item.</summary>
        internal static string SignIn(PhoneSession phone, PortalServer portal, string user, string menuItem)
        {
            Assert.Contains("[" + "Login.SignOut".Translate() + "]", phone.SignIn(portal, user));
            phone.Do("menu");
            return phone.Do("open " + menuItem.Translate());
        }

        /// <summary>
        /// Signs in as anna, opens Lions Club Bern from the clubs list and returns its activities
        /// screen. Every activity test starts here, so all of them read and change the activities
        /// of Lions Club Bern.
        /// </summary>
        static string OpenActivities(PhoneSession phone, PortalServer portal)
        {
            SignIn(phone, portal, "anna", "Drawer.Clubs");
            phone.Do("tap Lions Club Bern");
            return phone.Do("tap " + "Club.Activities".Translate());
        }

        /// <summary>
        /// Builds the upper-cased heading of the planned group followed by the given text. With an
        /// empty key it matches the bare heading, which the publishing test uses to check that no
        /// planned group is left.
        /// </summary>
        static string Section(string key) => "SocialActivities.Group.Planned".Translate().ToUpper() + key;

        [Fact]
        public void ClubsListStartsAtTheMemberMultiDistrictAndFiltersSortsAndPicksACountry()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var list = SignIn(phone, portal, "anna", "Drawer.Clubs");
            Assert.Contains("== " + "Clubs.Title".Translate() + " (3) ==", list);
            Assert.Contains("> Lions Club Bern · Zone 1.1 · LCI: 19341", list);
            // Konstanz belongs to the other country and appears only once the filter switches to
            // 111 further down.
            Assert.DoesNotContain("Konstanz", list);
            Assert.Contains("Clubs.SearchFor".Translate() + ": <102>", phone.Do("tap Toolbar_Filter"));
            // The search is case-insensitive: "zürich" finds Zürich-Limmat and leaves one club.
            var found = phone.Do("type " + "Clubs.SearchFor".Translate() + " = zürich");
            Assert.Contains("(1) ==", found);
            Assert.Contains("> Lions Club Zürich-Limmat", found);
            phone.Do("type " + "Clubs.SearchFor".Translate() + " = Lions Club");
            // Sorting by charter night puts a year line above each club and orders the years
            // ascending, so Zürich-Limmat (1951) comes before Bern (1955).
            Assert.Contains("\n1951\n> Lions Club Zürich-Limmat · Zone 4.1 · LCI: 18877\n1955\n> Lions Club Bern",
                phone.Do("tap " + "Clubs.Sort.CharterNight".Translate()));
            Assert.Contains("-- popup --\n> Schweiz / Liechtenstein\n> Deutschland", phone.Do("tap Misc_World"));
            // Picking Deutschland replaces the search text with that country's multi-district 111,
            // which leaves one club.
            var german = phone.Do("tap Deutschland");
            Assert.Contains("Clubs.SearchFor".Translate() + ": <111>", german);
            Assert.Contains("(1) ==", german);
            Assert.Contains("< == Lions Club Konstanz ==", phone.Do("tap Lions Club Konstanz"));
        }

        [Fact]
        public void ClubPageOpensWebsiteThroughASessionMailMeetingMapAndItsSponsorClub()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna", "Drawer.Clubs");
            var club = phone.Do("tap Lions Club Bern");
            Assert.Contains("< == Lions Club Bern ==\n", club);
            Assert.Contains("> " + "Club.Zone".Translate() + " · Zone 1.1\n> " + "Club.District".Translate() + " · District 102 West", club);
            Assert.Contains("> " + "Club.Committee".Translate() + "\n> " + "Club.Members".Translate(), club);
            Assert.Contains("> " + "Club.Events".Translate() + "\n> " + "Club.Activities".Translate(), club);
            Assert.Contains("Phone: browses https://www.facebook.com/lcbern", phone.Do("tap Opens Facebook"));
            Assert.Contains("Phone: browses https://www.lc-bern.example/", phone.Do("tap " + "Club.Website".Translate()));
            // The website is not opened directly. The portal log must show a request to the
            // session route carrying the site's domain before the phone browses there.
            Assert.Contains("route=/session&domain=www.lc-bern.example", portal.Log);
            Assert.Contains("Phone: writes an e-mail to info@lc-bern.example", phone.Do("tap info@lc-bern.example"));
            Assert.Contains("Phone: shows on the map Kochergasse 3, 3011 Bern", phone.Do("tap 1st and 3rd Tuesday"));
            Assert.Contains("< == Lions Club Zürich-Limmat ==", phone.Do("tap Zürich-Limmat"));
        }

        [Fact]
        public void ARestrictedClubOffersTheDataExchangeSettingsInsteadOfItsMembers()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna", "Drawer.Clubs");
            phone.Do("tap Bern");
            var konstanz = phone.Do("tap Konstanz");
            Assert.Contains("< == Lions Club Konstanz ==", konstanz);
            var alert = phone.Do("tap " + "Club.Members".Translate());
            Assert.Contains("-- alert: " + "Exchange.AccessRestricted.Title".Translate() + " --\n" + "Exchange.AccessRestricted.Explanation".Translate(), alert);
            // The members route never reaches the portal, so the app decides on the restriction
            // before it asks for any members.
            Assert.DoesNotContain("route=/clubs/c-konstanz/members", portal.Log);
            // Answering yes on the alert leads to the data exchange settings.
            Assert.Contains("== " + "DataExchange.Title".Translate() + " ==", phone.Do("answer " + "Action.Yes".Translate()));
        }

        [Fact]
        public void ClubMembersSortByEntryAndOpenAProfile_ClubEventsOpenAnEvent()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            SignIn(phone, portal, "anna", "Drawer.Clubs");
            phone.Do("tap Lions Club Bern");
            Assert.Contains("== " + "Club.Members".Translate() + " (4) ==", phone.Do("tap " + "Club.Members".Translate()));
            // Sorting by entry lists the newest members first: 2015, 2012, 2008, 1994.
            Assert.Contains("> ZC Rossi Carla · 2015\n> RC Müller Beat · 2012\n> P Keller Anna · 2008\n> DG Weber Daniel · 1994",
                phone.Do("tap " + "Persons.Sorting.Entry".Translate()));
            // Sorting by age shows each member's function in place of the entry year.
            Assert.Contains("> ZC Rossi Carla · Zone chairperson\n> P Keller Anna", phone.Do("tap " + "Persons.Sorting.Age".Translate()));
            var profile = phone.Do("tap Müller Beat");
            Assert.Contains("Beat Müller", profile);
            Assert.Contains("beat.mueller@lc-bern.example", profile);
            // The first back leaves the profile and the second leaves the members list, so the
            // events entry is tapped on the club page.
            phone.Do("back");
            phone.Do("back");
            var events = phone.Do("tap " + "Club.Events".Translate());
            Assert.Contains("Events.Tooltip.OwnClubCalendar".Translate(), events);
            Assert.Contains("70th charter night", phone.Do("tap 70th charter night"));
            // Screen reads the screen as it is now, without another action.
            Assert.Contains("Kornhauskeller", phone.Screen);
        }

        [Fact]
        public void ActivitiesCycleTheirKeyFiguresGroupByYearAndShowTheStatisticsOfACategory()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var list = OpenActivities(phone, portal);
            // The service year starts in July. In March 2025 this gives 2024 and the period
            // "2024-2025"; in August 2025 it gives "2025-2026".
            int year = DateTime.Today.Month >= 7 ? DateTime.Today.Year : DateTime.Today.Year - 1;
            string period = year + "-" + (year + 1);
            Assert.Contains(string.Format("TVSAKeyProperties.Donated".Translate(), period), list);
            // The planned group's heading is followed by the author's name in upper case and then
            // that author's activity.
            Assert.Contains(Section(" • ANNA KELLER\n> Christmas market stand"), list);
            Assert.Contains("\n> Forest cleanup", list);
            // The header starts on the donated figure, and each tap on the period moves to the
            // next one. The array's order is the cycle, so the fifth tap brings the donated figure
            // back.
            foreach (var key in new[] { "Collected", "PersonsServed", "Hours", "Activities", "Donated" })
                Assert.Contains(string.Format(("TVSAKeyProperties." + key).Translate(), period), phone.Do("tap " + period));
            var map = phone.Do("tap " + "SocialActivities.MoreStatistics".Translate());
            Assert.Contains("> Vision\n> Hunger\n> Youth camps\n> Environment", map);
            // The forest cleanup is alone in its service year: the category holds the whole of each figure it has.
            var environment = phone.Do("tap Environment");
            Assert.Contains("> " + "SocialActivitiesStatistics.Importance".Translate() + " · 25.0%", environment);
            foreach (var (type, weight) in new[] { ("HoursWorked", 200), ("Volunteers", 200), ("PersonsServed", 0), ("AmountCollected", 0), ("AmountDonated", 0) })
                Assert.Contains(("SocialActivitiesStatistics.Types." + type).Translate() + ": " + weight + "\n", environment);
        }

        [Fact]
        public void OnlyAnEditorOfTheClubMayAddActivitiesAndSeesTheHintWhileThereAreNone()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            SignIn(phone, portal, "elena", "Drawer.Clubs");
            phone.Do("tap Leo Club Bern");
            var own = phone.Do("tap " + "Club.Activities".Translate());
            Assert.Contains("[toolbar: Toolbar_Add]\n" + "SocialActivities.HintEmpty".Translate(), own);
            phone.Do("back");
            phone.Do("tap Bern");
            var other = phone.Do("tap " + "Club.Activities".Translate());
            Assert.Contains("> Christmas market stand", other);
            Assert.DoesNotContain("Toolbar_Add", other);
            Assert.DoesNotContain("[" + "Action.Save".Translate() + "]", phone.Do("tap Christmas market stand"));
        }

        [Fact]
        public void RecordingAnActivityNeedsATitleKeepsTheEndFromTheStartAndListsItAfterSaving()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenActivities(phone, portal);
            var form = phone.Do("tap Toolbar_Add");
            Assert.Contains("SocialActivity.Field.Category".Translate() + ": <Other> v", form);
            Assert.Contains("[" + "Action.Save".Translate() + "] (disabled)", form);
            Assert.Contains("[" + "Action.Save".Translate() + "]\n", phone.Do("type " + "SocialActivity.Field.Title".Translate() + " = Book sale"));
            phone.Do("pick " + "SocialActivity.Field.Category".Translate() + " = Education");
            phone.Do("pick " + "SocialActivity.Field.StartDate".Translate() + " = " + DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"));
            var end = phone.Do("pick " + "SocialActivity.Field.EndDate".Translate() + " = " + DateTime.Today.AddDays(18).ToString("yyyy-MM-dd"));
            string day = DateTime.Today.AddDays(20).ToString("ddd dd.MM.yyyy");
            Assert.Contains("SocialActivity.Field.EndDate".Translate() + ": <" + day + "> v", end);
            phone.Do("type " + "SocialActivity.Field.Location".Translate() + " = Bahnhof Bern");
            phone.Do("type " + "SocialActivity.Field.Volunteers".Translate() + " = 4");
            var saved = phone.Do("tap " + "Action.Save".Translate());
            Assert.Contains("Phone: toast \"" + "SocialActivity.Message.ThankYou".Translate() + "\"", saved);
            // The saved activity's row shows its start date.
            Assert.Contains("> Book sale · " + DateTime.Today.AddDays(20).ToString("dd.MM.yyyy"), saved);
            phone.Restart();
            phone.Do("menu");
            phone.Do("open " + "Drawer.Clubs".Translate());
            phone.Do("tap Lions Club Bern");
            phone.Do("tap " + "Club.Activities".Translate());
            var again = phone.Do("tap Book sale");
            Assert.Contains("SocialActivity.Field.Location".Translate() + ": <Bahnhof Bern>", again);
            Assert.Contains("SocialActivity.Field.Volunteers".Translate() + ": <4>", again);
        }

        [Fact]
        public void ASaveThePortalRefusesShowsTheAppsErrorAndStaysOnTheForm()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenActivities(phone, portal);
            phone.Do("tap Toolbar_Add");
            phone.Do("type " + "SocialActivity.Field.Title".Translate() + " = Book sale");
            phone.Do("type " + "SocialActivity.Field.Volunteers".Translate() + " = -3");
            var refused = phone.Do("tap " + "Action.Save".Translate());
            Assert.Contains("-- alert: " + "Dialog.Error.Title".Translate() + " --\n" + "SocialActivity.Message.UnknownError".Translate(), refused);
            Assert.Contains("< == Book sale ==", phone.Do("answer OK"));
        }

        [Fact]
        public void PublishingAPlannedActivityNeedsAFigureAndAConfirmation()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenActivities(phone, portal);
            string publish = "[" + "Action.Publish".Translate() + "]";
            Assert.Contains(publish + " (disabled)", phone.Do("tap Christmas market stand"));
            Assert.Contains(publish + "\n", phone.Do("type " + "SocialActivity.Field.AmountDonated".Translate() + " = 1200"));
            string warning = "-- alert: " + "Action.Publish".Translate() + " --\n" + "SocialActivity.Message.WarningPublish".Translate();
            Assert.Contains(warning, phone.Do("tap " + "Action.Publish".Translate()));
            Assert.Contains("< == Christmas market stand ==", phone.Do("answer " + "Action.Later".Translate()));
            phone.Do("tap " + "Action.Publish".Translate());
            var list = phone.Do("answer " + "Action.Yes".Translate());
            Assert.Contains("Phone: toast \"" + "SocialActivity.Message.ThankYou".Translate() + "\"", list);
            Assert.DoesNotContain(Section(""), list);
            var published = phone.Do("tap Christmas market stand");
            // Once published, the activity shows the amount in francs, publishing is disabled
            // again and it can no longer be deleted.
            Assert.Contains("CHF 1,200", published);
            Assert.Contains(publish + " (disabled)", published);
            Assert.DoesNotContain("[" + "Action.Delete".Translate() + "]", published);
        }

        [Fact]
        public void DeletingAnActivityAsksFirstAndTakesItOffTheList()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenActivities(phone, portal);
            phone.Do("tap Christmas market stand");
            string warning = "-- alert: " + "Action.Delete".Translate() + " --\n" + "SocialActivity.Message.WarningDelete".Translate();
            Assert.Contains(warning, phone.Do("tap " + "Action.Delete".Translate()));
            Assert.Contains("< == Christmas market stand ==", phone.Do("answer " + "Action.No".Translate()));
            phone.Do("tap " + "Action.Delete".Translate());
            var list = phone.Do("answer " + "Action.Yes".Translate());
            Assert.Contains("> Forest cleanup", list);
            Assert.DoesNotContain("Christmas market stand", list);
            // Leaving and reopening the activities checks that the deletion holds after the list
            // is loaded again.
            phone.Do("back");
            Assert.DoesNotContain("Christmas market stand", phone.Do("tap " + "Club.Activities".Translate()));
        }
    }
}
