// Participants, answer statistics, invitations and registrations of others (issue 9: C9-C15, Q3), driven through the phone stand-in.
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Every test starts its own portal, because inviting, marking absent and editing registrations
    /// change the portal's state. A shared portal would make counts such as five present depend on
    /// test order.
    /// </summary>
    public class ParticipantsTests
    {
        /// <summary>
        /// The event's title is tapped to open the event page and is also the event name placed in
        /// the invitation confirmations.
        /// </summary>
        const string Charter = "70th charter night";

        /// <summary>A phone signed in as a seed user (password NAME123), showing the charter night's event page.</summary>
        public static PhoneSession AtCharterNight(PortalServer portal, string user)
        {
            // The phone is returned undisposed. Each caller owns it and disposes it through using.
            var phone = new PhoneSession();
            phone.SignIn(portal, user);
            phone.Do("menu");
            phone.Do("open " + "Drawer.Calendar".Translate());
            // Fails early if tapping the title did not open the event page, so later failures
            // point at the right step.
            Assert.Contains(Charter, phone.Do("tap " + Charter));
            return phone;
        }

        /// <summary>
        /// Builds a tab heading from an attendance key and a count. For example, ("Present", 5)
        /// gives "== " plus the translated Present label plus " (5) ==".
        /// </summary>
        static string Tab(string key, int count) => "== " + ("Participants.Filter.Attendance." + key).Translate() + " (" + count + ") ==";
        /// <summary>
        /// Translates a key and fills its placeholders. For example, the invitation confirmation
        /// gets the person's name and the event title.
        /// </summary>
        static string Format(string key, params object[] args) => string.Format(key.Translate(), args);

        [Fact]
        public void ParticipantsShowTabsWithCountsSearchGroupingCommentsAndProfiles()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            // Five participants are present in the seed. After Beat Müller is marked absent, the
            // same tab shows four.
            Assert.Contains(Tab("Present", 5), phone.Do("tap " + "Event.Attendances".Translate()));
            // Screen is the current screen, read without another action. The guest is shown
            // together with the member who invited him.
            Assert.Contains("> Graf Peter · " + "Person.InvitedBy".Translate() + " Beat Müller", phone.Screen);
            // Tapping the comment icon shows the participant's comment as a toast.
            Assert.Contains("Phone: toast \"Looking forward to it\"", phone.Do("tap " + "Accessibility.Helper.Comment".Translate()));
            Assert.Contains(Tab("Unknown", 2), phone.Do("tap " + "Participants.Filter.Attendance.Unknown".Translate()));
            // Searching "limmat" narrows the Unknown tab from 2 to 1. It keeps the Zürich-Limmat
            // member and drops Keller Anna.
            var found = phone.Do("type = limmat");
            Assert.Contains(Tab("Unknown", 1), found);
            Assert.Contains("DG Schmid Gabriela Maria", found);
            Assert.DoesNotContain("Keller Anna", found);
            // Grouping lists participants under their club, with each club's count in its heading.
            var grouped = phone.Do("tap " + "Participants.Accessibility.GroupingInactive".Translate());
            Assert.Contains("Lions Club Zürich-Limmat (1)\n> DG Schmid Gabriela Maria", grouped);
            // Typing an empty value clears the search, so the Absent tab shows its full count of
            // two.
            phone.Do("type = ");
            Assert.Contains(Tab("Absent", 2), phone.Do("tap " + "Participants.Filter.Attendance.Absent".Translate()));
            phone.Do("tap " + "Participants.Filter.Attendance.Present".Translate());
            var profile = phone.Do("tap Weber Daniel");
            Assert.Contains("Daniel Weber", profile);
            // Another member's profile offers no edit-profile button, but it does offer an action
            // sheet to update that member's registration.
            Assert.DoesNotContain("[" + "Person.Action.EditProfile".Translate() + "]", profile);
            Assert.Contains("-- action sheet: " + "Event.Action.Title.UpdateRegistration".Translate(), profile);
        }

        [Fact]
        public void ARestrictedForeignMemberOffersTheDataExchangeSettings()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Attendances".Translate());
            phone.Do("tap " + "Participants.Filter.Attendance.Absent".Translate());
            // This member's profile is restricted, so an alert appears instead of the profile and
            // the name is not shown.
            var reply = phone.Do("tap Wagner Ines");
            Assert.Contains("-- alert: " + "Exchange.AccessRestricted.Title".Translate() + " --", reply);
            Assert.DoesNotContain("Ines Wagner", reply);
            // Answering Yes and then Cancel ends on the data exchange page, which is where the
            // restriction can be lifted.
            phone.Do("answer " + "Action.Yes".Translate());
            Assert.Contains("== " + "DataExchange.Title".Translate() + " ==", phone.Do("answer " + "Action.Cancel".Translate()));
        }

        [Fact]
        public void StatisticsHoldTheAnswerCountsPerOption()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Attendances".Translate());
            // Toolbar_Statistics is the name of the toolbar item, not translated text.
            var graph = phone.Do("tap Toolbar_Statistics");
            string persons = "Graph.Persons".Translate();
            // Each column is read as option, series, count and unit. For example, Fish has two Yes
            // answers.
            Assert.Contains("Fish · " + "Graph.Series.Yes".Translate() + " · 2 · " + persons, graph);
            Assert.Contains("Aperitif · " + "Graph.Series.Yes".Translate() + " · 3 · " + persons, graph);
            Assert.Contains("Bus transfer · " + "Graph.Series.No".Translate() + " · 1 · " + persons, graph);
            Assert.Contains("Dinner · " + "Graph.Series.Unknown".Translate() + " · 3 · " + persons, graph);
            // A count of 0 is no column.
            Assert.DoesNotContain("Aperitif · " + "Graph.Series.No".Translate() + " · ", graph);
        }

        [Fact]
        public void InvitingAMemberAddsThemToTheParticipants()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Attendances".Translate());
            phone.Do("tap Toolbar_Invite");
            // The invite toolbar item first offers a choice, and answering InviteMember opens the
            // member picker.
            Assert.Contains("== " + "Event.Action.InviteMember".Translate() + " ==", phone.Do("answer " + "Event.Action.InviteMember".Translate()));
            phone.Do("type = Frei");
            // Tapping a found member asks for confirmation, naming the member and the event.
            Assert.Contains(Format("Event.Action.Invitation.Confirmation", "Frei Elena", Charter), phone.Do("tap Frei Elena"));
            Assert.Contains("toast \"" + Format("Event.Action.Invitation.Success", "Frei Elena") + "\"", phone.Do("answer OK"));
            // After the portal accepts the invitation, the invited member appears on the Unknown
            // tab.
            Assert.Contains("> P Frei Elena · Leo Club Bern", phone.Do("tap " + "Participants.Filter.Attendance.Unknown".Translate()));
            // The log line shows that the portal received the invitation and answered it with
            // success.
            Assert.Contains("POST /?route=/events/102/members/invite -> 200", portal.Log);
        }

        /// <summary>
        /// When the portal refuses the invitation, the app shows a failure toast and the member
        /// picker stays open, so another member can be picked.
        /// </summary>
        [Fact]
        public void AnInvitationThePortalRefusesIsReportedAndThePickerStays()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Action.InviteAnotherPerson".Translate());
            phone.Do("answer " + "Event.Action.InviteMember".Translate());
            phone.Do("type = Müller");
            phone.Do("tap Müller Beat");
            var refused = phone.Do("answer OK");
            Assert.Contains("toast \"" + Format("Event.Action.Invitation.Failure", "Müller Beat") + "\"", refused);
            Assert.Contains("== " + "Event.Action.InviteMember".Translate() + " ==", refused);
        }

        [Fact]
        public void InvitingAGuestChecksTheFieldsAndTakesAContactFromTheAddressBook()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Action.InviteAnotherPerson".Translate());
            Assert.Contains("== " + "InviteGuest.Title".Translate() + " ==", phone.Do("answer " + "Event.Action.InviteGuest".Translate()));
            phone.Do("type " + "InviteGuest.FirstName".Translate() + " = Lisa");
            phone.Do("type " + "InviteGuest.Email".Translate() + " = lisa-at-mail");
            // Sending with only a first name and an invalid email lists three messages in one
            // alert: last name, email and message, in that order.
            Assert.Contains("-- alert: " + "Dialog.Error.Title".Translate() + " --\n" + "InviteGuest.Message.EnterLastName".Translate() + "\n"
                + "InviteGuest.Message.EnterEmail".Translate() + "\n" + "InviteGuest.Message.EnterMessage".Translate() + "\n[OK]", phone.Do("tap " + "InviteGuest.Send".Translate()));
            phone.Do("answer OK");
            // The address-book image asks the phone for a contact. The "contact" command supplies
            // one, and it fills in the last name and email.
            Assert.Contains("-- the phone asks: pick a contact", phone.Do("tap image Misc_AddressBook"));
            var filled = phone.Do("contact Lisa Brunner lisa.brunner@mail.example");
            Assert.Contains("InviteGuest.LastName".Translate() + ": <Brunner>", filled);
            Assert.Contains("InviteGuest.Email".Translate() + ": <lisa.brunner@mail.example>", filled);
            phone.Do("type " + "InviteGuest.Message".Translate() + " = Join us");
            var sent = phone.Do("tap " + "InviteGuest.Send".Translate());
            Assert.Contains("toast \"" + Format("Event.Action.Invitation.Success", "Lisa Brunner") + "\"", sent);
            Assert.Contains("> Lisa Brunner", sent);
            // The portal log records the mailed invitation with the typed message.
            Assert.Contains("Invitation mailed to lisa.brunner@mail.example: Join us", portal.Log);
        }

        [Fact]
        public void InvitingMyPartnerNamesThePartnerAndIsThenNoLongerOffered()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "beat");
            // Beat has a partner, so the sheet offers inviting the partner. Once Ruth is invited,
            // the choice disappears from the sheet.
            var sheet = phone.Do("tap " + "Event.Action.InviteAnotherPerson".Translate());
            Assert.Contains("[" + "Event.Action.InvitePartner".Translate() + "]", sheet);
            Assert.Contains(Format("Event.Action.Invitation.Confirmation", "Ruth", Charter), phone.Do("answer " + "Event.Action.InvitePartner".Translate()));
            var invited = phone.Do("answer OK");
            Assert.Contains("toast \"" + Format("Event.Action.Invitation.Success", "Ruth") + "\"", invited);
            Assert.Contains("> Ruth Müller", invited);
            Assert.DoesNotContain("Event.Action.InvitePartner".Translate(), phone.Do("tap " + "Event.Action.InviteAnotherPerson".Translate()));
        }

        [Fact]
        public void AReviewerReadsAnswersShowsTicketsAndMarksAParticipantAbsent()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.Attendances".Translate());
            // A reviewer is offered four actions in this order: ticket, answers, not attending and
            // cancel.
            var sheet = phone.Do("tap Müller Beat");
            Assert.Contains("[" + Format("Event.Action.ShowTicket", "Müller Beat") + "] [" + Format("Event.Action.ShowAnswers", "Müller Beat") + "] ["
                + Format("Event.Action.IsNotAttending", "Müller Beat") + "] [" + "Action.Cancel".Translate() + "]", sheet);
            var answers = phone.Do("answer " + Format("Event.Action.ShowAnswers", "Müller Beat"));
            Assert.Contains("== " + "Answers.Title".Translate() + " ==", answers);
            Assert.Contains("> Main course · Fish", answers);
            // An answer the reviewer cannot change is shown switched off and disabled.
            Assert.Contains("Bus transfer: (off) (disabled)", answers);
            // Two steps back return to the participants list, so Beat can be tapped again for the
            // next action.
            phone.Do("back");
            phone.Do("back");
            phone.Do("tap Müller Beat");
            Assert.Contains("Phone: browses https://", phone.Do("answer " + Format("Event.Action.ShowTicket", "Müller Beat")));
            phone.Do("back");
            phone.Do("tap Müller Beat");
            // Marking Beat absent lowers the Present count from 5 to 4 and moves him to the Absent
            // tab.
            Assert.Contains(Tab("Present", 4), phone.Do("answer " + Format("Event.Action.IsNotAttending", "Müller Beat")));
            Assert.Contains("RC Müller Beat", phone.Do("tap " + "Participants.Filter.Attendance.Absent".Translate()));
        }

        [Fact]
        public void AMemberWhoIsNotAReviewerIsOnlyOfferedTheAnswers()
        {
            using var portal = new PortalServer();
            // Carla is not a reviewer, so she only gets the answers and cancel, with no attendance
            // action.
            using var phone = AtCharterNight(portal, "carla");
            phone.Do("tap " + "Event.Attendances".Translate());
            var sheet = phone.Do("tap Huber Fritz");
            Assert.Contains("[" + Format("Event.Action.ShowAnswers", "Huber Fritz") + "] [" + "Action.Cancel".Translate() + "]", sheet);
            Assert.DoesNotContain(Format("Event.Action.IsNotAttending", "Huber Fritz"), sheet);
        }

        /// <summary>
        /// Beat invited the guest Peter Graf, so tapping the guest opens his registration answers.
        /// </summary>
        [Fact]
        public void EditingAGuestsRegistrationIsSavedByThePortal()
        {
            using var portal = new PortalServer();
            using var phone = AtCharterNight(portal, "beat");
            string attending = Format("Event.Action.IsAttending", "Peter Graf");
            var answers = phone.Do("tap Peter Graf");
            Assert.Contains(attending + ": (on)", answers);
            Assert.Contains("> Main course · Meat", answers);
            phone.Do("tap Main course");
            phone.Do("toggle Vegetarian");
            // Save keeps the changed main course. The Dinner toggle is changed after Save, yet it
            // is still on when the registration is reopened.
            phone.Do("tap " + "Action.Save".Translate());
            phone.Do("toggle Dinner");
            phone.Do("back");
            var again = phone.Do("tap Peter Graf");
            Assert.Contains("> Main course · Vegetarian", again);
            Assert.Contains("Dinner: (on)", again);
            // Switching attendance off removes the ticket row from the registration page, and the
            // off state is still there after reopening.
            Assert.DoesNotContain("> " + "Event.Ticket".Translate() + "\n", phone.Do("toggle " + attending));
            phone.Do("back");
            Assert.Contains(attending + ": (off)", phone.Do("tap Peter Graf"));
        }
    }
}
