using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.Services;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    ///     View model for an event obtained from the service API.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CalendarEventViewModel : AbstractViewModel
    {
        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        private readonly IDirectoryService _service;

        /// <summary>
        ///     Cancel sources, one for each kind of request.
        /// </summary>
        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _fetchAllDetailsCancelSource;
        private CancellationTokenSource _inviteMemberCancelSource;
        private CancellationTokenSource _invitePartnerCancelSource;
        private CancellationTokenSource _fetchTicketUrlCancelSource;
        private CancellationTokenSource _updateOrReviewParticipantCancelSource;

        public CalendarEventViewModel(IPhoneFeatureService phoneService, IDirectoryService service,
            CalendarEvent calendarEvent) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // Unlike the service, the event is not checked; a null event fails only when a request
            // reads its Id.
            CalendarEvent = calendarEvent;
        }

        #region Preferance Backing Members

        /// <summary>
        ///     Get the calendar event handled by this view model.
        /// </summary>
        public CalendarEvent CalendarEvent { get; }

        /// <summary>
        ///     Get the set of members (as Dictionary) to be shown in a "Member Selection" view.
        ///     The dictionary takes the targetgroup ("members", "absent", "unknown") as the key and
        ///     a list of members as value.
        ///     This set has to be retrieved from the server by calling "FetchParticipants".
        /// </summary>
        /// <value>The memberlist.</value>
        public Dictionary<string, List<Member>> Members { get; private set; }
        #endregion

        #region Data Persistence
        /// <summary>
        ///     Retrieve the list of attending/absent/unknown members for an event from the server.
        ///     Then set the "Members" dictionary and the event's questions and answer statistics.
        /// </summary>
        public void FetchParticipants()
        {
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelSource?.Cancel();
            // Each kind of request has a source of its own, so starting one cancels only a pending
            // request of the same kind.
            _lastCancelSource = new CancellationTokenSource();
            var token = _lastCancelSource.Token;
            _service.GetEventAttendingMembersAsync(CalendarEvent.Id, token)
                .ContinueWith(OnFetchParticipantsCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnFetchParticipantsCompleted(Task<Dictionary<string, List<object>>> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }
            // The result must contain all of "members", "absent", "unknown", "questions" and
            // "statistics"; a missing key throws here inside the UI continuation.
            Members = new Dictionary<string, List<Member>>
            {
                {"members", fetchTask.Result["members"].Cast<Member>().ToList()},
                {"absent", fetchTask.Result["absent"].Cast<Member>().ToList()},
                {"unknown", fetchTask.Result["unknown"].Cast<Member>().ToList()}
            };
            // Entries are cast, not converted, so the service must already deliver Question and
            // AnswerStatistics instances.
            CalendarEvent.AllQuestions = fetchTask.Result["questions"].Cast<Question>().ToList();
            CalendarEvent.AnswersStatistics = fetchTask.Result["statistics"].Cast<AnswerStatistics>().ToList();
            FetchParticipantsCompleted?.Invoke(this, new EventArgs());
        }
        /// <summary>
        ///     Retrieve all details (location, questions, guests) for an event from the server.
        /// </summary>
        public void FetchAllDetails()
        {
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _fetchAllDetailsCancelSource?.Cancel();
            _fetchAllDetailsCancelSource = new CancellationTokenSource();
            var token = _fetchAllDetailsCancelSource.Token;
            _service.GetCompleteEventAsync(CalendarEvent.Id, token)
                .ContinueWith(OnFetchAllDetailsCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnFetchAllDetailsCompleted(Task<CalendarEvent> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            // A null result ends silently: busy is cleared but no completion or error event is
            // raised.
            if (fetchTask.Result != null)
            {
                // Only questions and guests are taken from the full event; other fields of the
                // local event stay as they were.
                CalendarEvent.Questions = fetchTask.Result.Questions;
                CalendarEvent.GuestPersons = fetchTask.Result.GuestPersons;

                FetchAllDetailsCompleted?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        ///     Invites a member to attend an event
        /// </summary>
        public void InviteMember(string memberUuid, string memberName)
        {
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _inviteMemberCancelSource?.Cancel();
            _inviteMemberCancelSource = new CancellationTokenSource();
            var token = _inviteMemberCancelSource.Token;
            // The name is not sent to the server; it is only carried through to the event
            // arguments for messages.
            _service.InviteMemberToEventAsync(CalendarEvent.Id, memberUuid, token)
                .ContinueWith(t => { OnInviteMemberCompleted(t, memberName); }, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="inviteTask"></param>
        private void OnInviteMemberCompleted(Task<bool> inviteTask, string memberName)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (inviteTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(inviteTask.Exception));
                return;
            }

            var e = new MemberEventArgs {Name = memberName};
            // A false result is a refusal by the server, not a fault, and goes to InvitationFailed
            // with the same name.
            if (inviteTask.Result)
                InviteMemberCompleted?.Invoke(this, e);
            else
                InvitationFailed?.Invoke(this, e);
        }
        /// <summary>
        ///     Invites a members partners to an event
        /// </summary>
        public void InvitePartner(Member member)
        {
            // Members without a partner are ignored without any event, so the view gets no
            // feedback.
            if (member.Partner == null)
                return;

            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _invitePartnerCancelSource?.Cancel();
            _invitePartnerCancelSource = new CancellationTokenSource();
            var token = _invitePartnerCancelSource.Token;
            // Only the event id is sent; which partner is invited is decided by the service, and
            // the member is used only for the display name.
            _service.InvitePartnerToEventAsync(CalendarEvent.Id, token)
                .ContinueWith(t => { OnInvitePartnerCompleted(t, member.Partner.FirstName); }, token,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="inviteTask"></param>
        private void OnInvitePartnerCompleted(Task<bool> inviteTask, string partnerName)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (inviteTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(inviteTask.Exception));
                return;
            }

            var e = new MemberEventArgs {Name = partnerName};
            if (inviteTask.Result)
                InvitePartnerCompleted?.Invoke(this, e);
            else
                InvitationFailed?.Invoke(this, e);
        }

        /// <summary>
        ///     Converts a registrationId to a ticket url and deeplinks to open this url by the native default browser.
        /// </summary>
        public void FetchTicketUrl(int registrationId = 0)
        {
            // Unlike the copy in AnswersViewModel, this clears the busy flag in both outcomes.
            IsBusy = true;

            _fetchTicketUrlCancelSource?.Cancel();
            _fetchTicketUrlCancelSource = new CancellationTokenSource();
            var token = _fetchTicketUrlCancelSource.Token;
            _service.GetEventTicketURIAsync(CalendarEvent.Id, registrationId, token)
                .ContinueWith(ticketTask =>
                    {
                        // reset search progress indicator
                        IsBusy = false;

                        // handle ticket retrieval problems; a failed request gives an empty URI
                        if (ticketTask.IsFaulted || string.IsNullOrEmpty(ticketTask.Result))
                        {
                            // Failures show a phone notification instead of raising Error.
                            PhoneService.Notify(Localize.Translate("Event.Error.TicketUnknown"));
                            return;
                        }

                        // deeplink to URL handlind app wherever possible
                        PhoneService.Browse(ticketTask.Result);
                    }, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        ///     Updates or reviews a member's participation in an event
        /// </summary>
        public void UpdateOrReviewParticipant(int memberId, bool isAttending)
        {
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _updateOrReviewParticipantCancelSource?.Cancel();
            _updateOrReviewParticipantCancelSource = new CancellationTokenSource();
            var token = _updateOrReviewParticipantCancelSource.Token;
            _service.UpdateOrReviewParticipantAsync(CalendarEvent.Id, memberId, isAttending, token)
                .ContinueWith(t => { OnUpdateOrReviewParticipantCompleted(t); }, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="updateOrReviewTask"></param>
        private void OnUpdateOrReviewParticipantCompleted(Task<bool> updateOrReviewTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (updateOrReviewTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(updateOrReviewTask.Exception));
                return;
            }
            // A false result raises nothing, so the view cannot tell it apart from a request still
            // running.
            if (updateOrReviewTask.Result)
                UpdateOrReviewParticipantCompleted?.Invoke(this, new EventArgs());
        }
        #endregion
        #region User Interaction
        /// <summary>
        ///     Event source announcing an error.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        ///     Event source announcing the completed fetch of the attendees
        /// </summary>
        public event EventHandler<EventArgs> FetchParticipantsCompleted;

        /// <summary>
        ///     Event source announcing the completed fetch of event details (location, questions, guests)
        /// </summary>
        public event EventHandler<EventArgs> FetchAllDetailsCompleted;

        /// <summary>
        ///     Event source announcing the completed member invitation.
        /// </summary>
        public event EventHandler<MemberEventArgs> InviteMemberCompleted;

        /// <summary>
        ///     Event source announcing the completed partner invitation.
        /// </summary>
        public event EventHandler<MemberEventArgs> InvitePartnerCompleted;

        /// <summary>
        ///     Event source announcing the failed invitation.
        /// </summary>
        public event EventHandler<MemberEventArgs> InvitationFailed;

        /// <summary>
        ///     Event source announcing the completed persistence of the registration.
        /// </summary>
        public event EventHandler<EventArgs> UpdateOrReviewParticipantCompleted;

        #endregion
    }
}
