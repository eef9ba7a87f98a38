/*
 * Displays one club's details as a page, using the ClubViewModel set as its binding context. When
 * that context arrives, the page subscribes to the view model's fetch-completed and error events
 * and builds the table sections from the club data. Committee, member and function-history cells
 * follow a common pattern: a handler pushes a child page whose view model starts busy, then asks
 * the view model to fetch. The matching completed handler finds that page through a field, fills
 * it, or pops it when the data is null. The scroll handler drives the header animations.
 */
using Localization;
using RenveVan;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Events;
using RenveVan.ViewModels.Persons;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarbeRex.Controls.TableView;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using RenveVan.EventArguments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace GarbeRex.Views.CZRDM
{
    /// <summary>
    /// The page for showing detailed information about a specific club.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubPage : ContentPage
    {
        /// <summary>
        /// Set on every binding-context change and read by all handlers and cell commands; it stays
        /// null until a ClubViewModel is bound.
        /// </summary>
        private ClubViewModel viewModel;
        /// <summary>
        /// Committee page created in OnFetchCommittee and read back in OnFetchCommitteeCompleted,
        /// so it must be set before the committee fetch is started.
        /// </summary>
        private Persons.MemberGroupsPage memberGroupsView;
        /// <summary>
        /// Members page created in OnFetchMembers and read back by OnFetchMembersCompleted once the
        /// members fetch finishes.
        /// </summary>
        private Persons.PersonsPage personsView;
        /// <summary>
        /// Function-history page created from the member action sheet and read back by
        /// OnFetchFunctionHistoryCompleted; it is a separate field so the committee page it is
        /// opened from is not overwritten.
        /// </summary>
        private Persons.MemberGroupsPage functionHistoryView;

        /// <summary>
        /// Only builds the XAML layout; the table stays empty until a ClubViewModel is bound.
        /// </summary>
        public ClubPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every binding-context change; with a ClubViewModel bound it wires the event
        /// handlers, builds the table and adds the map tap gesture, so the club data must already
        /// be on the view model when the context is set.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Invoke base implementation
            base.OnBindingContextChanged();

            // Retrieve view model
            viewModel = BindingContext as ClubViewModel;

            // Ignore initial null context (on construction)
            if (viewModel == null)
            {
                return;
            }

            // Register for model events
            viewModel.FetchCommitteeCompleted += OnFetchCommitteeCompleted;
            // Members and function-history completions use the same pattern as the committee: each
            // handler reads the page stored in its field.
            viewModel.FetchMembersCompleted += OnFetchMembersCompleted;
            viewModel.FetchFunctionHistoryCompleted += OnFetchFunctionHistoryCompleted;
            // Events need no preloaded page; this handler builds the calendar page itself, and
            // only after the fetch has finished.
            viewModel.FetchEventsCompleted += (sender, e) =>
            {
                // With a null or empty event list nothing is pushed, so tapping the events cell
                // then leaves the user on this page.
                if (viewModel.Events != null && viewModel.Events.Count > 0)
                {
                    var calendarEventsViewModel = new CalendarEventsViewModel(App.PhoneFeatureService, App.Service);
                    calendarEventsViewModel.SetEntries(viewModel.Events);
                    // Marks the calendar as the user's own club when the ids match; the current
                    // member and its club are read null-safely.
                    calendarEventsViewModel.IsOwnClubCalendar = viewModel.Club.Id == App.CurrentMember?.Club?.Id;
                    // The events page reuses this page's title.
                    var eventsView = new Events.EventsPage
                    {
                        Title = base.Title,
                        BindingContext = calendarEventsViewModel
                    };
                    Navigation.PushAsync(eventsView);
                }
            };
            // Every view-model error is reported to App Center Crashes and shown as an alert with
            // the exception message; the alert is not awaited.
            viewModel.Error += (sender, e) =>
            {
                Crashes.TrackError(e.Exception);
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            // Runs after the event subscriptions, so cell commands that fetch data find their
            // completion handlers already wired.
            InitializeTableView();

            // Setup tap gesture recognizer for the map image
            uxMap.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command (() => this.MapImage_Tapped()) });
        }

        /// <summary>
        /// Initialize the club details.
        /// </summary>
        private void InitializeTableView()
        {
            // The converted detail font size drives the table's extra height: it starts at two
            // text lines and grows by one line for each long meeting description further down.
            var sizeConvert = new AccessibilitySizeConverter();
            var textSize = (double)sizeConvert.Convert(null, typeof(double), FormStyles.DetailFontSize.ToString(), null);
            // For example, with a converted text size of 14 the table starts with 28 extra units.
            tableView.AdditionalHeightNeeded = textSize * 2;

            // Add communication
            var communication = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.SocialInternet"),
            };

            // SocialNetworks
            if (viewModel.Club.SocialNetworks != null)
            {
                // The whole social-networks cell is added whenever the club has a SocialNetworks
                // object, whichever of its entries are filled.
                communication.Add(new TVSocialNetworksCell
                {
                    Skype = viewModel.Club.SocialNetworks.Skype,
                    Facebook = viewModel.Club.SocialNetworks.Facebook,
                    Twitter = viewModel.Club.SocialNetworks.Twitter,
                    LinkedIn = viewModel.Club.SocialNetworks.LinkedIn,
                    Xing = viewModel.Club.SocialNetworks.Xing,
                    Instagram = viewModel.Club.SocialNetworks.Instagram,
                    Flickr = viewModel.Club.SocialNetworks.Flickr,
                    YouTube = viewModel.Club.SocialNetworks.YouTube,
                    Pinterest = viewModel.Club.SocialNetworks.Pinterest
                });
            }

            // WebAddress
            if (!string.IsNullOrEmpty(viewModel.Club.Website))
            {
                // The website row appears only for a non-empty address, and its tap behaviour
                // depends on the scheme.
                var websiteCell = new TVTextCell(false)
                {
                    Text = Localize.Translate("Club.Website"),
                    Detail = viewModel.Club.Website,
                    Command = new Command(() =>
                    {
                        // For https addresses the app first asks the service for a session URL for
                        // the domain, then opens whichever URL it ends up with.
                        var url = viewModel.Club.Website;
                        if (url.StartsWith("https://", StringComparison.CurrentCulture))
                        {
                            App.PhoneFeatureService.Notify(Localize.Translate("ExternalContent.PleaseWait"));
                            var domain = url.Substring(8).Trim(new char[] { '/' });
                            var source = new CancellationTokenSource();
                            var token = source.Token;
                            // The continuation is scheduled on the current synchronization
                            // context, so Browse runs on the thread that handled the tap.
                            App.Service.CreateSessionForDomainAsync(domain, token)
                                 .ContinueWith(sessionTask =>
                                 {
                                     // A faulted task or an empty result keeps the original https
                                     // address, so the browser opens in either case.
                                     if (!sessionTask.IsFaulted && !string.IsNullOrEmpty(sessionTask.Result))
                                     {
                                         url = sessionTask.Result;
                                     }
                                     App.PhoneFeatureService.Browse(url);
                                 }, token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            // Addresses that are not https, including plain http, are opened
                            // directly without a session request.
                            App.PhoneFeatureService.Browse(url);
                        }
                    })
                };
                communication.Add(websiteCell);
            }

            // Email
            if (!string.IsNullOrEmpty(viewModel.Club.Email))
            {
                // The email row appears only for a non-empty address and hands it to the platform
                // email feature.
                var emailCell = new TVTextCell(false)
                {
                    Text = Localize.Translate("Club.Email"),
                    Detail = viewModel.Club.Email,
                    Command = new Command(() => App.PhoneFeatureService.Email(viewModel.Club.Email))
                };
                communication.Add(emailCell);
            }

            // Add organisation
            var organisation = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.General"),
            };

            // Zone
            var zoneCell = new TVTextCell(false)
            {
                Text = Localize.Translate("Club.Zone"),
                Detail = viewModel.Club.Zone.Name,
                Command = new Command(() => LBDispatcher.GetInstance().ShowZone(viewModel.Club.Zone))
            };
            // Zone and district rows are added unconditionally, so this section always has at
            // least two cells and is later added without a count check.
            organisation.Add(zoneCell);

            // District
            var districtCell = new TVTextCell(false)
            {
                Text = Localize.Translate("Club.District"),
                Detail = viewModel.Club.District.FullName,
                Command = new Command(() => LBDispatcher.GetInstance().ShowDistrict(viewModel.Club.District))
            };
            // The district row shows the district's full name; tapping it opens the district
            // through the dispatcher.
            organisation.Add(districtCell);

            // CharterNight
            if (viewModel.Club.CharterNight != null && viewModel.Club.CharterNight != DateTime.MinValue)
            {
                // A date equal to DateTime.MinValue is treated as unset and gets no row.
                var charterNightCell = new TVTextCell(false)
                {
                    Text = Localize.Translate("Club.CharterNight"),
                    Detail = String.Format("{0:ddd dd.MM.yyyy}", viewModel.Club.CharterNight)
                };
                // Dates render as weekday, day, month and year, for example "Mon 05.03.2001",
                // using the current culture's day name.
                organisation.Add(charterNightCell);
            }

            // DateFoundation
            if (viewModel.Club.DateFoundation != null && viewModel.Club.DateFoundation != DateTime.MinValue)
            {
                // The foundation date uses the same unset rule and format as the charter night.
                var dateFoundationCell = new TVTextCell(false)
                {
                    Text = Localize.Translate("Club.DateFoundation"),
                    Detail = String.Format("{0:ddd dd.MM.yyyy}", viewModel.Club.DateFoundation)
                };
                organisation.Add(dateFoundationCell);
            }

            // Add organisation
            var organisationNavigation = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.Organisation"),
            };

            // Committee
            if (viewModel.Club.HasCommittee)
            {
                // A full committee cell opens the list; the restricted variant below looks the
                // same but only explains the restriction.
                organisationNavigation.Add(new TVImageCell()
                {
                    ImageSource = "Committee",
                    Text = Localize.Translate("Club.Committee"),
                    ShowDisclosure = true,
                    Command = new Command(this.OnFetchCommittee)
                });
            }
            else if (viewModel.Club.HasCommitteeRestricted)
            {
                // Same icon and text as the full cell, but the tap shows the restricted-access
                // dialog instead of fetching.
                organisationNavigation.Add(new TVImageCell()
                {
                    ImageSource = "Committee",
                    Text = Localize.Translate("Club.Committee"),
                    ShowDisclosure = true,
                    Command = new Command(this.OnAccessRestricted)
                });
            }

            // Members
            if (viewModel.Club.HasMembers)
            {
                // Members follow the same full-or-restricted choice as the committee; when neither
                // flag is set no row is added.
                organisationNavigation.Add(new TVImageCell()
                {
                    ImageSource = "Users",
                    Text = Localize.Translate("Club.Members"),
                    ShowDisclosure = true,
                    Command = new Command(this.OnFetchMembers)
                });
            }
            else if (viewModel.Club.HasMembersRestricted)
            {
                // Restricted members cell, routed to the same access dialog.
                organisationNavigation.Add(new TVImageCell()
                {
                    ImageSource = "Users",
                    Text = Localize.Translate("Club.Members"),
                    ShowDisclosure = true,
                    Command = new Command(this.OnAccessRestricted)
                });
            }

            // Add meetings
            var meetingsSection = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.Meetings"),
            };
            // One row per meeting, showing the day and time with the description as detail.
            foreach (var meeting in viewModel.Club.Meetings)
            {
                var meetingCell = new TVTextCell(false)
                {
                    Text = meeting.DayTime,
                    Detail = meeting.Description
                };
                if (!string.IsNullOrEmpty(meeting.Address))
                {
                    // Only meetings with an address can be tapped to open it in the maps app.
                    meetingCell.Command = new Command(() => App.PhoneFeatureService.Map(meeting.Address));
                }
                // Descriptions over 30 characters add one more text line of height; with text size
                // 14 and two such meetings the extra height goes from 28 to 56.
                if (meeting.Description.Length > 30)
                {
                    tableView.AdditionalHeightNeeded += textSize;
                }
                meetingsSection.Add(meetingCell);
            }

            // Add activities
            var activitiesSection = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.Agenda"),
            };

            // Events
            if (viewModel.Club.HasEvents)
            {
                // The events command calls the view model directly; the page opens later in the
                // FetchEventsCompleted handler.
                var eventsCell = new TVImageCell()
                {
                    ImageSource = "Events",
                    Text = Localize.Translate("Club.Events"),
                    ShowDisclosure = true,
                    Command = new Command(viewModel.FetchEvents)
                };
                activitiesSection.Add(eventsCell);
            }

            // Activities
            if (viewModel.Club.HasActivities)
            {
                // Activities need no fetch on this page; the activities page gets the club and is
                // pushed straight away.
                var activitiesCell = new TVImageCell()
                {
                    ImageSource = "Activity",
                    Text = Localize.Translate("Club.Activities"),
                    ShowDisclosure = true,
                    Command = new Command(() =>
                {
                    var activitiesPage = new SocialActivities.SocialActivitiesPage(viewModel.Club);
                    Navigation.PushAsync(activitiesPage);
                })
                };
                activitiesSection.Add(activitiesCell);
            }

            // Add relation clubs
            var converter = new EntityTypeToImageConverter();

            // SponsorClubs
            var sponsors = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.Sponsors"),
            };
            // Sponsor, reverse-sponsor and twinning lists may be null, in which case their
            // sections stay empty and are not shown.
            if (viewModel.Club.SponsorClubs != null)
            {
                foreach (var club in viewModel.Club.SponsorClubs)
                {
                    // Each foreach iteration has its own club variable, so every command opens its
                    // own club.
                    var clubCell = new TVImageCell()
                    {
                        Text = club.Name,
                        Command = new Command(() =>
                        {
                            LBDispatcher.GetInstance().ShowClub(club);
                        })
                    };
                    // The icon binds to the club's Type through the entity-type converter, with
                    // the club object as the binding source.
                    clubCell.SetBinding(TVImageCell.ImageSourceProperty, new Binding("Type", BindingMode.Default, converter, null, null, club));
                    sponsors.Add(clubCell);
                }
            }

            // ReverseSponsorClubs
            var reverseSponsors = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.ReverseSponsors"),
            };
            if (viewModel.Club.ReverseSponsorClubs != null)
            {
                foreach (var club in viewModel.Club.ReverseSponsorClubs)
                {
                    // Reverse sponsors are built the same way as sponsors: every entry can be
                    // tapped.
                    var clubCell = new TVImageCell()
                    {
                        Text = club.Name,
                        Command = new Command(() =>
                        {
                            LBDispatcher.GetInstance().ShowClub(club);
                        })
                    };
                    clubCell.SetBinding(TVImageCell.ImageSourceProperty, new Binding("Type", BindingMode.Default, converter, null, null, club));
                    reverseSponsors.Add(clubCell);
                }
            }

            // TwinningClubs
            var twins = new TVTableSection(true)
            {
                Title = Localize.Translate("Club.Group.Twinning"),
            };
            if (viewModel.Club.TwinningClubs != null)
            {
                foreach (var club in viewModel.Club.TwinningClubs)
                {
                    // Twinning clubs are listed even without a Uuid, but only those that have one
                    // are tappable.
                    var clubCell = new TVImageCell()
                    {
                        Text = club.Name,
                    };
                    if (!string.IsNullOrEmpty(club.Uuid))
                    {
                        clubCell.Command = new Command(() => LBDispatcher.GetInstance().ShowClub(club));
                    }
                    clubCell.SetBinding(TVImageCell.ImageSourceProperty, new Binding("Type", BindingMode.Default, converter, null, null, club));
                    twins.Add(clubCell);
                }
            }

            // Add sections
            if (communication.Count > 0)
            {
                tableView.Add(communication);
            }
            if (organisationNavigation.Count > 0)
            {
                tableView.Add(organisationNavigation);
            }
            if (meetingsSection.Count > 0)
            {
                tableView.Add(meetingsSection);
            }
            if (activitiesSection.Count > 0)
            {
                tableView.Add(activitiesSection);
            }
            tableView.Add(organisation);
            if (sponsors.Count > 0)
            {
                tableView.Add(sponsors);
            }
            if (reverseSponsors.Count > 0)
            {
                tableView.Add(reverseSponsors);
            }
            if (twins.Count > 0)
            {
                tableView.Add(twins);
            }
        }

        /// <summary>
        /// Shows the location in the OS maps application
        /// </summary>
        private void MapImage_Tapped()
        {
            // Opens the maps app at the club's GPS coordinates, labelled with its full name and
            // with an empty first argument.
            App.PhoneFeatureService.Map(String.Empty, viewModel.Club.FullName, viewModel.Club.Gps.Latitude, viewModel.Club.Gps.Longitude);
        }

        /// <summary>
        /// Invoked when the user presses the list item for fetching the committee for this club.
        /// </summary>
        private void OnFetchCommittee()
        {
            // Setup view
            memberGroupsView = new Persons.MemberGroupsPage()
            {
                Title = Localize.Translate("Club.Committee"),
                BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
                {
                    IsBusy = true
                }
            };
            // Member taps on the committee list lead to the function-history action sheet; the
            // page is pushed busy before the fetch, so the completion handler finds it.
            memberGroupsView.OnSelectMember += OnMemberSelected;
            Navigation.PushAsync(memberGroupsView);

            // Fetch data
            viewModel.FetchCommittee();
        }

        /// <summary>
        /// Invoked when committee has fetched.
        /// </summary>
        private void OnFetchCommitteeCompleted(object sender, EventArgs e)
        {
            // Pass data to view
            var viewModel = memberGroupsView.BindingContext as MemberGroupsViewModel;
            // The local variable is the child page's model; this.viewModel is the club model that
            // holds the fetched committee.
            viewModel.IsBusy = false;
            if (this.viewModel.Committee != null)
            {
                viewModel.Members = this.viewModel.Committee;
            }
            else
            {
                // Back to previous view if data fetching failed
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Invoked when the user presses the list item for fetching the members of this club.
        /// </summary>
        private void OnFetchMembers()
        {
            // Setup view
            personsView = new Persons.PersonsPage()
            {
                Title = Localize.Translate("Club.Members"),
                BindingContext = new PersonsViewModel(App.PhoneFeatureService)
                {
                    IsBusy = true
                }
            };
            // Members page starts busy; no member-selection handler is attached here, unlike the
            // committee page.
            Navigation.PushAsync(personsView);

            // Fetch data
            viewModel.FetchMembers();
        }

        /// <summary>
        /// Invoked when members has fetched.
        /// </summary>
        private void OnFetchMembersCompleted(object sender, EventArgs e)
        {
            // Pass data to view
            var viewModel = personsView.BindingContext as PersonsViewModel;
            // On success the members are passed on and the sorting options are shown; a null
            // result closes the pushed page.
            viewModel.IsBusy = false;
            if (this.viewModel.Members != null)
            {
                viewModel.Members = this.viewModel.Members;
                viewModel.ShowSortingOptions = true;
            }
            else
            {
                // Back to previous view if data fetching failed
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Invoked when background image is tapped.
        /// Offers to take new photo.
        /// </summary>
        private async void OnChangeBackgroundImage(object sender, EventArgs e)
        {
            // The sheet's only option is compared by its translated text to see which button was
            // chosen.
            var changeBackgroundImage = Localize.Translate("Club.Action.ChangeBackgroundImage");
            string action = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null, changeBackgroundImage);
            if (action == changeBackgroundImage)
            {
                // The button is disabled while the picker is open and re-enabled afterwards,
                // including when no image is picked.
                pickPictureButton.IsEnabled = false;
                var imageStream = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                if (imageStream != null)
                {
                    // The picker stream is copied into a byte array, so the image source can build
                    // a new stream each time it is read and the same bytes can be sent to the view
                    // model.
                    byte[] bytes = null;
                    using (var memoryStream = new MemoryStream())
                    {
                        imageStream.CopyTo(memoryStream);
                        imageStream.Dispose();
                        bytes = memoryStream.ToArray();
                    }
                    // The new image is shown locally first, then handed to the view model to
                    // update the background image.
                    viewModel.Club.BackgroundProfileSource = ImageSource.FromStream(() => new MemoryStream(bytes));
                    viewModel.UpdateBackgroundImage(bytes);
                }
                pickPictureButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Invoked when restricted view is disabled.
        /// </summary>
        private async void OnAccessRestricted()
        {
            // Choosing Yes opens the exchange settings through the dispatcher; Later just closes
            // the dialog.
            if (await DisplayAlert(Localize.Translate("Exchange.AccessRestricted.Title"),
                                   Localize.Translate("Exchange.AccessRestricted.Explanation"),
                                   Localize.Translate("Action.Yes"),
                                   Localize.Translate("Action.Later")))
            {
                LBDispatcher.GetInstance().ShowExchangeSettings();
            }
        }

        /// <summary>
        /// Invoked when the user select a member from the list.
        /// </summary>
        private async void OnMemberSelected(object sender, MemberEventArgs e)
        {
            // Ignore unvalid members
            if (e.Member.FunctionId == null)
            {
                // Members without a FunctionId have no function history to show, so no action
                // sheet appears.
                return;
            }

            // Setup actions
            var actions = new List<string>();
            // The translated text takes the member's info line as a format argument, and the same
            // string is then used to recognise the chosen action.
            var functionHistory = string.Format(Localize.Translate("Committee.Action.FunctionHistory"), e.Member.InfoLine);
            actions.Add(functionHistory);

            // Show action sheet
            var action = await DisplayActionSheet(Localize.Translate("Person.History"), Localize.Translate("Action.Cancel"), null, actions.ToArray());
            if (action == functionHistory)
            {
                // Setup view
                functionHistoryView = new Persons.MemberGroupsPage()
                {
                    Title = Localize.Translate("Person.History"),
                    BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
                    {
                        IsBusy = true
                    }
                };
                // The history page reuses the member-groups page but gets no member-selection
                // handler, so taps there open no further sheets.
                Navigation.PushAsync(functionHistoryView);

                // FunctionId is known to be non-null here because of the check at the top.
                viewModel.FetchFunctionHistory(e.Member.FunctionId.Value);
            }
        }

        /// <summary>
        /// Invoked when function history has fetched.
        /// </summary>
        private void OnFetchFunctionHistoryCompleted(object sender, EventArgs e)
        {
            // Pass data to view
            var viewModel = functionHistoryView.BindingContext as MemberGroupsViewModel;
            // Same completion pattern as the committee: clear busy, pass the members on, or pop
            // the page when the result is null.
            viewModel.IsBusy = false;
            if (this.viewModel.FunctionMembers != null)
            {
                viewModel.Members = this.viewModel.FunctionMembers;
            }
            else
            {
                // Back to previous view if data fetching failed
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Inoked when the root scroll view is scrolled
        /// </summary>
        private void RootScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Positions the sticky header against the header area (EmptyLayout). With a header
            // area of 200 and a sticky height of 50: scroll 170 leaves 30, giving position 140;
            // scroll 100 gives -200; scroll 250 keeps 250.
            var stickyPos = RootScrollView.ScrollY;
            var remainingPart = EmptyLayout.Height - stickyPos;
            if (remainingPart > 0 && remainingPart < StickyHeader.Height)
            {
                stickyPos = RootScrollView.ScrollY - remainingPart;
            }
            else if (RootScrollView.ScrollY < EmptyLayout.Height)
            {
                stickyPos = -EmptyLayout.Height;
            }

            // The header is placed at the computed vertical position with its own height.
            AbsoluteLayout.SetLayoutBounds(StickyHeader, new Rectangle(0, stickyPos, 1.0, StickyHeader.Height));

            // Scroll progress through the header area, clamped to 0..1 and shifted by 0.05: scroll
            // 100 of 200 gives 0.45, and scroll 0 gives -0.05, which the clamp below turns into 0.
            var anim = (Math.Max(0, Math.Min(RootScrollView.ScrollY, EmptyLayout.Height)) / EmptyLayout.Height) - 0.05;

            // Update some opacity, transfomation, etc values to produce good animations
            ImageOverlay.Opacity = Math.Min(1.0, Math.Max(0.0, anim));
            // The header area fades out as the overlay fades in; at 0.45 the overlay opacity is
            // 0.45 and the header's is 0.55.
            EmptyLayout.Opacity = 1 - ImageOverlay.Opacity;
            // The photo fades 1.3 times as fast, so it is fully hidden once the overlay opacity
            // reaches about 0.77; at 0.45 it is 0.415.
            CircledPhoto.Opacity = Math.Max(0, 1 - 1.3 * ImageOverlay.Opacity);

            // Transform header image
            EmptyLayout.Scale = RootScrollView.ScrollY < 0 ? 1 - (RootScrollView.ScrollY / EmptyLayout.Height) : 1;
            // Negative ScrollY comes from overscroll, which enlarges the header area: scroll -20
            // of 200 gives scale 1.1. These translations move the picture up to 100 units and the
            // photo up to 450 as the overlay becomes fully opaque.
            ProfileBackgroundPicture.TranslationY = -ImageOverlay.Opacity * 100;
            CurvedMask.TranslationY = ProfileBackgroundPicture.TranslationY;
            CircledPhoto.TranslationY = -ImageOverlay.Opacity * 450;

            // Scale header image when pulling down
            ProfileBackgroundPicture.Scale = RootScrollView.ScrollY < 0 ? 1 - (RootScrollView.ScrollY / EmptyLayout.Height * 2) : 1;
            // The picture scale grows twice as fast on pull-down (scroll -20 of 200 gives 1.2),
            // and the mask and photo follow it.
            CurvedMask.Scale = ProfileBackgroundPicture.Scale;
            CircledPhoto.Scale = ProfileBackgroundPicture.Scale;

            // Calculate curve bound
            var curveHeight = 20 * CurvedMask.Scale;
            // The 20-unit curve grows with the scale and sits at the bottom edge of the scaled
            // picture; a picture 300 high at scale 1 puts it at 280.
            var offsetBottom = (ProfileBackgroundPicture.Height * ProfileBackgroundPicture.Scale) - curveHeight;
            AbsoluteLayout.SetLayoutBounds(CurvedMask, new Rectangle(0, offsetBottom, 1, curveHeight));
        }
    }
}
