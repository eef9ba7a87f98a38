/*
 * Shows one calendar event as a grouped table and lets the user register, answer the event's
 * questions, invite people and manage participants. When the binding context becomes a
 * CalendarEventViewModel, the page subscribes to that view model's completion and error events and
 * to ACCEPT and DECLINE messages. It then builds the fixed sections and may start a details fetch.
 * When that fetch completes, question sections and a guest-person section are inserted at
 * POSITION_ANSWERS, and numberOfStandardSections records which sections are fixed so that question
 * sections can be removed after a decline. Participant, invitation and answer flows push further
 * pages and report back through view model events, and invitationSource decides where the user
 * lands after an invitation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.ViewModels;
using RenveVan.ViewModels.Events;
using GarbeRex.Controls.TableView;
using GarbeRex.Views.Persons;
using Localization;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventPage : ContentPage
    {
        /// <summary>
        /// Set from the binding context in OnBindingContextChanged. The handlers below read the
        /// event through it and expect it to be set.
        /// </summary>
        private CalendarEventViewModel viewModel;

        /// <summary>
        /// Table index at which question sections are inserted, followed by the guest-person
        /// section. With the event section at index 0, this places them after the first section
        /// that follows it. RemoveQuestionsAndAnswers removes sections at this same index.
        /// </summary>
        private const int POSITION_ANSWERS = 2;

        /// <summary>
        /// Count of sections that are not question sections: each fixed section added by
        /// InitializeTableView, the padding section and the guest-person section.
        /// RemoveQuestionsAndAnswers treats every section beyond this count as a question section.
        /// </summary>
        private int numberOfStandardSections;

        /// <summary>
        /// The most recently opened participants page. OnFetchParticipantsCompleted fills it, so
        /// OnFetchMembers has to set it before a participant fetch completes.
        /// </summary>
        private ParticipantsPage participantsPage;

        /// <summary>
        /// Holds "DETAIL" for an invitation started from the invite button in the guest-person
        /// section, or "PARTICIPANTS" once the participants list has loaded. The
        /// invitation-completed handlers use it to choose between reopening the participants list
        /// and showing the event again.
        /// </summary>
        private string invitationSource;

        public EventPage()
        {
            InitializeComponent();

            // Replaces any toolbar items declared in the XAML with a single share item that has no
            // text, only the Toolbar_Share icon, and calls OnShare when tapped.
            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("", "Toolbar_Share", OnShare));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The page is built only for a CalendarEventViewModel; any other binding context
            // returns here before subscribing or building anything.
            viewModel = BindingContext as CalendarEventViewModel;
            if (viewModel == null) return;

            // The view model's events are hooked before InitializeTableView runs below, so fetches
            // started there report back to this page.
            viewModel.FetchParticipantsCompleted += OnFetchParticipantsCompleted;
            // Once details are loaded, question sections are inserted only when the user is
            // attending and questions came back. The guest-person section then goes at the index
            // returned after the questions, or at POSITION_ANSWERS when no questions were
            // inserted.
            viewModel.FetchAllDetailsCompleted += (s, e) =>
            {
                if (viewModel.CalendarEvent == null) return;
                var insertPosition = EventPage.POSITION_ANSWERS;
                if (viewModel.CalendarEvent.Questions != null && viewModel.CalendarEvent.Attending.Equals("YES"))
                {
                    insertPosition = PopulateQuestionsAndAnswers(viewModel.CalendarEvent, EventPage.POSITION_ANSWERS);
                }
                PopulateGuestPersons(viewModel.CalendarEvent, insertPosition);
            };
            viewModel.InviteMemberCompleted += OnMemberInvited;
            viewModel.InvitePartnerCompleted += OnPartnerInvited;

            // The localized failure text is formatted with the invitee's name and shown as a
            // notice.
            viewModel.InvitationFailed += (s, e) =>
            {
                var text = string.Format(Localization.Localize.Translate("Event.Action.Invitation.Failure"), e.Name);
                App.PhoneFeatureService.Notify(text);
            };
            viewModel.UpdateOrReviewParticipantCompleted += OnParticipantUpdated;

            // Errors are reported to App Center crash tracking and then shown to the user with the
            // exception message. The alert is not awaited.
            viewModel.Error += (sender, e) =>
            {
                Crashes.TrackError(e.Exception);
                DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };
            // Handles an ACCEPT message for this page's event when the event has questions.
            // Missing questions are fetched; questions that are already loaded are inserted at
            // once. In both cases the user is prompted to answer them 1.8 seconds later, and the
            // timer callback returns false so the prompt appears once.
            MessagingCenter.Subscribe<object, CalendarEvent>(this, "ACCEPT", (sender, calendarEvent) =>
            {
                if (viewModel.CalendarEvent == null) return;
                if (calendarEvent == viewModel.CalendarEvent && calendarEvent.HasQuestions)
                {
                    // Do not start a second fetch while one is running. If the view model is busy,
                    // the running fetch inserts the questions when it completes.
                    if (calendarEvent.Questions == null && !viewModel.IsBusy)
                    {
                        viewModel.FetchAllDetails();
                    }
                    else if (calendarEvent.Questions != null)
                    {
                        // The questions are already loaded, so their sections are inserted
                        // directly at POSITION_ANSWERS. The guest-person section is not added
                        // again here.
                        PopulateQuestionsAndAnswers(viewModel.CalendarEvent, EventPage.POSITION_ANSWERS);
                    }
                    Device.StartTimer(TimeSpan.FromMilliseconds(1800), () =>
                    {
                        DisplayAlert(Localization.Localize.Translate("Event.Group.Questions"), Localization.Localize.Translate("Event.AnswerQuestions"), "OK");
                        return false;
                    });
                }
            });
            // The counterpart of ACCEPT: a decline drops the inserted question sections. The fixed
            // sections and the guest-person section stay, because both are counted in
            // numberOfStandardSections.
            MessagingCenter.Subscribe<object, CalendarEvent>(this, "DECLINE", (sender, calendarEvent) =>
            {
                // Remove Questions If viewModel.CalendarEvent equals calendarEvent
                if (calendarEvent == viewModel.CalendarEvent && calendarEvent.HasQuestions)
                {
                    RemoveQuestionsAndAnswers();
                }
            });

            BindingContext = viewModel;
            // Builds the fixed sections from the current event, counts them into
            // numberOfStandardSections, and may start FetchAllDetails.
            InitializeTableView();

            // RSVP taps are wired only when the user can register in the app or has an external
            // registration link. One recognizer serves all three views, and RSVPTapped tells them
            // apart by the sender.
            if (viewModel.CalendarEvent.RegistrationEnabled || !String.IsNullOrEmpty(viewModel.CalendarEvent.RegistrationUrl))
            {
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += RSVPTapped;
                uxRSVPNo.GestureRecognizers.Add(gesture);
                uxRSVPYes.GestureRecognizers.Add(gesture);
                uxExternalUrlRsvpLabel.GestureRecognizers.Add(gesture);
                // Screen-reader help texts for the two RSVP choices.
                AutomationProperties.SetHelpText(uxRSVPNo, Localize.Translate("Event.Accessibility.Unregister"));
                AutomationProperties.SetHelpText(uxRSVPYes, Localize.Translate("Event.Accessibility.Register"));
            }

        }

        /// <summary>
        /// Builds the event's sections in a fixed order and adds to the table only the sections
        /// that received cells. Each added section is counted, so question sections inserted later
        /// can be told apart from the fixed ones.
        /// </summary>
        private void InitializeTableView()
        {
            var calendarEvent = viewModel.CalendarEvent;

            // Every section is created up front and filled below; sections left empty are skipped
            // when the table is assembled.
            TVTableSection eventSection = new TVTableSection(true);
            TVTableSection scannerSection = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.Scanner")
            };
            TVTableSection registrationSection = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.Registration")
            };
            TVTableSection informationSection = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.AdditionalInformation")
            };
            TVTableSection linkSection = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.Links")
            };
            TVTableSection guestSection = new TVTableSection(true);
            TVTableSection attachmentSection = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.Attachment")
            };

            // The date cell is added unconditionally, so the event section is never empty and is
            // always the first section in the table.
            eventSection.Add(new TVImageCell
            {
                ImageSource = "EventTime",
                Text = calendarEvent.Date,
            });
            if (!String.IsNullOrEmpty(calendarEvent.Location.Name))
            {
                var queryLocation = calendarEvent.Location.ToQueryString();
                // A location counts as having a GPS position when either latitude or longitude is
                // at least 0.001 in magnitude. For example, latitude 0.0004 with longitude 0
                // counts as no position, so a tap falls through to the other branches unless a
                // query string exists.
                var hasGpsPosition = Math.Abs(calendarEvent.Location.Latitude) >= 0.001 || Math.Abs(calendarEvent.Location.Longitude) >= 0.001;
                var cell = new TVImageCell
                {
                    ImageSource = "EventLocation",
                    Text = calendarEvent.Location.Name,
                    Command = new Command(() =>
                    {
                        // Order of preference on tap: show a map from the query string or the
                        // coordinates; otherwise open the location's web address; otherwise map by
                        // name alone. The query string and the GPS flag were computed when the
                        // cell was built, not at tap time.
                        if (!String.IsNullOrEmpty(queryLocation) || hasGpsPosition)
                        {
                            App.PhoneFeatureService.Map(queryLocation, calendarEvent.Location.Name, calendarEvent.Location.Latitude, calendarEvent.Location.Longitude);
                        }
                        else if (!string.IsNullOrEmpty(calendarEvent.Location.Www))
                        {
                            App.PhoneFeatureService.Browse(calendarEvent.Location.Www);
                        }
                        else
                        {
                            App.PhoneFeatureService.Map(calendarEvent.Location.Name);
                        }
                    })
                };
                eventSection.Add(cell);
            }

            // Barcode
            if (calendarEvent.CanReview && calendarEvent.HasTicket)
            {
                // The QR scanner cell appears for users who can review an event that has tickets.
                // Scanning goes through the platform IScanner service, which receives this event.
                scannerSection.Add(new TVImageCell
                {
                    ImageSource = "Barcode",
                    Text = Localization.Localize.Translate("Event.ScanQrCode"),
                    ShowDisclosure = false,
                    Command = new Command(() =>
                    {
                        DependencyService.Get<IScanner>().Scan(calendarEvent);
                    })
                });
            }

            // Registration content comes from one of three mutually exclusive sources, checked in
            // this order: in-app registration, an external registration URL, or a review barcode
            // alone.
            if (calendarEvent.HasRegistration)
            {
                DateTime? endDate = calendarEvent.RegistrationDueDate;
                if (endDate != null)
                {
                    // The due time is appended only when it is neither 00:00 nor 23:59; those two
                    // times show the date alone. A due time of 14:30 gives the date followed by "
                    // 14:30".
                    var strDate = string.Format("{0:dd.MM.yyyy}", calendarEvent.RegistrationDueDate);
                    var strTime = string.Format("{0:HH:mm}", calendarEvent.RegistrationDueDate);
                    if (strTime != "00:00" && strTime != "23:59") strDate += " " + strTime;
                    registrationSection.Add(new TVTextCell(false)
                    {
                        Text = Localize.Translate("Event.RegistrationUntil"),
                        Detail = strDate,
                    });
                }
                if (!String.IsNullOrEmpty(calendarEvent.ReviewBarcode))
                {
                    registrationSection.Add(new TVImageCell
                    {
                        ImageSource = "Barcode",
                        Text = Localization.Localize.Translate("Event.Barcode"),
                        ShowDisclosure = false,
                        Command = new Command(() =>
                        {
                            Navigation.PushAsync(new BarcodePage(calendarEvent.ReviewBarcode));
                        })
                    });
                }
                // The ticket cell is offered only to a user attending an event that has tickets.
                // Tapping it asks the view model for the ticket URL.
                if (calendarEvent.HasTicket && calendarEvent.Attending == "YES")
                {
                    registrationSection.Add(new TVImageCell
                    {
                        ImageSource = "Events_Ticket",
                        Text = Localize.Translate("Event.Ticket"),
                        ShowDisclosure = true,
                        Command = new Command(() =>
                        {
                            viewModel.FetchTicketUrl();
                        })
                    });
                }
                // Attendances opens the participants list through OnFetchMembers.
                registrationSection.Add(new TVImageCell()
                {
                    ImageSource = "Users",
                    Text = Localize.Translate("Event.Attendances"),
                    ShowDisclosure = true,
                    Command = new Command(OnFetchMembers)
                });
                // The command's can-execute enables the comment cell only while registration is
                // open. A tap opens the editor only when the user's status is YES or NO. The
                // cell's detail is bound to AttendingComment, so a saved edit appears without
                // rebuilding the table.
                var commentCell = new TVTextCell(false)
                {
                    Text = Localization.Localize.Translate("Event.AttendingComment"),
                    ShowDisclosure = calendarEvent.RegistrationEnabled,
                    Command = new Command(() =>
                    {
                        var status = calendarEvent.Attending;
                        if (status.Equals("YES") || status.Equals("NO"))
                        {
                            EditProperty("AttendingComment");
                        }
                    }, () => calendarEvent.RegistrationEnabled)
                };
                commentCell.SetBinding(TVTextCell.DetailProperty, new Binding { Source = calendarEvent, Path = "AttendingComment" });
                registrationSection.Add(commentCell);
            }
            else if (!String.IsNullOrEmpty(calendarEvent.RegistrationUrl))
            {
                // Without in-app registration, the external registration URL is offered instead
                // and opens in the browser.
                var tapCell = new TVTextCell(false)
                {
                    Text = Localization.Localize.Translate("Event.RegistrationUrl"),
                    ShowDisclosure = true,
                    Command = new Command(() =>
                    {
                        App.PhoneFeatureService.Browse(calendarEvent.RegistrationUrl);
                    })
                };
                registrationSection.Add(tapCell);
            }
            else if (!String.IsNullOrEmpty(calendarEvent.ReviewBarcode))
            {
                // Last fallback: with only a review barcode available, the barcode is shown on its
                // own page.
                registrationSection.Add(new TVImageCell
                {
                    ImageSource = "Barcode",
                    Text = Localization.Localize.Translate("Event.Barcode"),
                    ShowDisclosure = false,
                    Command = new Command(() =>
                    {
                        Navigation.PushAsync(new BarcodePage(calendarEvent.ReviewBarcode));
                    })
                });
            }

            // Description
            if (!String.IsNullOrEmpty(calendarEvent.Description))
            {
                informationSection.Add(new TVTextCell(true)
                {
                    Detail = calendarEvent.Description + "\n\n",
                });
            }

            // Links
            if (calendarEvent.Links != null)
            {
                // Links are numbered from 1 in the order given, so the second link reads "[2] "
                // followed by its title. EMAIL links open the mail composer, and every other type
                // opens in the browser.
                var linkNumber = 1;
                foreach (var link in calendarEvent.Links)
                {
                    linkSection.Add(new TVTextCell(false)
                    {
                        Text = "[" + (linkNumber++) + "] " + link.Title,
                        Detail = link.Uri,
                        Command = new Command(() =>
                        {
                            if (link.Type.Equals("EMAIL"))
                            {
                                App.PhoneFeatureService.Email(link.Uri);
                            }
                            else
                            {
                                App.PhoneFeatureService.Browse(link.Uri);
                            }
                        })
                    });
                }
            }

            // Guests
            if (calendarEvent.Guests != null)
            {
                // One converter instance is shared by all guest cells. Each cell binds its icon to
                // the guest's Type, and a tap passes the guest to the dispatcher's ShowClub.
                var typeConverter = new ValueConverters.EntityTypeToImageConverter();
                foreach(var guest in calendarEvent.Guests)
                {
                    var cell = new TVImageCell()
                    {
                        Text = guest.Name,
                        Command = new Command(() =>
                        {
                            LBDispatcher.GetInstance().ShowClub(guest);
                        })
                    };
                    cell.SetBinding(TVImageCell.ImageSourceProperty, new Binding("Type", converter: typeConverter, source: guest));
                    guestSection.Add(cell);
                }
            }

            // Attachment
            if (!String.IsNullOrEmpty(calendarEvent.Attachment))
            {
                var tapCell = new TVTextCell(false)
                {
                    Text = Localization.Localize.Translate("Event.OpenAttachment"),
                    ShowDisclosure = true,
                    Command = new Command(() =>
                    {
                        App.PhoneFeatureService.Browse(calendarEvent.Attachment);
                    })
                };
                attachmentSection.Add(tapCell);
            }

            // Sections are appended in this order, and each added section raises
            // numberOfStandardSections. For example, an event with only the event and registration
            // sections ends with a count of 3 once the padding section is added, and question
            // sections are then inserted at index 2.
            tableView.Add(eventSection);
            numberOfStandardSections++;
            if (scannerSection.Count > 0)
            {
                tableView.Add(scannerSection);
                numberOfStandardSections++;
            }
            if (registrationSection.Count > 0)
            {
                tableView.Add(registrationSection);
                numberOfStandardSections++;
            }
            if (informationSection.Count > 0)
            {
                tableView.Add(informationSection);
                numberOfStandardSections++;
            }
            if (linkSection.Count > 0)
            {
                tableView.Add(linkSection);
                numberOfStandardSections++;
            }
            if (guestSection.Count > 0)
            {
                // The title key gets an "s" when there is more than one guest, choosing between
                // Event.Group.Guest and Event.Group.Guests.
                guestSection.Title = Localization.Localize.Translate("Event.Group.Guest" + (guestSection.Count > 1 ? "s" : ""));
                tableView.Add(guestSection);
                numberOfStandardSections++;
            }
            if (attachmentSection.Count > 0)
            {
                tableView.Add(attachmentSection);
                numberOfStandardSections++;
            }

            // The padding section closes the fixed block and is counted as standard as well.
            tableView.Add(new TVTablePaddingSection());
            numberOfStandardSections++;

            // Load answers and guestpersons
            if ((calendarEvent.Attending.Equals("YES") && calendarEvent.HasQuestions) || calendarEvent.CanInviteGuest || calendarEvent.CanInviteMember || calendarEvent.CanInvitePartner)
            {
                // Details are fetched when an attending user has to see questions, or when any
                // kind of invitation is possible. The guest-person section is built only from the
                // fetched details.
                viewModel.FetchAllDetails();
            }
        }

        /// <summary>
        /// Removes question sections by repeatedly taking out the section at POSITION_ANSWERS until
        /// only the standard count remains. With 6 standard sections and 3 question sections the
        /// table holds 9, so three removals at index 2 take out exactly the questions, and the
        /// guest-person section that followed them moves down to index 2.
        /// </summary>
        private void RemoveQuestionsAndAnswers()
        {
            while (tableView.Count > numberOfStandardSections)
            {
                tableView.RemoveAt(EventPage.POSITION_ANSWERS);
            }
        }

        /// <summary>
        /// Inserts sections for the event's questions starting at insertPosition and returns the
        /// index just after the last inserted section. FetchAllDetailsCompleted uses that index for
        /// the guest-person section.
        /// </summary>
        private int PopulateQuestionsAndAnswers(CalendarEvent calendarEvent, int insertPosition)
        {
            TVTableSection section = null;
            // defaultGroup is true when the list has no HEADER item. In that case questions are
            // grouped automatically under a translated Questions title. Otherwise each HEADER
            // starts a section titled with its text, and the questions up to the next header join
            // that section.
            var defaultGroup = true;
            foreach (var answer in calendarEvent.Questions)
            {
                if (answer.Type.Equals("HEADER"))
                {
                    defaultGroup = false;
                    break;
                }
            }
            // Example without headers, inserting at index 2: TEXT A, then CHECKBOX B with two
            // choices, then TEXT C. A creates a Questions section at 2. B finds that section
            // non-empty, so it gets its own section titled B at 3 with two switches, and the
            // current section is reset. C creates a new Questions section at 4. The method returns
            // 5.
            foreach (var answer in calendarEvent.Questions)
            {
                var title = Localization.Localize.Translate("Event.Group.Questions");
                var isHeader = false;
                var assignTitle = true;
                if (answer.Type.Equals("HEADER"))
                {
                    title = answer.Text;
                    isHeader = true;
                    assignTitle = false;
                }
                // A new section starts for the first question and at every header. A HEADER item
                // adds no cell of its own, because the switch below has no case for it.
                if (section == null || isHeader)
                {
                    section = new TVTableSection(true) { Title = title };
                    tableView.Insert(insertPosition++, section);
                }
                switch (answer.Type)
                {
                    case "DESCRIPTION":
                        section.Add(new TVTextCell(true)
                        {
                            Detail = answer.Text,
                        });
                        break;
                    case "RADIO":
                    case "TEXTAREA":
                    case "NUMERIC":
                    case "TEXT":
                        // The editable answer types share one kind of tap cell. Its detail is
                        // bound to the question's Answer, and it opens the typed editor in
                        // EditProperty only while registration is open.
                        var tapCell = new TVTextCell(false)
                        {
                            Text = answer.Text,
                            ShowDisclosure = calendarEvent.RegistrationEnabled,
                            Command = new Command(() =>
                            {
                                EditProperty(answer);
                            }, () => calendarEvent.RegistrationEnabled)
                        };
                        tapCell.SetBinding(TVTextCell.DetailProperty, new Binding { Source = answer, Path = "Answer" });
                        if (!calendarEvent.RegistrationEnabled)
                        {
                            tapCell.IsEnabled = false;
                        }
                        else
                        {
                            // if we change the question in the settings tapCell.IsEnabled will be changed and we need to reset it
                            tapCell.IsEnabled = true;
                        }
                        section.Add(tapCell);
                        break;
                    // CHECKBOX questions go into the current section when headers are in use or
                    // when that section is still empty; in the default group that section is then
                    // renamed to the question text. Otherwise a new section titled with the
                    // question text is inserted after the current one.
                    case "CHECKBOX":
                        TVTableSection targetSection;
                        if (section.Count == 0 || !defaultGroup)
                        {
                            targetSection = section;
                            if (assignTitle & defaultGroup)
                            {
                                targetSection.Title = answer.Text;
                            }
                        } else
                        {
                            // Question in its own Section
                            targetSection = new TVTableSection(true)
                            {
                                Title = answer.Text
                            };
                            tableView.Insert(insertPosition++, targetSection);
                        }
                        // Each choice becomes a switch that shows its stored state and carries the
                        // question as Tag; CheckboxToggled reads that Tag to save a change.
                        foreach (var choice in answer.Choices)
                        {
                            var state = answer.GetState(choice);
                            var switchCell = new TVSwitchCell(false)
                            {
                                Text = choice,
                                Detail = answer.Infos,
                                Tag = answer
                            };
                            switchCell.IsOn = state;
                            if (!calendarEvent.RegistrationEnabled)
                            {
                                // Not possible to change active state
                                switchCell.IsEnabled = false;
                            } else
                            {
                                // Reset because switchCell.IsOn will set switchCell.IsEnabled
                                switchCell.IsEnabled = true;
                            }
                            switchCell.StateChanged += CheckboxToggled;
                            targetSection.Add(switchCell);
                        }
                        if (defaultGroup)
                        {
                            // Let questions with "CHECKBOX" be in the defaultgroup
                            section = null;
                        }
                        break;                        
                }
            }

            // insertPosition has been advanced once for each section inserted above.
            return insertPosition;
        }

        /// <summary>
        /// Inserts the guest-person section at insertPosition, with one cell per guest person
        /// followed by an invite button. Nothing is added when the list is missing, when it is
        /// empty and the event has no registration, or when the user cannot invite anyone.
        /// </summary>
        private void PopulateGuestPersons(CalendarEvent calendarEvent, int insertPosition)
        {
            if (calendarEvent.GuestPersons == null) return;
            if ((calendarEvent.GuestPersons.Length == 0 && !calendarEvent.HasRegistration) || (!calendarEvent.CanInviteGuest && !calendarEvent.CanInviteMember && !calendarEvent.CanInvitePartner)) return;

            TVTableSection section = new TVTableSection(true)
            {
                Title = Localization.Localize.Translate("Event.Group.GuestPersons")
            };
            tableView.Insert(insertPosition++, section);
            foreach (var person in calendarEvent.GuestPersons)
            {
                var cell = new TVMemberCell(person);
                // A tap does nothing while registration is closed. A MEMBER entry can be opened
                // only by a reviewer; other users see a notice instead. Otherwise a new
                // AnswersViewModel loads the person's registration and answers, and the answers
                // page is pushed only after loading completes. A load error shows a notice
                // instead.
                cell.Command = new Command(() =>
                {
                    if (!calendarEvent.RegistrationEnabled) return;
                    if (person.Type.Equals("MEMBER") & !calendarEvent.IsReviewer)
                    {
                        var text = Localization.Localize.Translate("Event.CannotEditOtherMemberRegistration");
                        App.PhoneFeatureService.Notify(text);
                        return;
                    }
                    var answersViewModel = new AnswersViewModel(App.PhoneFeatureService, App.Service, this.viewModel.CalendarEvent, person);
                    answersViewModel.Error += (sender, e) =>
                    {
                        var text = Localization.Localize.Translate("Event.Error.FetchRegistration");
                        App.PhoneFeatureService.Notify(text);
                    };
                    answersViewModel.FetchRegistrationAndAnswersCompleted += (sender, e) =>
                    {
                        var page = new AnswersPage(this.viewModel.CalendarEvent.RegistrationEnabled ? AnswersPage.Mode.ForceModification : AnswersPage.Mode.EnableModification)
                        {
                            BindingContext = answersViewModel
                        };

                        Navigation.PushAsync(page);
                    };
                    answersViewModel.FetchRegistrationAndAnswers();
                });

                section.Add(cell);
            }
            section.Add(new TVButtonCell()
            {
                Text = Localization.Localize.Translate("Event.Action.InviteAnotherPerson"),
                Command = new Command(s =>
                {
                    // Marks the invitation as started from the details page, so the completion
                    // handlers show the event again instead of reopening the participants list.
                    invitationSource = "DETAIL";
                    InviteMember(s, null);
                })
            });
            // Counted as standard, so RemoveQuestionsAndAnswers leaves this section in the table
            // after a decline.
            numberOfStandardSections++;
        }

        /// <summary>
        /// Shows an action sheet with a single choice. Only Add to calendar triggers anything;
        /// Cancel or dismissing the sheet returns another value and is ignored.
        /// </summary>
        public async void OnShare()
        {
            var addToCalendar = Localization.Localize.Translate("Event.Action.AddToCalendar");

            var action = await DisplayActionSheet(null, Localization.Localize.Translate("Action.Cancel"), null, addToCalendar);
            if (action == addToCalendar)
            {
                App.PhoneFeatureService.AddToCalendar(viewModel.CalendarEvent);
            }
        }

        /// <summary>
        /// Opens a modal free-text editor for one named event field, titled from the key "Event."
        /// followed by the field name. The table uses it for AttendingComment. Wrapping the page in
        /// a NavigationPage gives the modal its own navigation bar.
        /// </summary>
        public void EditProperty(string propertyName)
        {
            if (viewModel.CalendarEvent == null)
            {
                return;
            }
            var propModel = new PropertyViewModel(App.PhoneFeatureService, App.Service, viewModel.CalendarEvent)
            {
                Field = propertyName,
                Type = PropertyViewModel.PropertyType.Textarea,
                Title = Localization.Localize.Translate("Event." + propertyName)
            };
            var page = new EditPropertyPage()
            {
                Title = Localization.Localize.Translate("EditProperty.Title.Answer"),
                BindingContext = propModel
            };
            Navigation.PushModalAsync(new NavigationPage(page));
        }

        /// <summary>
        /// Handles taps on the two RSVP choices and on the external-link label. Without an event
        /// the page is closed. With a registration URL, any of the three taps opens that URL.
        /// Otherwise a tap on the choice that differs from the current status broadcasts ACCEPT or
        /// DECLINE, which this page also receives, and confirms with a notice. Tapping the current
        /// choice again does nothing.
        /// </summary>
        public void RSVPTapped(object sender, EventArgs e)
        {
            if (viewModel.CalendarEvent == null)
            {
                Navigation.PopAsync();
                return;
            }
            if (!String.IsNullOrEmpty(viewModel.CalendarEvent.RegistrationUrl))
            {
                App.PhoneFeatureService.Browse(viewModel.CalendarEvent.RegistrationUrl);
                return;
            }

            string msg = null;
            var status = viewModel.CalendarEvent.Attending;
            if (sender == uxRSVPNo && !status.Equals("NO"))
            {
                MessagingCenter.Send<object, CalendarEvent>(this, "DECLINE", viewModel.CalendarEvent);
                msg = Localization.Localize.Translate("Event.Declined");
            } else if (sender == uxRSVPYes && !status.Equals("YES"))
            {
                MessagingCenter.Send<object, CalendarEvent>(this, "ACCEPT", viewModel.CalendarEvent);
                msg = Localization.Localize.Translate("Event.Accepted");
            }
            if (msg != null)
            {
                App.PhoneFeatureService.Notify(msg);
            }
        }

        /// <summary>
        /// Opens a fresh participants page in a busy state, pushes it, and only then starts the
        /// participant fetch, whose completion arrives in OnFetchParticipantsCompleted. The page is
        /// told whether inviting is possible and whether the user is a reviewer. The statistics
        /// action is wired only for events with questions.
        /// </summary>
        private void OnFetchMembers()
        {
            bool canInvite = viewModel.CalendarEvent.CanInviteMember || viewModel.CalendarEvent.CanInviteGuest || viewModel.CalendarEvent.CanInvitePartner;
            participantsPage = new ParticipantsPage(canInvite, viewModel.CalendarEvent.IsReviewer, viewModel.CalendarEvent.HasQuestions)
            {
                Title = Localize.Translate("Event.Attendances"),
                BindingContext = new ParticipantsViewModel(App.PhoneFeatureService)
                {
                    IsBusy = true
                }
            };
            participantsPage.OnAddMember += InviteMember;
            participantsPage.OnSelectMember += OnMemberSelected;
            if (viewModel.CalendarEvent.HasQuestions)
            {
                participantsPage.OnTapStatistics += ShowStatistics;
            }
            Navigation.PushAsync(participantsPage);
            viewModel.FetchParticipants();
        }

        private void OnFetchParticipantsCompleted(object sender, EventArgs e)
        {
            // This relies on OnFetchMembers having created participantsPage before
            // FetchParticipants completes.
            var pageViewModel = participantsPage.BindingContext as ParticipantsViewModel;
            // The busy state ends whatever the outcome. A null member list closes the participants
            // page again. A loaded list fills the page and sets invitationSource, so later
            // invitations return to this list.
            pageViewModel.IsBusy = false;
            if (viewModel.Members != null)
            {
                invitationSource = "PARTICIPANTS";
                participantsPage.Title = Localization.Localize.Translate("Participants.Filter.Attendance.Present");
                pageViewModel.FilteredMembers = viewModel.Members;
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Lists only the invitation kinds the event allows and branches on the text of the chosen
        /// entry; Cancel matches none of them. A member is picked from the directory and confirmed
        /// in OnInviteMember. A guest is entered on InviteGuestPage. A partner invitation is
        /// confirmed here and sent at once.
        /// </summary>
        public async void InviteMember(object sender, EventArgs e)
        {
            var actions = new List<string>();
            string inviteMember = Localization.Localize.Translate("Event.Action.InviteMember");
            string inviteGuest = Localization.Localize.Translate("Event.Action.InviteGuest");
            string invitePartner = Localization.Localize.Translate("Event.Action.InvitePartner");
            if (viewModel.CalendarEvent.CanInviteMember)
            {
                actions.Add(inviteMember);
            }
            if (viewModel.CalendarEvent.CanInviteGuest)
            {
                actions.Add(inviteGuest);
            }
            if (viewModel.CalendarEvent.CanInvitePartner)
            {
                actions.Add(invitePartner);
            }
            // When no invitation kind is allowed, the sheet holds only Cancel.
            var action = await DisplayActionSheet(null, Localization.Localize.Translate("Action.Cancel"), null, actions.ToArray());
            
            if (action == inviteMember)
            {
                var directoryView = new DirectoryPage(inviteMember);
                directoryView.OnMemberSelected += OnInviteMember;
                await Navigation.PushAsync(directoryView);
            }
            else if (action == inviteGuest)
            {
                var guestView = new InviteGuestPage(viewModel.CalendarEvent);
                guestView.OnMemberInvited += OnGuestInvited;
                await Navigation.PushAsync(guestView);
            }
            else if (action == invitePartner)
            {
                // The confirmation text is formatted with the first name of the current member's
                // partner and the event title.
                bool approve = await DisplayAlert(Localization.Localize.Translate("Event.Action.InvitePartner"), string.Format(Localization.Localize.Translate("Event.Action.Invitation.Confirmation"), App.CurrentMember.Partner.FirstName, viewModel.CalendarEvent.Title), "OK", Localization.Localize.Translate("Action.Cancel"));
                if (approve)
                {
                    viewModel.InvitePartner(App.CurrentMember);
                }
            }
        }

        /// <summary>
        /// Confirms the member picked from the directory, then sends the invitation with that
        /// member's uuid and name. The result arrives through InviteMemberCompleted or
        /// InvitationFailed.
        /// </summary>
        private async void OnInviteMember(object sender, MemberEventArgs e)
        {
            bool approve = await DisplayAlert(Localization.Localize.Translate("Event.Action.InviteMember"), string.Format(Localization.Localize.Translate("Event.Action.Invitation.Confirmation"), e.Name, viewModel.CalendarEvent.Title), "OK", Localization.Localize.Translate("Action.Cancel"));
            if (approve)
            {
                viewModel.InviteMember(e.Uuid, e.Name);
            }
        }

        private async void OnMemberInvited(object sender, MemberEventArgs e)
        {
            // Pops the current top page, then either reloads the participants list or shows the
            // event again through the dispatcher. Finally it notifies success with the invitee's
            // name.
            await Navigation.PopAsync();
            // invitationSource must be set before an invitation completes, or Equals throws on
            // null. It is set when inviting from the details section or after the participants are
            // loaded.
            if(invitationSource.Equals("PARTICIPANTS"))
            {
                OnFetchMembers();
            } else
            {
                LBDispatcher.GetInstance().ShowPersonalEvent(viewModel.CalendarEvent);
            }
            
            App.PhoneFeatureService.Notify(string.Format(Localization.Localize.Translate("Event.Action.Invitation.Success"), e.Name));
        }

        private async void OnPartnerInvited(object sender, MemberEventArgs e)
        {
            // no further event allowed
            viewModel.CalendarEvent.CanInvitePartner = false;
            // CanInvitePartner is cleared before navigating, which removes the partner choice from
            // later InviteMember sheets. The rest follows the same return path as a member
            // invitation.
            await Navigation.PopAsync();
            if (invitationSource.Equals("PARTICIPANTS"))
            {
                OnFetchMembers();
            }
            else
            {
                LBDispatcher.GetInstance().ShowPersonalEvent(viewModel.CalendarEvent);
            }

            App.PhoneFeatureService.Notify(string.Format(Localization.Localize.Translate("Event.Action.Invitation.Success"), e.Name));
        }

        /// <summary>
        /// Follows the same return path once InviteGuestPage reports a guest invitation.
        /// </summary>
        private async void OnGuestInvited(object sender, MemberEventArgs e)
        {
            await Navigation.PopAsync();
            if (invitationSource.Equals("PARTICIPANTS"))
            {
                OnFetchMembers();
            }
            else
            {
                LBDispatcher.GetInstance().ShowPersonalEvent(viewModel.CalendarEvent);
            }

            App.PhoneFeatureService.Notify(string.Format(Localization.Localize.Translate("Event.Action.Invitation.Success"), e.Name));
        }

        /// <summary>
        /// Offers actions for a tapped participant, whose Tag holds the attendance state. A
        /// reviewer can mark a PRESENT or UNKNOWN person as not attending, which appears as the
        /// destructive button. A reviewer can also mark an ABSENT or UNKNOWN person as attending,
        /// and view the ticket of a PRESENT person when the event has tickets.
        /// </summary>
        private async void OnMemberSelected(object sender, MemberEventArgs e)
        {
            var actions = new List<string>();
            string cancel = null;

            var personIsNotAttending = string.Format(Localization.Localize.Translate("Event.Action.IsNotAttending"), e.Name);
            var personIsAttending = string.Format(Localization.Localize.Translate("Event.Action.IsAttending"), e.Name);
            var showAnswers = string.Format(Localization.Localize.Translate("Event.Action.ShowAnswers"), e.Name);
            var showTicket = string.Format(Localization.Localize.Translate("Event.Action.ShowTicket"), e.Name);
            // True for a reviewer of an event without questions. It adds Show answers and lets
            // that choice open the answers page even though no questions are loaded.
            bool editAttendingComment = viewModel.CalendarEvent.IsReviewer && !viewModel.CalendarEvent.HasQuestions;

            if (viewModel.CalendarEvent.IsReviewer)
            {
                if (e.Tag.Equals("PRESENT") || e.Tag.Equals("UNKNOWN"))
                {
                    cancel = personIsNotAttending;
                }
                if (e.Tag.Equals("ABSENT") || e.Tag.Equals("UNKNOWN"))
                {
                    actions.Add(personIsAttending);
                }
                if (e.Tag.Equals("PRESENT") && viewModel.CalendarEvent.HasTicket)
                {
                    actions.Add(showTicket);
                }
            }
            if (viewModel.CalendarEvent.HasQuestions | editAttendingComment)
            {
                // Questions are fetched in the background while the sheet is open. If they have
                // not arrived when Show answers is chosen, the choice is ignored below unless
                // editAttendingComment is true.
                if (viewModel.CalendarEvent.HasQuestions && viewModel.CalendarEvent.Questions == null)
                {
                    viewModel.FetchAllDetails();
                }
                actions.Add(showAnswers);
            }

            // No sheet is shown when there is no action for this person.
            if (actions.Count == 0 && cancel == null) return;
            
            var action = await DisplayActionSheet(Localize.Translate("Event.Action.Title.UpdateRegistration"), Localization.Localize.Translate("Action.Cancel"), cancel, actions.ToArray());

            if (action == personIsAttending)
            {
                // The attendance update checks for a uuid but sends the participant's Id; an entry
                // without a uuid is left unchanged.
                if (!String.IsNullOrEmpty(e.Uuid))
                {
                    viewModel.UpdateOrReviewParticipant(e.Id, true);
                }
            } else if (action == personIsNotAttending)
            {
                if (!String.IsNullOrEmpty(e.Uuid))
                {
                    viewModel.UpdateOrReviewParticipant(e.Id, false);
                }
            } else if (action == showAnswers && (viewModel.CalendarEvent.Questions != null || editAttendingComment))
            {
                var answersViewModel = new AnswersViewModel(App.PhoneFeatureService, App.Service, viewModel.CalendarEvent, e.Member);
                // Reviewers get a read-only answers page. A non-reviewer also gets it read-only,
                // while registration is open, for a non-MEMBER entry that appears among the
                // event's guest persons. Every other entry opens in edit mode.
                bool isReadonly = viewModel.CalendarEvent.IsReviewer;
                // Maybe we could edit the answers for a Guest
                if (!isReadonly && viewModel.CalendarEvent.RegistrationEnabled && !e.Member.Type.Equals("MEMBER") && viewModel.CalendarEvent.GuestPersons != null)
                {
                    foreach (var person in viewModel.CalendarEvent.GuestPersons)
                    {
                        if (person.Uuid.Equals(e.Member.Uuid))
                        {
                            isReadonly = true;
                            break;
                        }
                    }
                }
                var answersPage = new AnswersPage(isReadonly ? AnswersPage.Mode.DisableModification : AnswersPage.Mode.EnableModification)
                {
                    BindingContext = answersViewModel
                };

                // Only read-only pages watch for changes. When such a page leaves the navigation
                // stack, rather than being covered by another push, and reports HasChanged, the
                // participants list is refreshed 200 ms later through OnParticipantUpdated.
                if (isReadonly)
                {
                    // Update list if answers or attendance changed
                    answersPage.Disappearing += (sender2, e2) =>
                    {
                        // If we back to prior page
                        if (!Navigation.NavigationStack.Contains(answersPage))
                        {
                            if (answersPage.HasChanged)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                                    {
                                        OnParticipantUpdated(null, null);
                                        return false;
                                    });
                                });
                            }
                        }
                    };
                }

                await Navigation.PushAsync(answersPage);
            } else if (action == showTicket)
            {
                // Fetches the ticket for this participant's registration rather than for the
                // user's own.
                viewModel.FetchTicketUrl(e.Member.Registration);
            }
        }

        /// <summary>
        /// Refreshes the participants list after a change. After 500 ms, on the main thread, it
        /// pops the current page and opens a new participants page with freshly fetched data. The
        /// timer callback returns false, so this runs once.
        /// </summary>
        private void OnParticipantUpdated(object sender, EventArgs e)
        {
            // Participants may still be fetched simultaneously, so we have to wait a little bit
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    OnFetchMembers();
                });
                return false;
            });
        }

        /// <summary>
        /// Builds three series, Yes, No and Unknown, with one point per answer option, and opens
        /// them on a graph page; nothing happens when there are no statistics. A count of zero or
        /// less is passed as NaN instead of a number. An option with Yes 3, No 0 and Unknown 1
        /// therefore yields 3, NaN and 1.
        /// </summary>
        public void ShowStatistics(object sender, EventArgs e)
        {
            var calendarEvent = viewModel.CalendarEvent;
            if (calendarEvent.AnswersStatistics == null || calendarEvent.AnswersStatistics.Count == 0)
            {
                return;
            }

            GraphViewModel graphViewModel = new GraphViewModel();
            foreach (var answerStatistics in calendarEvent.AnswersStatistics)
            {
                graphViewModel.Yes.Add(new XY
                {
                    X = answerStatistics.Option,
                    Y = answerStatistics.Yes > 0 ? answerStatistics.Yes : double.NaN
                });
                graphViewModel.No.Add(new XY
                {
                    X = answerStatistics.Option,
                    Y = answerStatistics.No > 0 ? answerStatistics.No : double.NaN
                });
                graphViewModel.Unknown.Add(new XY
                {
                    X = answerStatistics.Option,
                    Y = answerStatistics.Unknown > 0 ? answerStatistics.Unknown : double.NaN
                });
            }

            GraphPage graphPage = new GraphPage
            {
                BindingContext = graphViewModel
            };

            Navigation.PushAsync(graphPage);
        }

        /// <summary>
        /// Opens a modal editor for one question's answer, mapping the question type to an editor
        /// type. Types not listed in the switch fall back to Text.
        /// </summary>
        public void EditProperty(QuestionAnswer questionAnswer)
        {
            if (viewModel.CalendarEvent == null)
            {
                return;
            }
            
            PropertyViewModel.PropertyType propertyType = PropertyViewModel.PropertyType.Text;
            String value = questionAnswer.Answer;
            switch (questionAnswer.Type)
            {
                case "RADIO":
                    propertyType = PropertyViewModel.PropertyType.Radio;
                    break;
                case "TEXTAREA":
                    propertyType = PropertyViewModel.PropertyType.Textarea;
                    break;
                case "NUMERIC":
                    propertyType = PropertyViewModel.PropertyType.Numeric;
                    if (!int.TryParse(value, out _))
                    {
                        // Set value to null or zero, if value could not be translated into an integer.
                        // If null, no "Remove"-Field will be added on Edit-Screen.
                        value = null;
                    }
                    // After the parse check, an empty value also becomes "0". So "12" stays "12",
                    // while "12.5", other text or no answer all start the numeric editor at "0".
                    if (String.IsNullOrEmpty(value))
                    {
                        value = "0";
                    }
                    break;
                case "TEXT":
                    propertyType = PropertyViewModel.PropertyType.Text;
                    break;
            }
            // The editor receives the question itself, the prepared value, and the question text
            // as its title.
            var propModel = new PropertyViewModel(App.PhoneFeatureService, App.Service, viewModel.CalendarEvent)
            {
                QuestionAnswer = questionAnswer,
                Type = propertyType,
                Title = questionAnswer.Text,
                Value = value
            };
            var page = new EditPropertyPage()
            {
                Title = Localization.Localize.Translate("EditProperty.Title.Answer"),
                BindingContext = propModel
            };
            Navigation.PushModalAsync(new NavigationPage(page));
        }

        /// <summary>
        /// Saves a checkbox change optimistically. The switch is marked busy, the model is updated
        /// at once, and the server call runs in the background. On a fault or a false result, both
        /// the switch and the model return to the old state. On success, the event's
        /// unanswered-questions state is recomputed.
        /// </summary>
        public void CheckboxToggled(object sender, EventArgs e)
        {
            var control = sender as TVSwitchCell;
            if (control == null) return;
            // Switch cells carry their question in Tag; a cell without one is ignored.
            if (!(control.Tag is QuestionAnswer questionAnswer)) return;

            var cancellation = new CancellationTokenSource();
            var cancellationToken = cancellation.Token;
            control.IsBusy = true;
            // The choice is identified by the switch text, which PopulateQuestionsAndAnswers set
            // to the choice string.
            var oldState = questionAnswer.GetState(control.Text);
            questionAnswer.SetState(control.Text, control.IsOnStrict);
            // The continuation runs on the synchronization context captured at this point, the one
            // the toggle handler was called on, so the cell and the model are updated on that
            // thread.
            App.Service.UpdateEventAnswerAsync(viewModel.CalendarEvent, null, viewModel.CalendarEvent.AttendingComment, questionAnswer, control.Text, cancellationToken)
                .ContinueWith(t =>
                    {
                        // IsFaulted is tested first, so Result, which would rethrow the fault, is
                        // read only when the task did not fail.
                        if (t.IsFaulted || !t.Result)
                        {
                            control.IsOn = oldState;
                            questionAnswer.SetState(control.Text, oldState);
                        }
                        else
                        {
                            viewModel.CalendarEvent.CheckHasUnansweredQuestions();
                        }
                        // The busy state is cleared after both outcomes.
                        control.IsBusy = false;
                    }, cancellationToken,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
