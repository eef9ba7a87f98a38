// Calendar and event jobs (issue 8: C1-C8, C16), driven through the phone stand-in against a fresh portal per test.
using System;
using System.Globalization;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Each test builds its own PortalServer and PhoneSession in using declarations, so nothing the
    /// phone saves or the portal changes carries over to the next test. Steps are text commands
    /// passed to PhoneSession.Do, and the checks read the text it returns.
    /// </summary>
    public class CalendarTests
    {
        /// <summary>
        /// Expected texts are built from resource keys through Translate rather than written out,
        /// so the checks use the wording of whatever language the keys translate to.
        /// </summary>
        static string T(string key) => key.Translate();

        /// <summary>
        /// Gives the block expected for an alert: a header line with the title, the message, then
        /// the OK button line. For example, Alert("A", "B") gives "-- alert: A --\nB\n[OK]".
        /// </summary>
        static string Alert(string title, string message) => "-- alert: " + title + " --\n" + message + "\n[OK]";

        /// <summary>Signs the user (password NAME123) in and opens the calendar.</summary>
        static string OpenCalendar(PhoneSession phone, PortalServer portal, string user)
        {
            phone.SignIn(portal, user);
            // The last-updated line is what the tests wait for as the sign that the calendar has
            // loaded.
            return Until(phone, "open " + T("Drawer.Calendar"), T("Calendar.LastUpdated"));
        }

        /// <summary>Runs a command, then waits (10 s at most) until the phone shows the text; returns all it showed.</summary>
        static string Until(PhoneSession phone, string command, string text)
        {
            // The output is collected across every command, so the text counts wherever it shows
            // up, even in the first reply. If it never shows up, this returns what was seen
            // without failing, and the caller's assertion decides. For example, text that first
            // shows on the third "wait 1" makes four commands in all.
            var seen = phone.Do(command);
            for (int i = 0; i < 10 && !seen.Contains(text); i++)
                seen += phone.Do("wait 1");
            return seen;
        }

        /// <summary>Accepts the charter night, which has questions, and closes the prompt to answer them.</summary>
        static string AcceptCharterNight(PhoneSession phone)
        {
            // The organizer label is what marks the event's details page as loaded.
            Until(phone, "tap 70th charter night", T("Event.Organizer"));
            var reply = phone.Do("tap " + T("Event.Accessibility.Register"));
            // The questions alert comes after a delay, so this starts with a two-second wait and
            // then keeps waiting in one-second steps.
            Until(phone, "wait 2", "-- alert: " + T("Event.Group.Questions"));
            // Closes the alert so that the caller's next taps reach the page's questions.
            phone.Do("answer OK");
            return reply;
        }

        [Fact]
        public void CalendarGroupsEventsByMonthWithClosedMarksAndTheBadgeCount()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var calendar = OpenCalendar(phone, portal, "anna");
            Assert.Contains("== " + T("Calendar.Title") + " ==", calendar);
            string spring = DateTime.Today.AddDays(-20).ToString("MMMM yyyy", CultureInfo.InvariantCulture);
            string convention = DateTime.Today.AddDays(60).ToString("MMMM yyyy", CultureInfo.InvariantCulture);
            Assert.Matches("\n" + spring + "\n> .*Spring dinner · .* · " + T("Calendar.RegistrationClosed") + "\n", calendar);
            Assert.Matches("\n" + convention + "\n> .*MD convention · .* · MD 102\n", calendar);
            // Checks the order of the list: the monthly meeting comes before the charter night.
            Assert.True(calendar.IndexOf("Monthly meeting") < calendar.IndexOf("70th charter night"));
            Assert.Contains(T("Calendar.LastUpdated"), calendar);
            // The drawer entry's count in brackets is expected to be 4 for this user before any
            // answer is given.
            Assert.Contains("> " + T("Drawer.Calendar") + " (4)", phone.Do("menu"));
        }

        [Fact]
        public void TheScreenReaderSaysAnEventsStatusAndClosedRegistration()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            var spoken = phone.Do("read Spring dinner");
            Assert.Contains("Phone: the screen reader says \"Spring dinner, ", spoken);
            // After the event's name, the spoken text is expected to give the attending status and
            // then the warning that registration is closed, each as a sentence of its own.
            Assert.Contains(". " + T("EventToStatusConverter.Accessibility.Attending") + ". " + T("Accessibility.Helper.Beware") + " " + T("Calendar.RegistrationClosed") + "\"\n", spoken);
        }

        [Fact]
        public void AHiddenNewEventShowsOnlyOnceTheListIsPulledToRefresh()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            phone.Do("tap Toolbar_Add");
            phone.Do("type " + T("CreateEvent.Field.Title") + " = Board retreat");
            phone.Do("tap " + T("CreateEvent.Tab.Options"));
            // Marking the event hidden is what keeps it out of the list until a pull.
            phone.Do("toggle " + T("CreateEvent.Option.Hidden"));
            Assert.Contains("Phone: toast \"" + T("CreateEvent.Message.Success") + "\"", phone.Do("tap " + T("Action.Add")));
            // One second after the add, the hidden event must still be missing. Only the pull in
            // the next step brings it in.
            Assert.DoesNotContain("Board retreat", phone.Do("wait 1"));
            Assert.Contains("Board retreat", Until(phone, "pull", "Board retreat"));
        }

        [Fact]
        public void SubscribingCopiesTheMembersFeedAddress()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            Assert.Contains("== " + T("CalendarSettings.Title") + " ==", phone.Do("tap Toolbar_Settings"));
            var reply = phone.Do("tap " + T("CalendarSettings.SubscribeEventFeed"));
            Assert.Contains("Phone: toast \"" + T("ExternalContent.PleaseWait") + "\"", reply);
            Assert.Contains(Alert(T("CalendarSettings.Subscription"), T("CalendarSettings.Message.UriSentToClipboard")), reply);
            // The pattern allows the portal to run with or without an explicit port. It checks the
            // route with this member's feed identifier and a locale parameter.
            Assert.Matches(@"Phone: copies to the clipboard: https://localhost(:\d+)?/\?route=/events/ical/ical-anna-7f3c9d&locale=\w+", reply);
        }

        [Fact]
        public void AMemberWithoutFeedIdentifierIsToldTheSubscriptionIsNotAvailable()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            // Signs in as a member for whom the alert says no subscription is available.
            OpenCalendar(phone, portal, "carla");
            phone.Do("tap Toolbar_Settings");
            var reply = phone.Do("tap " + T("CalendarSettings.SubscribeEventFeed"));
            Assert.Contains(Alert(T("CalendarSettings.Subscription"), T("CalendarSettings.Message.SubscriptionNotAvailable")), reply);
            // The sent-to-clipboard message is taken out first, so only an actual copy to the
            // clipboard can fail this check, not words inside that message.
            Assert.DoesNotContain("clipboard", reply.Replace(T("CalendarSettings.Message.UriSentToClipboard"), ""));
        }

        [Fact]
        public void EventDetailsShowTheEventAndOpenMapMailBrowserAndGuestClub()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            var page = Until(phone, "tap 70th charter night", T("Event.Organizer"));
            Assert.Contains("70th charter night\n" + T("Event.Organizer") + "\nLions Club Bern\n", page);
            // Group headers are expected in upper case, with their first entry on the next line.
            foreach (var text in new[] { "> Kornhauskeller", T("Event.Group.Registration").ToUpper() + "\n> " + T("Event.RegistrationUntil"),
                "> Gala dinner for the club's 70th anniversary", "> [1] Programme · https://www.lc-bern.example/charter70",
                T("Event.Group.Guests").ToUpper() + "\n> Zürich-Limmat\n> Konstanz", "> " + T("Event.OpenAttachment") })
                Assert.Contains(text, page);
            // Tapping the place must open the map with the full address and the coordinates.
            Assert.Contains("Phone: shows on the map Kornhauskeller, Kornhausplatz 18, CH - 3011 Bern (46.9487, 7.448)", phone.Do("tap Kornhauskeller"));
            // The organizer is reached through the numbered link marked [2].
            Assert.Contains("Phone: writes an e-mail to anna.keller@lc-bern.example", phone.Do("tap [2] Organizer"));
            Assert.Contains("Phone: browses https://www.lc-bern.example/docs/charter70-programme.pdf", phone.Do("tap " + T("Event.OpenAttachment")));
            // Tapping a guest club opens that club's page.
            Assert.Contains("== Lions Club Konstanz ==", phone.Do("tap Konstanz"));
        }

        [Fact]
        public void AcceptingShowsTheQuestionsAndTheAnswerIsKeptByThePortal()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            // Before the event is accepted, no answer line for the main course may show.
            Assert.DoesNotContain("> Main course", Until(phone, "tap 70th charter night", T("Event.Organizer")));
            var reply = phone.Do("tap " + T("Event.Accessibility.Register"));
            Assert.Contains("Phone: toast \"" + T("Event.Accepted") + "\"", reply);
            var questions = Until(phone, "wait 2", "-- alert: " + T("Event.Group.Questions"));
            Assert.Contains("DINNER\n> The dinner costs CHF 120 per person, drinks included.\n> Main course\n", questions);
            Assert.Contains(Alert(T("Event.Group.Questions"), T("Event.AnswerQuestions")), questions);
            phone.Do("answer OK");
            // After accepting, the drawer count is expected to drop from 4 to 3.
            Assert.Contains("> " + T("Drawer.Calendar") + " (3)", phone.Do("menu"));

            phone.Do("wait 1");
            // Restarting the phone and opening the calendar again checks that the portal kept the
            // acceptance and the answer. The page must then show the barcode and ticket entries
            // and the main course question.
            phone.Restart();
            Until(phone, "open " + T("Drawer.Calendar"), T("Calendar.LastUpdated"));
            var again = Until(phone, "tap 70th charter night", T("Event.Organizer"));
            Assert.Contains("> " + T("Event.Barcode") + "\n> " + T("Event.Ticket") + "\n", again);
            Assert.Contains("> Main course", again);
        }

        [Fact]
        public void DecliningTellsSoAndLowersTheBadge()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            Until(phone, "tap Monthly meeting", T("Event.Organizer"));
            // Waits until the app icon's badge shows the lowered count, which comes after the
            // tap's reply.
            var reply = Until(phone, "tap " + T("Event.Accessibility.Unregister"), "Phone: the app icon's badge shows 3");
            Assert.Contains("Phone: toast \"" + T("Event.Declined") + "\"", reply);
            Assert.Contains("Phone: the app icon's badge shows 3", reply);
            Assert.Contains("> " + T("Drawer.Calendar") + " (3)", phone.Do("menu"));
        }

        [Fact]
        public void AnEventWhoseRegistrationIsClosedIgnoresTheAnswerButtons()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            var page = phone.Do("tap Leo & Lions bowling");
            // With registration closed, the register entry must not be shown on the page.
            Assert.DoesNotContain("> " + T("Event.Accessibility.Register"), page);
            // A tap on the hidden register entry must be ignored: no toast, and the count below
            // stays at 4.
            Assert.DoesNotContain("Phone: toast", phone.Do("tap " + T("Event.Accessibility.Register")));
            Assert.Contains("> " + T("Drawer.Calendar") + " (4)", phone.Do("menu"));
        }

        [Fact]
        public void AnExternalRegistrationOffersOnlyYesAndOpensItsPage()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            var page = phone.Do("tap District convention 102 W");
            // An external registration is expected to show the registration link followed by the
            // register entry only, with no entry for declining.
            Assert.Contains("> " + T("Event.RegistrationUrl") + "\n> " + T("Event.Accessibility.Register") + "\n", page);
            Assert.DoesNotContain(T("Event.Accessibility.Unregister"), page);
            var reply = phone.Do("tap " + T("Event.Accessibility.Register"));
            Assert.Contains("Phone: browses https://d102w.example/convention/register", reply);
            // Registering here only browses to the external page, so no acceptance toast may show.
            Assert.DoesNotContain("Phone: toast", reply);
        }

        [Fact]
        public void AnswersToEveryKindOfQuestionAreSavedAndShownAgain()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            AcceptCharterNight(phone);
            phone.Do("tap Main course");
            // A choice question is answered by toggling an option in its editor and then saving.
            phone.Do("toggle Fish");
            phone.Do("tap " + T("Action.Save"));
            // A yes/no question is answered straight from the page by a toggle, without opening an
            // editor.
            phone.Do("toggle Dinner");
            // Each free-text or number question is opened, typed into and saved. The page is then
            // expected to show it as "question · answer".
            foreach (var (question, answer) in new[] { ("Number of guests", "2"), ("Allergies", "Nuts"), ("Message to the organizers", "See you there") })
            {
                phone.Do("tap " + question);
                phone.Do("type " + question + " = " + answer);
                Assert.Contains("> " + question + " · " + answer, phone.Do("tap " + T("Action.Save")));
            }

            phone.Do("wait 1");
            phone.Restart();
            Until(phone, "open " + T("Drawer.Calendar"), T("Calendar.LastUpdated"));
            var page = Until(phone, "tap 70th charter night", T("Event.Organizer"));
            // After the restart, the untouched yes/no question must show "(-)" and the toggled one
            // "(on)". This shows that the unanswered state is kept apart from a no.
            foreach (var line in new[] { "> Main course · Fish", "Aperitif: (-)", "Dinner: (on)", "> Number of guests · 2", "> Allergies · Nuts", "> Message to the organizers · See you there" })
                Assert.Contains(line, page);
        }

        [Fact]
        public void ANumberTooLargeForAWholeNumberShowsTheAlertAndKeepsTheEditorOpen()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            AcceptCharterNight(phone);
            phone.Do("tap Number of guests");
            // 99999999999 is larger than Int32.MaxValue (2147483647), so it cannot be taken as a
            // whole number even though it is all digits.
            phone.Do("type Number of guests = 99999999999");
            var reply = phone.Do("tap " + T("Action.Save"));
            Assert.Contains(Alert(T("Dialog.Error.Title"), T("EditProperty.NotNumeric")), reply);
            // After the alert is closed, the answer editor is expected to still be on screen.
            Assert.Contains("< == " + T("EditProperty.Title.Answer") + " ==", phone.Do("answer OK"));
            // Cancelling leaves the question with no answer, so its line ends right after the
            // name.
            Assert.Contains("> Number of guests\n", phone.Do("tap " + T("Action.Cancel")));
        }

        [Fact]
        public void SavingAQuestionWithNothingEnteredSavesNoAnswerAndClosesTheEditor()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            AcceptCharterNight(phone);
            phone.Do("tap Allergies");
            var reply = phone.Do("tap " + T("Action.Save"));
            // Saving an empty editor must not make the app fail. The question must come back with
            // no answer after its name.
            Assert.DoesNotContain("the app failed", reply);
            Assert.Contains("> Allergies\n", reply);
        }

        [Fact]
        public void TheAttendanceCommentIsSavedOnceAnsweredAndShownAgain()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            Until(phone, "tap Monthly meeting", T("Event.Organizer"));
            // Before the member has registered, tapping the comment must not open the answer
            // editor.
            Assert.DoesNotContain("== " + T("EditProperty.Title.Answer"), phone.Do("tap " + T("Event.AttendingComment")));
            phone.Do("tap " + T("Event.Accessibility.Register"));
            phone.Do("tap " + T("Event.AttendingComment"));
            phone.Do("type " + T("Event.AttendingComment") + " = Bringing slides");
            Assert.Contains("> " + T("Event.AttendingComment") + " · Bringing slides", phone.Do("tap " + T("Action.Save")));

            phone.Do("wait 1");
            phone.Restart();
            Until(phone, "open " + T("Drawer.Calendar"), T("Calendar.LastUpdated"));
            Assert.Contains("> " + T("Event.AttendingComment") + " · Bringing slides", Until(phone, "tap Monthly meeting", T("Event.Organizer")));
        }

        [Fact]
        public void TheShareMenuAddsTheEventToThePhonesCalendar()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            phone.Do("tap Zone meeting 1.1");
            // The share toolbar item offers adding to the phone's calendar as one of its choices.
            Assert.Contains("[" + T("Event.Action.AddToCalendar") + "]", phone.Do("tap Toolbar_Share"));
            Assert.Contains("Phone: adds to the calendar: Zone meeting 1.1, ", phone.Do("answer " + T("Event.Action.AddToCalendar")));
            // The venue is expected at the end of the calendar line on screen, after the event's
            // name and time.
            Assert.Contains(", Restaurant Schwellenmätteli", phone.Screen);
        }

        [Fact]
        public void TheTicketOpensThePortalsTicketPageAndTheCodeShowsAsQr()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            // Signs in as a member whose registration for the charter night is expected to have a
            // ticket and a code.
            OpenCalendar(phone, portal, "beat");
            Until(phone, "tap 70th charter night", T("Event.Organizer"));
            Assert.Matches(@"Phone: browses https://localhost(:\d+)?/\?route=/tickets/\w+", phone.Do("tap " + T("Event.Ticket")));
            // The code is expected as a 500 by 500 QR image that reads the registration's code
            // text.
            Assert.Contains("QR_CODE image 500x500, reads: LB-CHARTER70-5003-BEAT-MUELLER-0000000000001", phone.Do("tap " + T("Event.Barcode")));
        }

        [Fact]
        public void AfterWithdrawingTheTicketIsUnknownAndNothingOpens()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "beat");
            Until(phone, "tap 70th charter night", T("Event.Organizer"));
            // Withdrawing is taken as done once the app icon's badge changes.
            Until(phone, "tap " + T("Event.Accessibility.Unregister"), "Phone: the app icon's badge");
            // The ticket is looked up again after withdrawing, so the tap is expected to give the
            // unknown-ticket toast instead of opening a page.
            var reply = Until(phone, "tap " + T("Event.Ticket"), "Phone: toast");
            Assert.Contains("Phone: toast \"" + T("Event.Error.TicketUnknown") + "\"", reply);
            Assert.DoesNotContain("Phone: browses", reply);
        }

        [Fact]
        public void CreatingAnEventWithATypedPlacePutsItInTheCalendar()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            var form = phone.Do("tap Toolbar_Add");
            // Add stays disabled until a title is typed. The calendar picker is fixed to the
            // member's club and disabled.
            Assert.Contains("[" + T("Action.Add") + "] (disabled)", form);
            Assert.Contains(T("CreateEvent.Field.Calendar") + ": <Lions Club Bern> v (disabled)", form);
            Assert.Contains("[" + T("Action.Add") + "]\n", phone.Do("type " + T("CreateEvent.Field.Title") + " = Club picnic"));
            // The event is one week ahead, with the start and end on the same day.
            string day = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd");
            phone.Do("pick " + T("CreateEvent.Field.StartDate") + " = " + day);
            phone.Do("pick " + T("CreateEvent.Field.EndDate") + " = " + day);
            phone.Do("pick " + T("CreateEvent.Field.StartTime") + " = 11:00");
            // Choosing the "other" place opens a prompt, and the answer becomes the event's place.
            Assert.Contains("-- prompt: " + T("CreateEvent.Field.Location.Other") + " --",
                phone.Do("pick " + T("CreateEvent.Field.Location") + " = 📍 " + T("CreateEvent.Field.Location.Other")));
            phone.Do("answer Gurten park");
            phone.Do("type " + T("CreateEvent.Field.Description") + " = Lunch in the park");
            var reply = phone.Do("tap " + T("Action.Add"));
            Assert.Contains("Phone: toast \"" + T("CreateEvent.Message.Success") + "\"", reply);
            var calendar = phone.Do("wait 1");
            Assert.Contains("Club picnic", calendar);
            var page = phone.Do("tap Club picnic");
            Assert.Contains("> Gurten park", page);
            // With no end time picked, the page is expected to show the end 90 minutes after the
            // 11:00 start.
            Assert.Contains("11:00 - 12:30", page);
            Assert.Contains("> Lunch in the park", page);
        }

        [Fact]
        public void AddWaitsForACalendarAndASameDayEventLastsAtLeastHalfAnHour()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            // Signs in as a user for whom no calendar is preselected, so the picker starts empty.
            OpenCalendar(phone, portal, "fritz");
            phone.Do("tap Toolbar_Add");
            var titled = phone.Do("type " + T("CreateEvent.Field.Title") + " = Council meeting");
            Assert.Contains(T("CreateEvent.Field.Calendar") + ": <> v\n", titled);
            // A title alone is not enough: Add stays disabled until a calendar is picked.
            Assert.Contains("[" + T("Action.Add") + "] (disabled)", titled);
            Assert.Contains("[" + T("Action.Add") + "]\n", phone.Do("pick " + T("CreateEvent.Field.Calendar") + " = MD 102"));
            // Picking 10:00 as the end time is expected to leave it at 12:30, not at the picked
            // time.
            Assert.Contains(T("CreateEvent.Field.EndTime") + ": <12:30> v", phone.Do("pick " + T("CreateEvent.Field.EndTime") + " = 10:00"));
        }

        [Fact]
        public void AnEmptyOtherPlaceClearsTheLocation()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            OpenCalendar(phone, portal, "anna");
            phone.Do("tap Toolbar_Add");
            phone.Do("pick " + T("CreateEvent.Field.Location") + " = 📍 " + T("CreateEvent.Field.Location.Other"));
            // Confirming the prompt with nothing typed must leave the place empty.
            Assert.Contains(T("CreateEvent.Field.Location") + ": <> v", phone.Do("answer OK"));
        }
    }
}
