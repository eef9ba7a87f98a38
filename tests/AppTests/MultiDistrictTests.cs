// Multi-district, districts, regions, zones, committees and conventions (issue 13, M1-M4), through the phone stand-in.
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Each test starts its own portal and phone and disposes both through using, so every test
    /// reads the portal's seed state and leaves nothing behind for the next.
    /// </summary>
    public class MultiDistrictTests
    {
        /// <summary>
        /// Fills the translated FunctionHistory text with a function name. The result is both the
        /// label the action sheet shows and the text the test answers it with. For example,
        /// "Council chairperson" gives the same string in both places.
        /// </summary>
        static string History(string function) => string.Format("Committee.Action.FunctionHistory".Translate(), function);

        [Fact]
        public void MultiDistrictShowsItsNumberWebsiteOrganisationAndDistricts()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            // The screen returned here is what the assertions below read: the multi-district's
            // number, its links and its districts.
            var md = ClubsTests.SignIn(phone, portal, "anna", "Drawer.MultiDistrict");
            Assert.Contains("MD 102\n", md);
            // Committee and Conventions must appear on consecutive lines in this order, not just
            // somewhere on the page.
            Assert.Contains("> " + "MultiDistrict.Committee".Translate() + "\n> " + "MultiDistrict.Conventions".Translate(), md);
            Assert.Contains("> District 102 West\n> District 102 East", md);
            Assert.Contains("Phone: browses https://www.md102.example/", phone.Do("tap " + "MultiDistrict.Website".Translate()));
            // The page opened from the multi-district is headed with the district's short name
            // "102 E" and lists its regions.
            var district = phone.Do("tap District 102 East");
            Assert.Contains("< == 102 E ==", district);
            Assert.Contains("> Region 4 (102 E)", district);
        }

        [Fact]
        public void DistrictRegionAndZoneLeadDownToTheZoneAndItsClubs()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "anna", "Drawer.MultiDistrict");
            var district = phone.Do("tap District 102 West");
            Assert.Contains("> " + "District.Website".Translate() + " · https://d102w.example/", district);
            Assert.Contains("> " + "District.Committee".Translate() + "\n> " + "Clubs.Title".Translate(), district);
            // Zones are checked as adjacent lines, so this also fixes their order under the
            // region.
            Assert.Contains("> Zone 1.1 Bern\n> Zone 1.2 Fribourg", phone.Do("tap Region 1 (102 W)"));
            Assert.Contains("< == Zone 1.1 ==", phone.Do("tap Zone 1.1 Bern"));
            var clubs = phone.Do("tap " + "Clubs.Title".Translate());
            // Opening Clubs from a zone shows a count of two in the heading, and the search field
            // is preset to the zone's name.
            Assert.Contains("== " + "Clubs.Title".Translate() + " (2) ==", clubs);
            Assert.Contains("Clubs.SearchFor".Translate() + ": <Zone 1.1>", clubs);
            Assert.Contains("> Leo Club Bern · Zone 1.1", clubs);
        }

        [Fact]
        public void ARegionsClubsAreListed()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "beat", "Drawer.MultiDistrict");
            phone.Do("tap District 102 West");
            phone.Do("tap Region 1 (102 W)");
            var clubs = phone.Do("tap " + "Clubs.Title".Translate());
            Assert.Contains("Clubs.SearchFor".Translate() + ": <Region 1>", clubs);
            Assert.Contains("== " + "Clubs.Title".Translate() + " (2) ==", clubs);
            Assert.Contains("> Lions Club Bern", clubs);
        }

        /// <summary>
        /// The zone and the district are reached from a club right after sign-in, without ever
        /// opening the multi-district page.
        /// </summary>
        [Fact]
        public void AClubsZoneAndDistrictOpenEvenBeforeTheMultiDistrictPageWasShown()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "anna", "Drawer.Clubs");
            phone.Do("tap Lions Club Bern");
            var zone = phone.Do("tap " + "Club.Zone".Translate());
            Assert.Contains("< == Zone 1.1 ==\nZone 1.1 Bern", zone);
            Assert.Contains("> " + "Zone.Committee".Translate(), zone);
            // Going back through the menu and reopening the club gives a fresh club page, from
            // which the district row is tapped.
            phone.Do("menu");
            phone.Do("open " + "Drawer.Clubs".Translate());
            phone.Do("tap Lions Club Bern");
            Assert.Contains("< == 102 W ==\nDistrict 102 West", phone.Do("tap " + "Club.District".Translate()));
        }

        [Fact]
        public void CouncilListsItsFunctionsAndAFunctionsHoldersAndOpensAMember()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "anna", "Drawer.MultiDistrict");
            var council = phone.Do("tap " + "MultiDistrict.Committee".Translate());
            // Functions are grouped under their committee headings, Cabinet before Council, with
            // each holder shown next to the function.
            Assert.Contains("Cabinet\n> Schmid Gabriela Maria · Cabinet secretary\nCouncil\n> Huber Fritz · Council chairperson", council);
            var sheet = phone.Do("hold Huber Fritz");
            Assert.Contains("-- action sheet: " + "Person.History".Translate() + " --\n[" + History("Council chairperson") + "]", sheet);
            var holders = phone.Do("answer " + History("Council chairperson"));
            Assert.Contains("< == " + "Person.History".Translate() + " ==", holders);
            // Years are matched by pattern, for example "2025/26", so the test does not depend on
            // the seed's exact terms. Current and former holders are listed in this order.
            Assert.Matches(@"> Huber Fritz · Council chairperson \d{4}/\d\d\n> Meier Hans · Council chairperson \d{4}/\d\d", holders);
            var fritz = phone.Do("tap Huber Fritz");
            // A holder opens their member page, which shows the club they belong to.
            Assert.Contains("Fritz Huber\n> Lions Club Zürich-Limmat, CC", fritz);
        }

        [Fact]
        public void ClubCommitteeOffersTheHistoryOfEachFunction()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "anna", "Drawer.Clubs");
            phone.Do("tap Lions Club Bern");
            Assert.Contains("Board\n> Keller Anna · President", phone.Do("tap " + "Club.Committee".Translate()));
            phone.Do("hold Rossi Carla · Treasurer");
            var holders = phone.Do("answer " + History("Treasurer"));
            // The portal log shows that the app asked the portal for this function's history on
            // the club's committee route.
            Assert.Contains("route=/clubs/c-bern/committee/3", portal.Log);
            Assert.Matches(@"> Rossi Carla · Treasurer \d{4}/\d\d\n> Müller Beat · Treasurer \d{4}/\d\d\n", holders);
        }

        [Fact]
        public void ConventionsListYearPlaceAndChairpersonAndOnlyAnActiveChairpersonOpens()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            ClubsTests.SignIn(phone, portal, "anna", "Drawer.MultiDistrict");
            var conventions = phone.Do("tap " + "MultiDistrict.Conventions".Translate());
            // The three conventions are matched in order, each as year, place, chairperson and
            // club, with years matched by pattern.
            Assert.Matches(@"> \d{4}/\d\d · Luzern · Huber Fritz · Zürich-Limmat\n> \d{4}/\d\d · Lugano · Schmid Gabriela Maria · Zürich-Limmat\n> \d{4}/\d\d · St. Gallen · Meier Hans · Bern", conventions);
            // Tapping St. Gallen leaves the conventions list showing. Its chairperson is not
            // opened, which is the case the test name marks as not active.
            Assert.Contains("< == " + "MultiDistrict.Conventions".Translate() + " ==", phone.Do("tap St. Gallen"));
            // Lugano opens a profile, which shows Gabriela and no longer shows the convention
            // list.
            var profile = phone.Do("tap Lugano");
            Assert.Contains("Gabriela", profile);
            Assert.DoesNotContain("St. Gallen", profile);
        }
    }
}
