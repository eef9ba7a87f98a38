// Directory and member profile jobs (issue 11, P1-P10), driven through the phone stand-in against the portal stand-in.
using System;
using System.IO;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// All tests in this class share one portal from the fixture, so a profile saved in one test is
    /// still on the portal in later tests; each test still gets its own phone and data folder.
    /// </summary>
    public class DirectoryTests : IClassFixture<PortalFixture>
    {
        readonly PortalServer portal;

        public DirectoryTests(PortalFixture fixture) => portal = fixture.Portal;

        static string Tr(string key) => key.Translate();

        /// <summary>A phone signed in as a seed user (password NAME123), on the dashboard's sign-in page.</summary>
        static PhoneSession SignIn(PortalServer portal, string user = "anna")
        {
            var phone = new PhoneSession();
            Assert.Contains("[" + Tr("Login.SignOut") + "]", phone.SignIn(portal, user));
            return phone;
        }

        static string Search(PhoneSession phone, string text)
        {
            // Opens the directory from the drawer, then types into its search field; the reply is
            // the result list for that text.
            phone.Do("open " + Tr("Drawer.Directory"));
            return phone.Do("type " + Tr("Directory.SearchFor") + " = " + text);
        }

        /// <summary>
        /// Upper-cased with the invariant culture and without a newline; callers add the line
        /// breaks around it.
        /// </summary>
        static string Section(string key) => Tr(key).ToUpperInvariant();

        /// <summary>My own profile (the signed-in member's name), opened from the menu's header.</summary>
        static string MyProfile(PhoneSession phone, string me = "Anna Keller")
        {
            // Opens the side menu, whose header carries the signed-in member's name, and taps that
            // name.
            phone.Do("menu");
            return phone.Do("tap " + me);
        }

        /// <summary>Edits one field of my profile in its editor page and saves it; returns the screen after saving.</summary>
        static string EditField(PhoneSession phone, string cell, string value)
        {
            // Taps the cell, checks that its editor page has opened, types into its only field and
            // saves; the reply is the screen after saving.
            Assert.Contains("== " + cell + " ==", phone.Do("tap " + cell));
            phone.Do("type = " + value);
            return phone.Do("tap " + Tr("Action.Save"));
        }

        [Fact]
        public void SearchGroupsMatchesByLastNameFromFourCharacters()
        {
            using var phone = SignIn(portal);
            var shortQuery = Search(phone, "Kel");
            // Three letters: apart from the query echoed as "<Kel>" no result may show, no "no
            // matches" message may appear, and the log may hold no request ending in q=Kel.
            Assert.DoesNotContain("Keller", shortQuery.Replace("<Kel>", ""));
            Assert.DoesNotContain(Tr("Directory.NoMatches"), shortQuery);
            // " -> 200" is removed from the log first so that "q=Kel\n" matches a request whose
            // query ends there.
            Assert.DoesNotContain("q=Kel\n", portal.Log.Replace(" -> 200", ""));
            var hits = phone.Do("type " + Tr("Directory.SearchFor") + " = Bern");
            // Four letters do search: results are grouped under the initial of each last name,
            // each row with the function's abbreviation and the club.
            Assert.Contains("F\n> P Frei Elena · Leo Club Bern\nK\n> P Keller Anna · Lions Club Bern\nM\n> RC Müller Beat · Lions Club Bern\n", hits);
            Assert.Contains(Tr("Directory.NoMatches"), phone.Do("type " + Tr("Directory.SearchFor") + " = Xylophon"));
        }

        [Fact]
        public void MembersHiddenByDataExchangeShowAsARestrictedRow()
        {
            using var phone = SignIn(portal);
            var reply = Search(phone, "Konstanz");
            // The row is formatted with 2, the number of members it stands for, while none of
            // their names is shown.
            string row = string.Format(Tr("Exchange.AccessRestricted.Search.MoreLocked"), 2);
            Assert.Contains("> " + row, reply);
            Assert.DoesNotContain("Wagner", reply);
            // Tapping the restricted row raises an alert, and answering yes opens the data
            // exchange page.
            Assert.Contains("-- alert: " + Tr("Exchange.AccessRestricted.Title"), phone.Do("tap " + row));
            Assert.Contains("== " + Tr("DataExchange.Title") + " ==", phone.Do("answer " + Tr("Action.Yes")));
        }

        [Fact]
        public void ProfileShowsItsSectionsAndOpensTheClub()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            var profile = phone.Do("tap Müller Beat");
            // Every section header has to stand on a line of its own.
            foreach (var key in new[] { "Person.Group.PhoneEmail", "Person.Group.Office", "Person.Group.Home", "Person.Group.Misc", "Person.Group.Partner", "Person.Group.Lions", "Person.Group.Sponsors" })
                Assert.Contains("\n" + Section(key) + "\n", profile);
            // The expected age is computed from today with Age, so the check still holds in later
            // years.
            Assert.Contains("> " + Tr("Person.Birthday") + " · 03.11.1968 " + string.Format(Tr("Person.Birthday.Age"), Age(new DateTime(1968, 11, 3))), profile);
            Assert.Contains("> Ruth Müller", profile);
            Assert.Contains("> " + Tr("Person.Lci") + " · 3 456 702", profile);
            // The club row carries the member's function abbreviation after a comma and opens the
            // club page.
            Assert.Contains("== Lions Club Bern ==", phone.Do("tap Lions Club Bern, RC"));
        }

        /// <summary>
        /// Subtracts the birth year from this year and takes one off if this year's birthday is
        /// still ahead: someone born in November, checked in June 57 years later, is 56.
        /// </summary>
        static int Age(DateTime birthday) => DateTime.Today.Year - birthday.Year - (birthday.AddYears(DateTime.Today.Year - birthday.Year) > DateTime.Today ? 1 : 0);

        [Fact]
        public void RecentlyViewedMembersAreKeptAndCanBeRemovedOrCleared()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            phone.Do("tap Müller Beat");
            phone.Do("back");
            phone.Do("type " + Tr("Directory.SearchFor") + " = Rossi");
            phone.Do("tap Rossi Carla");
            phone.Do("back");
            // An empty search shows the members viewed most recently first.
            Assert.Contains("> ZC Rossi Carla\n> RC Müller Beat\n", phone.Do("type " + Tr("Directory.SearchFor") + " = "));
            // The history is kept in the phone's data folder, so it survives the restart.
            phone.Restart();
            var history = phone.Do("open " + Tr("Drawer.Directory"));
            Assert.Contains("[toolbar: " + Tr("Directory.Action.ClearHistory") + "]", history);
            Assert.Contains("> ZC Rossi Carla\n> RC Müller Beat\n", history);
            phone.Do("swipe Müller");
            // Removes only the swiped entry from the history.
            var removed = phone.Do("tap Actions_Delete_20");
            Assert.Contains("> ZC Rossi Carla\n", removed);
            Assert.DoesNotContain("Müller", removed);
            // Clearing empties the history, and the clear button disappears with it.
            var cleared = phone.Do("tap " + Tr("Directory.Action.ClearHistory"));
            Assert.DoesNotContain("Rossi", cleared);
            Assert.DoesNotContain(Tr("Directory.Action.ClearHistory"), cleared);
        }

        [Fact]
        public void ContactCellsHandTheirActionToThePhone()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            phone.Do("tap Müller Beat");
            string call = Tr("Person.Action.Call") + " +41 78 600 70 80";
            // The mobile number offers calling, a messaging service and SMS; each answer below
            // hands a differently formatted number to the phone, with spaces for calls and without
            // them for the rest.
            Assert.Contains("[" + call + "] [WhatsApp] [" + Tr("Person.Action.SendMessage") + "]", phone.Do("tap " + Tr("Person.PrivateMobile")));
            Assert.Contains("Phone: browses https://wa.me/+41786007080", phone.Do("answer WhatsApp"));
            phone.Do("tap " + Tr("Person.PrivateMobile"));
            Assert.Contains("Phone: writes an SMS to +41786007080", phone.Do("answer " + Tr("Person.Action.SendMessage")));
            phone.Do("tap " + Tr("Person.PrivateMobile"));
            Assert.Contains("Phone: calls +41 78 600 70 80", phone.Do("answer " + call));
            // The " ·" after the label makes the tap hit the row where the value follows its
            // label; e-mail and address act at once, without a choice.
            Assert.Contains("Phone: writes an e-mail to beat.mueller@lc-bern.example", phone.Do("tap " + Tr("Person.Email") + " ·"));
            Assert.Contains("Phone: shows on the map Gerechtigkeitsgasse 5", phone.Do("tap " + Tr("Person.Address") + " ·"));
            // Sharing a profile offers adding it to the phone's address book.
            phone.Do("tap Toolbar_Share");
            Assert.Contains("Phone: adds to the address book: Beat Müller", phone.Do("answer " + Tr("Person.Action.AddToAddressBook")));
        }

        [Fact]
        public void HistoryGroupsCurrentAndFormerFunctions()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            phone.Do("tap Müller Beat");
            // The history page lists current functions under the active heading and former ones
            // under the inactive heading.
            var history = phone.Do("tap " + Tr("Person.History"));
            Assert.Contains("< == Beat Müller ==\n" + Tr("HistoryLine.Groups.Active") + "\n", history);
            Assert.Contains("> Region chairperson · Region 1 (102 W)", history);
            Assert.Contains(Tr("HistoryLine.Groups.Inactive") + "\n> Treasurer · Lions Club Bern", history);
        }

        [Fact]
        public void TappingASkillSearchesTheDirectoryForIt()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            phone.Do("tap Müller Beat");
            // A skill opens a directory search for that skill, echoed as "<skill:…>", listing only
            // members who have it.
            var found = phone.Do("tap Photography");
            Assert.Contains("== " + Tr("Directory.Title") + " ==", found);
            Assert.Contains("<skill:Photography>", found);
            Assert.Contains("> RC Müller Beat · Lions Club Bern", found);
            Assert.Contains("> ZC Rossi Carla · Lions Club Bern", found);
            Assert.DoesNotContain("Keller", found);
        }

        [Fact]
        public void BackFromAMemberOrASkillSearchShowsThePageBeforeIt()
        {
            using var phone = SignIn(portal);
            Search(phone, "Müller");
            phone.Do("tap Müller Beat");
            // Opens another member from the partner section of the profile; back must return to
            // the search with its query, not to the profile in between.
            phone.Do("tap Carla Rossi");
            Assert.Contains(Tr("Directory.SearchFor") + ": <Müller>", phone.Do("back"));
            phone.Do("tap Müller Beat");
            phone.Do("tap Photography");
            // A new text search typed on the skill search page is the one that back returns to.
            phone.Do("type " + Tr("Directory.SearchFor") + " = Zürich");
            phone.Do("tap Huber Fritz");
            Assert.Contains(Tr("Directory.SearchFor") + ": <Zürich>", phone.Do("back"));
        }

        [Fact]
        public void MenuHeaderOpensMyOwnEditableProfile()
        {
            using var phone = SignIn(portal);
            var mine = MyProfile(phone);
            Assert.Contains("> " + Tr("Person.Accessibility.TakePhoto"), mine);
            // Only my own profile shows the photo action, the social networks with their edit row
            // and the edit button, as the last check on another member's profile shows.
            Assert.Contains(Section("Person.Group.Social") + "\n> " + Tr("Accessibility.Open.Twitter"), mine);
            Assert.Contains("> " + Tr("Accessibility.Edit.SocialNetworks"), mine);
            Assert.Contains("[" + Tr("Person.Action.EditProfile") + "]", mine);
            Search(phone, "Müller");
            Assert.DoesNotContain(Tr("Person.Action.EditProfile"), phone.Do("tap Müller Beat"));
        }

        [Fact]
        public void EditedFieldIsSavedAsThePortalCleanedIt()
        {
            using var phone = SignIn(portal);
            MyProfile(phone);
            phone.Do("tap " + Tr("Person.Action.EditProfile"));
            var saved = EditField(phone, Tr("Person.BusinessMobile"), "079 111 22 33");
            // Captures what follows the label and " · " up to the line's end, which has to differ
            // from what was typed because the saved value is the portal's.
            var shown = System.Text.RegularExpressions.Regex.Match(saved, "> " + Tr("Person.BusinessMobile") + " · (.+)\n").Groups[1].Value;
            Assert.NotEqual("079 111 22 33", shown);
            phone.Restart();
            MyProfile(phone);
            // After a restart the editor shows that same value, so it was reloaded from the
            // portal.
            Assert.Contains("> " + Tr("Person.BusinessMobile") + " · " + shown + "\n", phone.Do("tap " + Tr("Person.Action.EditProfile")));
        }

        [Fact]
        public void InvalidPhoneNumberShowsThePortalsErrorAndKeepsTheOldValue()
        {
            using var phone = SignIn(portal);
            MyProfile(phone);
            phone.Do("tap " + Tr("Person.Action.EditProfile"));
            // Letters make the number invalid: the portal's error comes back as an alert that
            // quotes the typed value.
            var refused = EditField(phone, Tr("Person.PrivatePhone"), "12ab");
            Assert.Contains("-- alert: " + Tr("Dialog.Error.Title") + " --\n" + string.Format(Tr("Person.Error.INVALID_PHONE_NUMBER"), "12ab"), refused);
            // After the alert the field still holds its earlier value.
            Assert.Contains("> " + Tr("Person.PrivatePhone") + " · +41 31 311 22 33", phone.Do("answer OK"));
        }

        [Fact]
        public void NewPrimaryEmailWaitsForItsCodeInTheInbox()
        {
            // Signs in as another seed user and opens that user's own profile.
            using var phone = SignIn(portal, "carla");
            MyProfile(phone, "Carla Rossi");
            phone.Do("tap " + Tr("Person.Action.EditProfile"));
            // A new primary e-mail is not saved at once: an information alert asks for it to be
            // validated.
            var pending = EditField(phone, Tr("Person.EmailPrimary"), "carla@rossi.example");
            Assert.Contains("-- alert: " + Tr("Dialog.Information.Title") + " --\n" + string.Format(Tr("Person.Warning.VALIDATE_EMAIL"), "carla@rossi.example"), pending);
            phone.Do("answer OK");
            phone.Do("tap " + Tr("Action.Close"));
            // The pending address shows up as a confirmation request in the dashboard inbox.
            Assert.Contains("> " + Tr("Inbox.Confirm.Short.email"), phone.Do("open " + Tr("Drawer.Dashboard")));
        }

        [Fact]
        public void ThePartnersBirthdayOpensItsDatePickerOnAFrenchPhone()
        {
            // LC_ALL makes this phone run in French, so the picker below shows the month by its
            // French name.
            using var phone = new PhoneSession("fr_FR.UTF-8");
            phone.SignIn(portal, "beat");
            MyProfile(phone, "Beat Müller");
            phone.Do("tap " + Tr("Person.Action.EditProfile"));
            var picker = phone.Do("tap " + Tr("Person.Partner.Birthday"));
            Assert.Contains("== " + Tr("Person.Partner.Birthday") + " ==", picker);
            Assert.Contains(": <15 août —> v", picker);
        }

        [Fact]
        public void AddressEditorSavesCountryAndStateAsTheFormattedAddress()
        {
            using var phone = SignIn(portal, "daniel");
            MyProfile(phone, "Daniel Weber");
            phone.Do("tap " + Tr("Person.Action.EditProfile"));
            // "#2" taps the second address row of the editor.
            phone.Do("tap " + Tr("Person.Address") + " #2");
            phone.Do("type " + Tr("EditProperty.StructuredAddress.Street") + " = Marktstätte 1");
            phone.Do("type " + Tr("EditProperty.StructuredAddress.PostalCode") + " = 78462");
            phone.Do("type " + Tr("EditProperty.StructuredAddress.City") + " = Konstanz");
            phone.Do("pick " + Tr("EditProperty.StructuredAddress.Country") + " = Deutschland");
            // Once a country is picked, its state field is there and still empty.
            Assert.Contains(Tr("EditProperty.StructuredAddress.State") + ": <> v", phone.Screen);
            phone.Do("pick " + Tr("EditProperty.StructuredAddress.State") + " = Baden-Württemberg");
            // The saved address is shown formatted as street, postal code with city, and country,
            // each on its own line.
            Assert.Contains("> " + Tr("Person.Address") + " · Marktstätte 1\n78462 Konstanz\nDeutschland", phone.Do("tap " + Tr("Action.Save")));
        }

        [Fact]
        public void SocialNetworkNamesGetTheirAddressAndAreSaved()
        {
            using var phone = SignIn(portal);
            MyProfile(phone);
            phone.Do("tap " + Tr("Accessibility.Edit.SocialNetworks"));
            // Typing a bare user name fills the field with the full profile address for that
            // network.
            Assert.Contains("Xing: <https://www.xing.com/profile/annak>", phone.Do("type Xing = annak"));
            phone.Do("tap " + Tr("Action.Save"));
            phone.Restart();
            // The profile is opened to reach the network's row; the tap's reply is the one that
            // holds the browse message.
            Assert.Contains("Phone: browses https://www.xing.com/profile/annak", MyProfile(phone) + phone.Do("tap " + Tr("Accessibility.Open.Xing")));
        }

        [Fact]
        public void LinkOfAnotherNetworkIsMarkedAndRefused()
        {
            using var phone = SignIn(portal);
            MyProfile(phone);
            phone.Do("tap " + Tr("Accessibility.Edit.SocialNetworks"));
            // A link of another network is marked "(error)" in its field, and saving it is
            // refused.
            Assert.Contains("Instagram: <https://twitter.com/x> (error)", phone.Do("type Instagram = https://twitter.com/x"));
            Assert.Contains("-- alert: " + Tr("Dialog.Error.Title") + " --\n" + Tr("SocialNetworks.Message.UnknownError"), phone.Do("tap " + Tr("Action.Save")));
        }

        [Fact]
        public void BackgroundPicturesOfMyProfileAndMyClubAreUploaded()
        {
            // A unique file name in the temporary folder keeps runs apart; the fixed bytes are the
            // picture both uploads send.
            string picture = Path.Combine(Path.GetTempPath(), "background-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 });
            try
            {
                using var phone = SignIn(portal);
                MyProfile(phone);
                phone.Do("tap " + Tr("Person.Accessibility.TakePhoto"));
                phone.Do("answer " + Tr("Person.Action.ChangeBackgroundImage"));
                Assert.Contains("Phone: toast \"" + Tr("BackgroundImage.Update.Success") + "\"", phone.Do("file " + picture));
                // The member upload goes to the member's own background route, the club upload
                // below to the club's.
                Assert.Contains("POST /?route=/members/1/background -> 200", portal.Log);
                // The club row ends with the member's function abbreviation and leads to the club
                // page, which has its own background action.
                phone.Do("tap Lions Club Bern, P");
                phone.Do("tap " + Tr("Person.Accessibility.TakePhoto"));
                phone.Do("answer " + Tr("Club.Action.ChangeBackgroundImage"));
                Assert.Contains("Phone: toast \"" + Tr("BackgroundImage.Update.Success") + "\"", phone.Do("file " + picture));
                Assert.Contains("POST /?route=/clubs/1/background -> 200", portal.Log);
            }
            finally { File.Delete(picture); }
        }
    }
}
