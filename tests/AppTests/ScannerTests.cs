// Scanning tickets (issue 10: T1-T3, Q4): the phone's scanner shows the app's ScannerOverlay and hands it the codes typed.
using System.Text.RegularExpressions;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Each test starts its own portal, so a ticket scanned in one test counts as unscanned in the
    /// next.
    /// </summary>
    public class ScannerTests
    {
        /// <summary>
        /// A valid ticket in the seed. Its variants below, a cut-off code, a changed prefix and a
        /// 40-character prefix, test the format check.
        /// </summary>
        const string Beat = "LB-CHARTER70-5003-BEAT-MUELLER-0000000000001";

        /// <summary>
        /// Counts the confirm requests in the portal log. The backslash makes the "?" in the route
        /// a literal character.
        /// </summary>
        static int Confirms(PortalServer portal) => Regex.Matches(portal.Log, "POST /\\?route=/events/confirm").Count;

        [Fact]
        public void ScanningForAnEventConfirmsATicketOnceThenSaysWhoScannedIt()
        {
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "anna");
            Assert.Contains("Scanner.Message.Default".Translate(), phone.Do("tap " + "Event.ScanQrCode".Translate()));
            var valid = phone.Do("scan " + Beat);
            // A first valid scan plays the success sound and shows the holder above the success
            // message.
            Assert.Contains("Phone: plays the success sound", valid);
            Assert.Contains("RC Beat Müller\n—\n" + "Scanner.Message.Success".Translate(), valid);
            // A second scan of the same ticket vibrates. It is compared only with the 409 message
            // up to its {1} placeholder, filled with the name of the person who scanned first.
            var again = phone.Do("scan " + Beat);
            Assert.Contains("Phone: vibrates", again);
            string scanned = "Barcode.Error.409".Translate();
            Assert.Contains(string.Format(scanned.Substring(0, scanned.IndexOf("{1}")), "Anna Keller"), again);
            // Codes the portal rejects show the translated message for the status the portal
            // returns.
            Assert.Contains("Barcode.Error.400".Translate(), phone.Do("scan LB-NOT-A-TICKET-OF-THIS-PORTAL-000000000000000"));
            Assert.Contains("Barcode.Error.423".Translate(), phone.Do("scan LB-CHARTER70-5005-DANIEL-WEBER-00000000000003"));
        }

        [Fact]
        public void CodesFailingTheFormatCheckAreNotSent()
        {
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "anna");
            phone.Do("tap " + "Event.ScanQrCode".Translate());
            // The count is taken before scanning, so only confirm requests caused by these scans
            // can change it.
            int before = Confirms(portal);
            // None of the three malformed codes reaches the portal or vibrates, and the scanner
            // keeps its default message.
            Assert.DoesNotContain("Phone: vibrates", phone.Do("scan LB-CHARTER70-5003"));
            phone.Do("scan XX" + Beat.Substring(2));
            phone.Do("scan " + Beat.Substring(0, 40));
            Assert.Equal(before, Confirms(portal));
            Assert.Contains("Scanner.Message.Default".Translate(), phone.Screen);
        }

        [Fact]
        public void TheEventScannerShowsADelegatesTicket()
        {
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "fritz");
            // Going back from the charter night returns to the calendar, where the convention is
            // opened instead.
            phone.Do("back");
            phone.Do("tap MD convention");
            phone.Do("tap " + "Event.ScanQrCode".Translate());
            var delegateTicket = phone.Do("scan LB-MDCONV-5011-FRITZ-HUBER-DELEGATE-0000000006");
            Assert.Contains("CC Fritz Huber\n—\n" + "Barcode.Message.Delegate".Translate(), delegateTicket);
        }

        [Fact]
        public void TheMenuScannerChecksTicketsWithoutAnEvent()
        {
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "anna");
            phone.Do("menu");
            Assert.Contains("Scanner.Message.Default".Translate(), phone.Do("open " + "Drawer.BarcodeScanner".Translate()));
            // The scanner opened from the menu checks tickets without an event. It accepts the
            // charter guest's ticket and rejects the delegate's ticket with the 403 message.
            Assert.Contains("Scanner.Message.Success".Translate(), phone.Do("scan LB-CHARTER70-5004-PETER-GRAF-GUEST-00000000002"));
            Assert.Contains("Barcode.Error.403".Translate(), phone.Do("scan LB-MDCONV-5011-FRITZ-HUBER-DELEGATE-0000000006"));
        }

        [Fact]
        public void TheMenuHasNoScannerForAMemberWhoReviewsNoTickets()
        {
            // Carla reviews no tickets, so the menu shows the calendar but no scanner entry.
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "carla");
            var menu = phone.Do("menu");
            Assert.Contains("Drawer.Calendar".Translate(), menu);
            Assert.DoesNotContain("Drawer.BarcodeScanner".Translate(), menu);
        }

        [Fact]
        public void AnExternalScannerTypesTheCodeThatIsSentAfterThePause()
        {
            using var portal = new PortalServer();
            using var phone = ParticipantsTests.AtCharterNight(portal, "anna");
            phone.Do("menu");
            phone.Do("open " + "Drawer.Settings".Translate());
            Assert.Contains("Settings.Application.EnableExternalScanner".Translate() + ": (on)", phone.Do("toggle " + "Settings.Application.EnableExternalScanner".Translate()));
            phone.Do("menu");
            phone.Do("open " + "Drawer.BarcodeScanner".Translate());
            // The external scanner types the code into the field. After the 2.5-second wait the
            // code has been sent, the holder is shown and the field is empty again.
            Assert.Contains(": <" + Beat + ">", phone.Do("type = " + Beat));
            var read = phone.Do("wait 2.5");
            Assert.Contains("RC Beat Müller\n—\n" + "Scanner.Message.Success".Translate(), read);
            Assert.Contains(": <>", read);
        }
    }
}
