using System;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using Localization;
using Xamarin.Forms;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    ///     A special detail view model class adding the comment and value of the
    ///     answers provided by the (potential) attendee.
    /// </summary>
    /// <seealso cref="RenveVan.ViewModels.Events.CalendarEventViewModel" />
    public class AnswersViewModel : AbstractViewModel
    {
        #region View Model Management

        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        protected readonly IDirectoryService Service;

        /// <summary>
        /// One source each for fetching, attendance updates and ticket lookups, so starting one
        /// cancels only a pending request of the same kind.
        /// </summary>
        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _updateAttendingStatusCancelSource;
        private CancellationTokenSource _fetchTicketUrlCancelSource;

        public AnswersViewModel(IPhoneFeatureService phoneService, IDirectoryService service,
            CalendarEvent calendarEvent, Member person) : base(phoneService)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
            CalendarEvent = calendarEvent ?? throw new ArgumentNullException(nameof(calendarEvent));
            Person = person ?? throw new ArgumentNullException(nameof(person));
        }

        #endregion

        #region Data Persistence

        /// <summary>
        /// Unlike the other requests here this does not set IsBusy, so no progress indicator is
        /// shown while loading.
        /// </summary>
        public void FetchRegistrationAndAnswers()
        {
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var token = _lastCancelSource.Token;
            Service.FetchRegistrationAndAnswersAsync(CalendarEvent.Id, Person.Id, token)
                .ContinueWith(OnFetchCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnFetchCompleted(Task<RegistrationAnswers> fetchTask)
        {
            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }
            // Only "YES" and "NO" change IsAttending; any other value leaves the previous state,
            // which is null until first set.
            switch (fetchTask.Result.Attending)
            {
                case "YES":
                    IsAttending = true;
                    break;
                case "NO":
                    IsAttending = false;
                    break;
            }

            // Clearing first ensures the comment is the only additional entry after reloading, not
            // appended to stale data.
            Person.AdditionalInformation = null;
            Person.AddAdditionalInformation("comment", fetchTask.Result.AttendingComment);
            CalendarEvent.AllQuestions = fetchTask.Result.Questions;
            // Answers is copied into an array, so later changes to the fetched list do not affect
            // the member.
            Person.Answers = fetchTask.Result.Answers.ToArray();
            FetchRegistrationAndAnswersCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Clears IsBusy on completion but never sets it, so the indicator depends on the caller.
        /// </summary>
        public void UpdateAttendingStatus(bool isAttending)
        {
            _updateAttendingStatusCancelSource?.Cancel();
            _updateAttendingStatusCancelSource = new CancellationTokenSource();
            var token = _updateAttendingStatusCancelSource.Token;
            Service.UpdateOrReviewParticipantAsync(CalendarEvent.Id, Person.Id, isAttending, token)
                .ContinueWith(t => { OnUpdateAttendingStatusCompleted(t); }, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnUpdateAttendingStatusCompleted(Task<bool> updateTask)
        {
            // reset busy indicator
            IsBusy = false;

            // handle errors
            if (updateTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(updateTask.Exception));
                return;
            }

            UpdateAttendingStatusCompleted?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Event Tickets

        /// <summary>
        /// A registration id of 0 is passed as is; how the service treats it is decided there.
        /// </summary>
        public void FetchTicketUrl(int registrationId = 0)
        {
            _fetchTicketUrlCancelSource?.Cancel();
            _fetchTicketUrlCancelSource = new CancellationTokenSource();
            var token = _fetchTicketUrlCancelSource.Token;
            // Failures show a phone notification instead of raising Error, so Error subscribers
            // never see ticket problems.
            Service.GetEventTicketURIAsync(CalendarEvent.Id, registrationId, token)
                .ContinueWith(ticketTask =>
                    {
                        // handle ticket retrieval problems; a failed request gives an empty URI
                        if (ticketTask.IsFaulted || string.IsNullOrEmpty(ticketTask.Result))
                        {
                            PhoneService.Notify(Localize.Translate("Event.Error.TicketUnknown"));
                            return;
                        }

                        // deeplink to URL handlind app wherever possible
                        PhoneService.Browse(ticketTask.Result);
                    }, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion

        #region User Interaction
        /// <summary>
        ///     Event source announcing an error.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        ///<summary>
        ///     Event source announcing the completed fetch of the registration (with all additional event data).
        /// </summary>
        public event EventHandler<EventArgs> FetchRegistrationAndAnswersCompleted;


        /// <summary>
        ///     Event source announcing the completed persistence of the registration.
        /// </summary>
        public event EventHandler<EventArgs> UpdateAttendingStatusCompleted;

        #endregion

        #region Interface Binding

        public CalendarEvent CalendarEvent { get; }

        public Member Person { get; }

        public bool? IsAttending { get; set; }

        #endregion

    }
}
