/*
 * Builds the dashboard as one table view whose sections (club, inbox, shortcuts, today, tomorrow
 * and soon events, news) are created, refilled and removed at runtime. View model completion
 * events rebuild the club, news and inbox sections. MessagingCenter messages subscribed in
 * OnAppearing handle login, logout, shortcut refreshes and calendar event updates. Club and inbox
 * sections go in at the top of the table, while event and shortcut sections go just before the
 * news section through InsertBeforeSection.
 */
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels;
using GarbeRex.Controls.TableView;
using GarbeRex.ValueConverters;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static GarbeRex.ValueConverters.EventToStatusConverter;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : OrientationAwareContentPage
    {
        // Table views
        TVTableSection clubSection;
        /// <summary>
        /// Each section field is kept null while its section is not in tableView, and every handler
        /// tests it to choose between creating, clearing or removing the section.
        /// </summary>
        TVTableSection eventsTodaySection;
        TVTableSection eventsTomorrowSection;
        TVTableSection eventsSoonSection;
        TVTableSection inboxSection;
        TVTableSection shortcutsSection;
        TVTableSection newsSection;

        /// <summary>
        /// Set once in the constructor and reassigned as BindingContext on every appearance.
        /// </summary>
        public DashboardViewModel ViewModel { get; private set; }

        public DashboardPage()
        {
            InitializeComponent();

            // The view model handlers are attached in the constructor, so each page instance adds
            // them only once, unlike the MessagingCenter subscriptions, which are renewed on each
            // appearance.
            ViewModel = DashboardViewModel.GetInstance(App.PhoneFeatureService, App.Service);
            ViewModel.Error += (s, e) =>
            {
                // The alert task is not awaited, so the handler returns at once; the dialog shows
                // the exception's own message.
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };
            ViewModel.LoadMemberCompleted += OnLoadMemberCompleted;
            ViewModel.LoadNewsCompleted += OnLoadNewsCompleted;
            ViewModel.LoadInboxCompleted += OnLoadInboxCompleted;

            // If user is authenticated, trigger load of news, member and inbox
            if (ViewModel.IsAuthenticated)
            {
                // None of the three handlers reads its sender or args, so calling them with nulls
                // builds the sections from the data the view model already holds.
                // OnLoadMemberCompleted reads ViewModel.Member.Club, so Member must already be set
                // here.
                OnLoadMemberCompleted(null, null);
                OnLoadNewsCompleted(null, null);
                OnLoadInboxCompleted(null, null);
            }

            // Tapping the news source message navigates to the news subscription settings route.
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) => Shell.Current.GoToAsync("//settings/news-subscription");
            uxNewsAutoSourceMessage.GestureRecognizers.Add(gesture);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = ViewModel;

            // Unsubscribe, before subscribing, because of repeated shell navigation
            MessagingCenter.Unsubscribe<AppShell, string>(this, "FEATURES_UNLOCKED");
            MessagingCenter.Unsubscribe<AppShell, Shortcut[]>(this, "REFRESH_SHORTCUTS");
            MessagingCenter.Unsubscribe<Page>(this, "NEWS_SUBSCRIPTION_UPDATED");
            MessagingCenter.Unsubscribe<AbstractViewModel>(this, "EVENTS_UPDATING");
            MessagingCenter.Unsubscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_TODAY");
            MessagingCenter.Unsubscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_TOMORROW");
            MessagingCenter.Unsubscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_SOON");
            MessagingCenter.Unsubscribe<Page>(this, "REFRESH_INBOX");
            // The nine unsubscribes match the nine subscriptions below one to one, with the same
            // type arguments, so a new subscription needs its matching unsubscribe here as well.
            MessagingCenter.Unsubscribe<AppShell>(this, "FEATURES_LOCKED");

            // Global shell event for detecting logout action: the club and inbox sections go, so
            // the next member's sign-in builds them anew
            MessagingCenter.Subscribe<AppShell>(this, "FEATURES_LOCKED", (sender) =>
            {
                // Only the club and inbox sections are dropped here; the event, shortcut and news
                // sections stay in the table.
                ViewModel.IsAuthenticated = false;
                if (clubSection != null)
                {
                    tableView.Children.Remove(clubSection);
                    clubSection = null;
                }
                if (inboxSection != null)
                {
                    tableView.Children.Remove(inboxSection);
                    inboxSection = null;
                }
            });

            // Login event
            MessagingCenter.Subscribe<AppShell, string>(this, "FEATURES_UNLOCKED", (sender, username) =>
            {
                // On Android the authenticated state flips at once and the loads run from a
                // one-shot 50 ms timer. On other platforms it stays false until
                // OnLoadMemberCompleted sets it.
                if(Device.RuntimePlatform == Device.Android)
                {
                    ViewModel.IsAuthenticated = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
                    {
                        ViewModel.LoadMemberData(username);
                        ViewModel.LoadNews(false);
                        // Returning false tells Device.StartTimer not to repeat the callback.
                        return false;
                    });
                }
                else
                {
                    // Wait for all member data before changing authenticated state
                    ViewModel.LoadMemberData(username);
                    ViewModel.LoadNews(false);
                }
            });
            MessagingCenter.Subscribe<AppShell, Shortcut[]>(this, "REFRESH_SHORTCUTS", (sender, shortcuts) => CreateShortcuts(shortcuts));
            MessagingCenter.Subscribe<Page>(this, "NEWS_SUBSCRIPTION_UPDATED", (sender) => ViewModel.LoadNews(false));

            // Dropping all three event sections lets the EVENT_* messages that follow rebuild them
            // from scratch, so events that are no longer reported disappear.
            MessagingCenter.Subscribe<AbstractViewModel>(this, "EVENTS_UPDATING", (sender) =>
            {
                if (eventsTodaySection != null)
                {
                    tableView.Children.Remove(eventsTodaySection);
                    eventsTodaySection = null;
                }
                if (eventsTomorrowSection != null)
                {
                    tableView.Children.Remove(eventsTomorrowSection);
                    eventsTomorrowSection = null;
                }
                if (eventsSoonSection != null)
                {
                    tableView.Children.Remove(eventsSoonSection);
                    eventsSoonSection = null;
                }
            });
            MessagingCenter.Subscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_TODAY", (sender, e) =>
            {
                // The today section is created on its first event and placed before the news
                // section, or at the end of the table when there is no news section.
                if (eventsTodaySection == null)
                {
                    eventsTodaySection = new TVTableSection(true)
                    {
                        Title = Localization.Localize.Translate("Event.Date.Today")
                    };
                    InsertBeforeSection(newsSection, eventsTodaySection);
                }
                AddOrUpdateEventCell(eventsTodaySection, e);
            });
            MessagingCenter.Subscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_TOMORROW", (sender, e) =>
            {
                if (eventsTomorrowSection == null)
                {
                    eventsTomorrowSection = new TVTableSection(true)
                    {
                        Title = Localization.Localize.Translate("Event.Date.Tomorrow")
                    };
                    InsertBeforeSection(newsSection, eventsTomorrowSection);
                }
                AddOrUpdateEventCell(eventsTomorrowSection, e);
            });
            MessagingCenter.Subscribe<AbstractViewModel, CalendarEvent>(this, "EVENT_SOON", (sender, e) =>
            {
                if (eventsSoonSection == null)
                {
                    eventsSoonSection = new TVTableSection(true)
                    {
                        Title = Localization.Localize.Translate("Event.Date.Soon")
                    };
                    InsertBeforeSection(newsSection, eventsSoonSection);
                }
                // Only the soon section passes showDate, so its cells show the event date while
                // the other two sections show the time or the all-day label.
                AddOrUpdateEventCell(eventsSoonSection, e, true);
            });

            MessagingCenter.Subscribe<Page>(this, "REFRESH_INBOX", (sender) => ViewModel.LoadInbox());

            // The ping is sent after every subscription is in place, so event messages sent in
            // reply can reach the handlers above.
            MessagingCenter.Send<object>(this, "PING_EVENTS");
        }

        protected override void OnOrientationChange(DeviceOrientation orientation)
        {
            // Both portrait orientations count. On iOS tablets the page is always treated as
            // portrait, so the banner stays visible there.
            var isPortrait = orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown;
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet) isPortrait = true;
            uxBanner.IsVisible = isPortrait;
        }

        protected void OnLoadMemberCompleted(object sender, EventArgs e)
        {
            // The club section is built once a sign-in. Later member loads just refresh
            // App.CurrentMember and the state.
            if (ViewModel.Member.Club != null && clubSection == null)
            {
                clubSection = new TVTableSection(true)
                {
                    Title = Localization.Localize.Translate("Dashboard.Group.MyClub")
                };
                // Index 0 puts the club at the top. A later inbox section is also inserted at 0,
                // so it ends up above the club.
                tableView.Children.Insert(0, clubSection);

                // The converter turns the club type into an image file name. If the result is not
                // a string, the as cast yields null.
                var clubImageName = new EntityTypeToImageConverter().Convert(ViewModel.Member.Club.Type, null, null, null);
                var clubImageSource = ImageSource.FromFile(clubImageName as string);
                var item = new TVImageCell
                {
                    Text = ViewModel.Member.Club.FullName,
                    ImageSource = clubImageSource,
                    Command = new Command(() => LBDispatcher.GetInstance().ShowClub(ViewModel.Member.Club))
                };
                clubSection.Add(item);

                // Insert (even before club information is loaded) so that new items get added above
                if (newsSection == null)
                {
                    // When this creates the news section, it exists even with no articles, so the
                    // event and shortcut sections have an anchor to insert before.
                    // OnLoadNewsCompleted removes it again if the news list is empty.
                    newsSection = new TVTableSection(false)
                    {
                        Title = Localization.Localize.Translate("Dashboard.Group.News")
                    };
                    tableView.Children.Add(newsSection);
                }

                // As soon as we have a club number, we can go ahead and trigger load of inbox
                ViewModel.LoadInbox();
            }

            // This and the following steps run on every member load, whether or not the club
            // section was just built.
            App.CurrentMember = ViewModel.Member;

            MessagingCenter.Send<object>(this, "MEMBER_LOADED");

            // Set last, so on non-Android platforms the page counts as authenticated only after
            // the member data has arrived.
            ViewModel.IsAuthenticated = true;
        }

        protected void OnLoadNewsCompleted(object sender, EventArgs e)
        {
            // An existing section is cleared and refilled in place, keeping its position. A
            // missing one is created only when there is news to show.
            if (newsSection == null)
            {
                if (ViewModel.News.Count > 0)
                {
                    newsSection = new TVTableSection(false)
                    {
                        Title = Localization.Localize.Translate("Dashboard.Group.News")
                    };
                    tableView.Children.Add(newsSection);
                }
            }
            else
            {
                newsSection.Clear();
            }

            if (ViewModel.News.Count == 0)
            {
                // If the section never existed, newsSection is already null here and the Remove
                // call has nothing to remove.
                tableView.Children.Remove(newsSection);
                newsSection = null;
            }
            else
            {
                // The column index runs over all articles. On tablets each even index opens a new
                // two-column grid: five articles give grids holding 0 and 1, 2 and 3, and then 4
                // alone in column 0. On phones each article is added straight to the section and
                // the counter goes unused.
                var column = 0;

                // Grid for placing news in two columns
                Grid columnGrid = new Grid();
                var gridSpacing = 5;

                foreach (var article in ViewModel.News)
                {
                    if (Device.Idiom == TargetIdiom.Tablet && column % 2 == 0)
                    {
                        var grid = new Grid
                        {
                            ColumnSpacing = gridSpacing
                        };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        columnGrid = grid;

                        newsSection.Add(columnGrid);
                    }
                    var articleElement = new Views.News.NewsArticleElement(article);

                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        articleElement.SetValue(Grid.ColumnProperty, column % 2);
                        columnGrid.Children.Add(articleElement);
                    }
                    else
                    {
                        newsSection.Add(articleElement);
                    }

                    column += 1;
                }
                // Runs only when at least one article is shown.
                ViewModel.CheckIsCustomNewsSubscription();
            }
        }

        protected void OnLoadInboxCompleted(object sender, EventArgs e)
        {
            // Same pattern as the news section: refill in place, or create only when there are
            // items, inserted at the top above the club section.
            if (inboxSection == null)
            {
                if (ViewModel.InboxItems.Count > 0)
                {
                    inboxSection = new TVTableSection(true)
                    {
                        Title = Localization.Localize.Translate("Dashboard.Group.Inbox")
                    };
                    tableView.Children.Insert(0, inboxSection);
                }
            }
            else
            {
                inboxSection.Clear();
            }
            foreach (var inboxItem in ViewModel.InboxItems)
            {
                // Confirm code item
                if (inboxItem.Type.Equals("CONFIRM"))
                {
                    var cell = new TVImageCell
                    {
                        Text = Localization.Localize.Translate("Inbox.Confirm.Short." + inboxItem.Field),
                        ImageSource = ImageSource.FromFile("Inbox_TypeConfirm"),
                        Command = new Command((obj) => ConfirmPendingOperation(inboxItem))
                    };
                    inboxSection.Add(cell);
                }
            }

            // Reached with a null section only when there were no items and no section existed
            // before.
            if (inboxSection == null)
                return;

            if (inboxSection.Count > 0)
            {
                // Alert user if not busy
                App.PhoneFeatureService.PlaySystemSound(true);
            }
            else
            {
                tableView.Children.Remove(inboxSection);
                inboxSection = null;
            }
        }

        private void Authenticate_Clicked(object sender, EventArgs e)
        {
            Shell.Current.GoToAsync("//settings/login");
        }

        /// <summary>
        /// Existing cells are matched by their "EVENT-{Id}" ClassId. A match only has its image
        /// replaced, when the image source's string form differs, so changes to the title or detail
        /// of an event already shown do not appear. The new cell is built up front and is discarded
        /// when a match is found.
        /// </summary>
        private void AddOrUpdateEventCell(TVTableSection section, CalendarEvent calendarEvent, bool showDate = false)
        {
            var cell = CreateEventImageCell(calendarEvent, showDate);

            // If event already exist in target section, update relevant properties
            // (Source image is the one that's altered on a change)
            foreach (View view in section.Items)
            {
                if (view.ClassId != null && view.ClassId.Equals(cell.ClassId))
                {
                    if (!cell.ImageSource.ToString().Equals((view as TVImageCell).ImageSource.ToString()))
                        (view as TVImageCell).ImageSource = cell.ImageSource;
                    return;
                }
            }
            // Not already added to section, add new 
            section.Add(cell);
        }

        private TVImageCell CreateEventImageCell(CalendarEvent calendarEvent, bool showDate = false)
        {
            // The detail is the short date when showDate is set, or else the all-day label or the
            // start time in the culture's short time pattern. A non-empty location name is
            // appended, giving for example "14:30, Main Hall". Location itself must not be null.
            string detail = showDate ? calendarEvent.DateShort : (calendarEvent.AllDay ? Localization.Localize.Translate("Event.Date.AllDay")
                : calendarEvent.StartDate.ToString("t"));
            if (!string.IsNullOrEmpty(calendarEvent.Location.Name))
            {
                detail += ", " + calendarEvent.Location.Name;
            }

            var statusConverter = new EventToStatusConverter();
            // The status converter maps the event to an image file path, which is what
            // AddOrUpdateEventCell compares on updates.
            string statusImagePath = (string)statusConverter.Convert(calendarEvent, typeof(ImageSource), null, null);

            return new TVImageCell
            {
                Text = calendarEvent.Title,
                Detail = detail,
                ImageSource = ImageSource.FromFile(statusImagePath),
                Command = new Command((obj) => LBDispatcher.GetInstance().ShowPersonalEvent(calendarEvent)),
                ClassId = $"EVENT-{calendarEvent.Id}"
            };
        }

        private void InsertBeforeSection(TVTableSection section, TVTableSection newSection)
        {
            // The search runs from the end. If the anchor section is null or not found, index
            // stays at Count and the new section is appended. Example: with children [inbox, club,
            // news], news is found at 2, giving [inbox, club, new, news].
            int index = tableView.Children.Count;
            for (int i = index - 1; i >= 0; i--)
            {
                if (tableView.Children[i] == section)
                {
                    index = i;
                    break;
                }
            }
            tableView.Children.Insert(index, newSection);
        }

        private void ConfirmPendingOperation(InboxOperationItem operation)
        {
            var content = new StackLayout
            {
                Padding = new Thickness(10)
            };
            content.Children.Add(new Label
            {
                Text = string.Format(Localization.Localize.Translate("Inbox.Confirm.Dialog." + operation.Field), operation.Value)
            });

            // The TextChanged handler keeps this captured variable current, so the accept command
            // sends whatever the editor holds when Confirm is tapped: at most six characters, from
            // a numeric keyboard.
            var code = string.Empty;
            var codeEditor = new Editor
            {
                Keyboard = Keyboard.Numeric,
                MaxLength = 6
            };
            codeEditor.TextChanged += (sender, e) =>
            {
                code = (sender as Editor).Text;
            };
            var inputLayout = new SfTextInputLayout
            {
                InputView = codeEditor,
                Hint = Localization.Localize.Translate("Inbox.Confirm.CodeHint")
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                // The fixed height and bottom margin apply on Android only.
                inputLayout.HeightRequest = 50;
                inputLayout.Margin = new Thickness(0, 0, 0, 5);
            }
            content.Children.Add(inputLayout);
            content.Children.Add(new Label
            {
                Text = Localization.Localize.Translate("Inbox.Confirm.Dialog.Remark"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });
            var popup = new SfPopupLayout();
            popup.PopupView.AutoSizeMode = AutoSizeMode.Height;
            popup.PopupView.HeaderTitle = Localization.Localize.Translate("Inbox.Confirm.Dialog.Title");
            popup.PopupView.AppearanceMode = AppearanceMode.TwoButton;
            // Confirm sends the operation id and the typed code. Dismiss sends only the id.
            popup.PopupView.AcceptCommand = new Command(() => ViewModel.ConfirmInboxOperation(operation.Id, code));
            popup.PopupView.AcceptButtonText = Localization.Localize.Translate("Action.Confirm");
            popup.PopupView.DeclineCommand = new Command(() => ViewModel.DismissInboxOperation(operation.Id));
            popup.PopupView.DeclineButtonText = Localization.Localize.Translate("Action.Dismiss");
            // The template returns the same content instance that was built above.
            popup.PopupView.ContentTemplate = new DataTemplate(() => content);
            popup.PopupView.PopupStyle.AcceptButtonBackgroundColor = Color.FromHex("41AD49");
            popup.PopupView.PopupStyle.AcceptButtonTextColor = Color.White;
            popup.PopupView.PopupStyle.DeclineButtonBackgroundColor = Color.FromHex("CF1F25");
            popup.PopupView.PopupStyle.DeclineButtonTextColor = Color.White;
            // The popup background follows the dynamic resource. The header colours are looked up
            // once here and stay as they were when the popup was built.
            popup.PopupView.SetDynamicResource(View.BackgroundColorProperty, "PopupListViewBackground");
            popup.PopupView.PopupStyle.HeaderBackgroundColor = App.LookupResource<Color>("PopupListViewBackground");
            popup.PopupView.PopupStyle.HeaderTextColor = App.LookupResource<Color>("primaryTextColor");

            popup.Show(false);
        }

        /// <summary>
        /// Only EXTERNAL_URL shortcuts are shown, all inside one TVShortcutsCell. The section is
        /// placed before the news section, refilled in place on later calls, and removed again when
        /// no such shortcut remains.
        /// </summary>
        private void CreateShortcuts(Shortcut[] shortcuts)
        {
            if (shortcutsSection == null)
            {
                if (shortcuts.Length > 0)
                {
                    shortcutsSection = new TVTableSection(true)
                    {
                        Title = Localization.Localize.Translate("Dashboard.Group.Shortcuts")
                    };
                    InsertBeforeSection(newsSection, shortcutsSection);
                }
            }
            else
            {
                shortcutsSection.Clear();
            }

            var webShortcuts = shortcuts.Where((s) => s.Type.Equals("EXTERNAL_URL")).ToArray();
            if (webShortcuts.Length > 0)
            {
                shortcutsSection.Add(new TVShortcutsCell(webShortcuts));
            }

            if (shortcutsSection != null && shortcutsSection.Count == 0)
            {
                tableView.Children.Remove(shortcutsSection);
                shortcutsSection = null;
            }
        }
    }
}
