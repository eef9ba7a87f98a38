// Dashboard, inbox, shortcuts and news jobs (issue 7, D1-D3 and N1-N3), each on a portal with fresh seed state.
using System;
using AppTests.Harness;
using Localization;
using Xunit;

namespace AppTests
{
    public class DashboardTests
    {
        /// <summary>
        /// Upper-cases the translated header with the current culture and adds a newline, so a
        /// match must end the header's line and "News" cannot match inside a longer heading.
        /// </summary>
        static string Section(string key) => key.Translate().ToUpper() + "\n";

        /// <summary>Signs anna in and returns the dashboard.</summary>
        static string Dashboard(PhoneSession phone, PortalServer portal)
        {
            // Signs in as the default seed user and then opens the dashboard from the drawer,
            // returning that screen's text as the reply.
            phone.SignIn(portal, "anna");
            return phone.Do("open " + "Drawer.Dashboard".Translate());
        }

        /// <summary>
        /// Passes only if every part occurs in the text in the given order without overlap: each
        /// search starts just after the previous match, so "A\nB\n" passes for ("A", "B") but fails
        /// for ("B", "A").
        /// </summary>
        static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (var part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "\"" + part + "\" not found in order in:\n" + text);
                at = found + part.Length;
            }
        }

        [Fact]
        public void TheDashboardShowsInboxClubEventsShortcutsAndNewsAndOpensTheirPages()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var dashboard = Dashboard(phone, portal);
            // Checks the inbox item, the club, the events grouped under today, tomorrow and soon,
            // and the news source row in this order; for the soon event and the news row only the
            // start of the line is matched, so whatever follows is not checked.
            InOrder(dashboard, Section("Dashboard.Group.Inbox"), "> " + "Inbox.Confirm.Short.privateEmail".Translate(),
                Section("Dashboard.Group.MyClub"), "> Lions Club Bern\n", Section("Event.Date.Today"), "> Monthly meeting · 19:00, Hotel Bellevue\n",
                Section("Event.Date.Tomorrow"), "> 70th charter night · 18:30, Kornhauskeller\n",
                Section("Event.Date.Soon"), "> Zone meeting 1.1 · ", Section("Dashboard.Group.News"), "> " + "Dashboard.NewsAutoSource".Translate());
            // The shortcuts header is only required to be present, not placed among the other
            // sections.
            Assert.Contains(Section("Dashboard.Group.Shortcuts"), dashboard);

            // A tap's reply is the page it opened, headed by its title between "==" marks.
            Assert.Contains("< == Lions Club Bern ==", phone.Do("tap Lions Club Bern"));
            // Each tap leaves the dashboard, so it is opened again before the next row is tapped.
            phone.Do("open " + "Drawer.Dashboard".Translate());
            var eventPage = phone.Do("tap Monthly meeting");
            Assert.Contains("< == ", eventPage);
            Assert.Contains("Club meeting with a talk on the new youth programme.", eventPage);
            phone.Do("open " + "Drawer.Dashboard".Translate());
            // The row for automatically chosen news sources leads to the news subscription page.
            Assert.Contains("< == " + "NewsSubscription.Title".Translate() + " ==", phone.Do("tap " + "Dashboard.NewsAutoSource".Translate()));
        }

        [Fact]
        public void TheInboxSendsOnlyASixCharacterCodeAndTheRightCodeRemovesTheRequest()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            Dashboard(phone, portal);
            // Both commands are kept as strings because the item is tapped and a code typed three
            // times below.
            string item = "tap " + "Inbox.Confirm.Short.privateEmail".Translate(), code = "type " + "Inbox.Confirm.CodeHint".Translate() + " = ";
            Assert.Contains(string.Format("Inbox.Confirm.Dialog.privateEmail".Translate(), "anna.keller@private.example"), phone.Do(item));
            // Five digits: confirming must not reach the portal, which the log check below proves
            // by finding no inbox POST at all.
            phone.Do(code + "24681");
            phone.Do("tap " + "Action.Confirm".Translate());
            Assert.DoesNotContain("POST /?route=/inbox/", portal.Log);
            phone.Do(item);
            // A six-digit code that is sent (the log shows the POST answered with 200) but leaves
            // the inbox section on the dashboard.
            phone.Do(code + "135790");
            Assert.Contains(Section("Dashboard.Group.Inbox"), phone.Do("tap " + "Action.Confirm".Translate()));
            Assert.Contains("POST /?route=/inbox/701 -> 200", portal.Log);
            phone.Do(item);
            // This code empties the inbox, so the section header disappears from the reply.
            phone.Do(code + "246810");
            Assert.DoesNotContain(Section("Dashboard.Group.Inbox"), phone.Do("tap " + "Action.Confirm".Translate()));

            // The restart keeps the data folder, so the dashboard still shows the club while the
            // confirmed request stays gone.
            phone.Restart();
            Assert.Contains("> Lions Club Bern\n", phone.Screen);
            Assert.DoesNotContain(Section("Dashboard.Group.Inbox"), phone.Screen);
        }

        [Fact]
        public void DismissingAnInboxRequestRemovesIt()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            Dashboard(phone, portal);
            phone.Do("tap " + "Inbox.Confirm.Short.privateEmail".Translate());
            Assert.DoesNotContain(Section("Dashboard.Group.Inbox"), phone.Do("tap " + "Action.Dismiss".Translate()));
            // Dismissing removes the same request 701 that the code tests confirm, here with a
            // DELETE.
            Assert.Contains("DELETE /?route=/inbox/701 -> 200", portal.Log);
        }

        [Fact]
        public void OnlyExternalShortcutsShowAndATileBrowsesItsUrl()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var dashboard = Dashboard(phone, portal);
            // Only the shortcut tiles listed here are expected, in this order, while the intranet
            // one must be absent from the whole dashboard.
            InOrder(dashboard, Section("Dashboard.Group.Shortcuts"), "Lions shop\n", "Foundation\n");
            Assert.DoesNotContain("Intranet", dashboard);
            // The tile is tapped by its accessibility label, and the reply shows the phone being
            // asked to browse the tile's address.
            Assert.Contains("Phone: browses https://shop.md102.example/",
                phone.Do("tap " + string.Format("TVShortcutsCell.Accessibility.OpenShortcut".Translate(), "Lions shop")));
        }

        [Fact]
        public void NewsCardsShowTitleAuthorAndDateAndOpenTheArticle()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            var dashboard = Dashboard(phone, portal);
            // Each news card reads title, author and a date, separated by " · "; only the text up
            // to the date is matched, so the date itself is not checked.
            InOrder(dashboard, Section("Dashboard.Group.News"), "> " + "Application.NewVersion.Installed".Translate() + " · RenveVan · ",
                "> Global service week · Lions Clubs International · ", "> Council meeting in Olten · Fritz Huber · ");
            var article = phone.Do("tap Council meeting in Olten");
            Assert.Contains("< == Council meeting in Olten ==", article);
            // The article page embeds the article's web page rather than showing its text.
            Assert.Contains("web page https://www.md102.example/news/council", article);
        }

        [Fact]
        public void SharingAnArticleSucceedsOnceAndThenAnswersAlreadyShared()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            Dashboard(phone, portal);
            phone.Do("tap Global service week");
            string share = "answer " + string.Format("NewsArticle.Action.Share".Translate(), "Lions Club Bern");
            // Substring(7) drops the seven characters of "answer ", so the check finds the share
            // choice offered in brackets on the prompt.
            Assert.Contains("[" + share.Substring(7) + "]", phone.Do("tap Toolbar_Share"));
            Assert.Contains(string.Format("NewsArticle.Message.Success".Translate(), "Lions Club Bern"), phone.Do(share));
            // The success alert is closed before sharing again.
            phone.Do("answer OK");
            phone.Do("tap Toolbar_Share");
            // The second share of the same article to the same club answers with an error instead
            // of a second success.
            Assert.Contains(string.Format("NewsArticle.Error.AlreadyShared".Translate(), "Lions Club Bern"), phone.Do(share));
        }

        [Fact]
        public void NewsSourcesAreRemovedAndAddedAndTheDashboardNewsFollow()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            Dashboard(phone, portal);
            phone.Do("open " + "Drawer.Settings".Translate());
            phone.Do("back");
            Assert.Contains("> Lions Clubs International\n", phone.Do("tap " + "Settings.News".Translate()));
            // Swiping reveals the row's delete action, which is tapped by its identifier on the
            // next line.
            phone.Do("swipe Lions Clubs International");
            Assert.DoesNotContain("> Lions Clubs International\n", phone.Do("tap Actions_Delete_40"));
            // The add button opens the list of available sources, which again offers the removed
            // source but not the club already subscribed.
            var sources = phone.Do("tap Toolbar_Add");
            Assert.Contains("< == " + "NewsSources.Title".Translate() + " ==", sources);
            Assert.Contains("> Lions Clubs International\n", sources);
            Assert.DoesNotContain("> Lions Club Bern\n", sources);
            // Tapping a source adds it, and going back shows it in the subscribed list.
            phone.Do("tap Lions Club Zürich-Limmat");
            Assert.Contains("> Lions Club Zürich-Limmat\n", phone.Do("back"));

            // The dashboard news follow the edited list: the added club's news appear, the removed
            // source's news and the automatic row are gone.
            var dashboard = phone.Do("open " + "Drawer.Dashboard".Translate());
            Assert.Contains("> Zürich-Limmat supports the food bank · ", dashboard);
            Assert.DoesNotContain("Global service week", dashboard);
            Assert.DoesNotContain("Dashboard.NewsAutoSource".Translate(), dashboard);
            // After a restart on the same data folder the settings still show the edited source
            // list.
            phone.Restart();
            phone.Do("open " + "Drawer.Settings".Translate());
            var saved = phone.Do("tap " + "Settings.News".Translate());
            Assert.Contains("> Lions Club Zürich-Limmat\n", saved);
            Assert.DoesNotContain("Lions Clubs International", saved);
        }

        [Fact]
        public void RemovingTheLastNewsSourceBringsBackTheSourcesChosenForMe()
        {
            using var portal = new PortalServer();
            using var phone = new PhoneSession();
            Dashboard(phone, portal);
            phone.Do("open " + "Drawer.Settings".Translate());
            phone.Do("back");
            phone.Do("tap " + "Settings.News".Translate());
            // All four sources of the starting list are deleted one after another.
            string[] sources = { "MD 102", "District 102 West", "Lions Club Bern", "Lions Clubs International" };
            foreach (var source in sources)
            {
                phone.Do("swipe " + source);
                phone.Do("tap Actions_Delete_40");
            }
            // Once the last source is removed, the same four come back in this order as the
            // automatically chosen sources.
            InOrder(phone.Screen, Array.ConvertAll(sources, x => "> " + x + "\n"));
            // With the automatic choice restored, the dashboard shows its automatic source row
            // again.
            Assert.Contains("> " + "Dashboard.NewsAutoSource".Translate(), phone.Do("open " + "Drawer.Dashboard".Translate()));
        }
    }
}
