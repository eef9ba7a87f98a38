/*
 * Keeps the member's calendar of events loaded and turns it into app-wide signals: today, tomorrow
 * and soon notices, an unanswered count on the app badge, and whether tickets can be reviewed.
 * Loads come from a three-hour timer, LoadEventsCommand or direct calls. Messenger messages accept
 * or decline events, or ask for the signals to be sent again. Attendance replies change the event
 * at once and roll back if the service rejects them, and Stop ends reloads, pending continuations
 * and subscriptions.
 */
using RenveVan.Data;
using RenveVan.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveVan.ViewModels.Events
{
    public class CalendarViewModel : CalendarEventsViewModel
    {
        private Command _loadEventsCommand;
        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _replyCancelSource;
        private bool _stopped;

        #region Events

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        /// <summary>
        /// Carries no data; it only marks that a load succeeded and its signals were sent.
        /// </summary>
        public class LoadCompletedEventArgs : EventArgs
        {

        }

        #endregion

        #region Constructor

        public CalendarViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService, service)
        {
            // ACCEPT and DECLINE carry the event to answer; PING_EVENTS recomputes the signals
            // from the entries already loaded.
            MessagingCenter.Subscribe<object, CalendarEvent>(this, "ACCEPT", delegate (object sender, CalendarEvent calendarEvent)
            {
                UpdateAttending(calendarEvent, true);
            });
            MessagingCenter.Subscribe<object, CalendarEvent>(this, "DECLINE", delegate (object sender, CalendarEvent calendarEvent)
            {
                UpdateAttending(calendarEvent, false);
            });
            MessagingCenter.Subscribe<object>(this, "PING_EVENTS", delegate (object sender)
            {
                SignalUpdatedEvents();
            });

            // Returning true keeps the timer running until Stop.
            Device.StartTimer(TimeSpan.FromHours(3), () =>
            {
                if (_stopped) return false;
                LoadCalendar();
                return true; // Repeat
            });
        }

        #endregion

        #region Methods

        public void LoadCalendar()
        {
            // Cancels whatever load or attendance call is still pending, since they share one
            // token source; only the newest request reaches its continuation. Replies have their
            // own.
            _lastCancelSource?.Cancel();
            // Listeners learn that a refresh is underway before the request starts.
            MessagingCenter.Send<AbstractViewModel>(this, "EVENTS_UPDATING");
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            Service.LoadCalendarAsync(cancellationToken).ContinueWith(OnLoadCompleted,
                cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLoadCompleted(Task<IList<CalendarEvent>> loadTask)
        {
            // On a fault the old entries stay, no signals are sent and LoadCompleted is not
            // raised; Error carries the task's AggregateException.
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            SetEntries(loadTask.Result);
            SignalUpdatedEvents();
            LoadCompleted?.Invoke(this, new LoadCompletedEventArgs());
        }

        public Command LoadEventsCommand
        {
            // Created on first use and enabled only while not busy.
            get { return _loadEventsCommand ?? (_loadEventsCommand = new Command(ExecuteLoadEventsCommand, () => !IsBusy)); }
        }

        private void ExecuteLoadEventsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            LoadEventsCommand.ChangeCanExecute();

            LoadCalendar();

            IsBusy = false;
            LoadEventsCommand.ChangeCanExecute();
        }

        public void UpdateAttending(CalendarEvent calendarEvent, bool isAttending)
        {
            // Events without registration ignore replies, so their Attending value is not changed
            // here.
            if (!calendarEvent.RegistrationEnabled) return;
            // Attending changes before the call so the reply shows at once; the continuation puts
            // back the previous value when the service faults or returns false, and then refreshes
            // the signals either way.
            var oldAttending = calendarEvent.Attending;
            calendarEvent.Attending = isAttending ? "YES" : "NO";
            // A later reply cancels this reply's rollback continuation; a calendar load does not.
            _replyCancelSource?.Cancel();
            _replyCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _replyCancelSource.Token;
            Service.UpdateCalendarAsync(calendarEvent, cancellationToken).ContinueWith((Task<bool> t) =>
            {
                if (t.IsFaulted || !t.Result) calendarEvent.Attending = oldAttending;
                SignalUpdatedEvents();
            }, cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public QrCodeResponse ConfirmAttendance(string barcode, CalendarEvent calendarEvent)
        {
            // Shares the load token source, so this request drops a pending calendar load's
            // continuation and is itself cancelled by the next load, confirmation or Stop.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            var response = new QrCodeResponse { Success = false };
            // Blocks the caller until the continuation has copied the service's response; if the
            // token is cancelled first, Wait throws OperationCanceledException, and a faulted
            // service task makes Wait throw an AggregateException.
            Service.ConfirmAttendance(barcode, calendarEvent, cancellationToken).ContinueWith((t) =>
            {
                response = t.Result;
            }, cancellationToken).Wait(cancellationToken);
            return response;
        }

        /// <summary>
        /// Ends this calendar when its member signs out: no more replies, reloads or signals.
        /// </summary>
        public void Stop()
        {
            // The timer reads this at its next tick and returns false, so the repeating reloads
            // end at that tick rather than at once.
            _stopped = true;
            _lastCancelSource?.Cancel();
            _replyCancelSource?.Cancel();
            MessagingCenter.Unsubscribe<object, CalendarEvent>(this, "ACCEPT");
            MessagingCenter.Unsubscribe<object, CalendarEvent>(this, "DECLINE");
            MessagingCenter.Unsubscribe<object>(this, "PING_EVENTS");
        }

        private void SignalUpdatedEvents()
        {
            // The badge is cleared first, so with no entries it stays at zero and no event
            // messages are sent.
            PhoneService.UpdateApplicationBadge(0);
            if (Entries == null) return;
            var today = DateTime.Today;
            var tomorrow = DateTime.Today.AddDays(1);
            var soonLimit = DateTime.Today.AddDays(10);
            var unansweredLimit = DateTime.Today.AddMonths(1);
            bool canReview = false;

            int unansweredCount = 0;
            foreach (var group in GroupedEntries)
            {
                foreach (var calendarEvent in group.Events)
                {
                    // canReview becomes true when any event with MetaId 0 both allows review and
                    // has a ticket.
                    if (calendarEvent.MetaId == 0) canReview |= calendarEvent.CanReview && calendarEvent.HasTicket;
                    // Both dates are taken at midnight, so Days is a whole count of days from
                    // today; a negative value means the event started earlier.
                    var dayDifference = (calendarEvent.StartDate.Date - today).Days;
                    var dayDifferenceEnd = dayDifference;
                    if (calendarEvent.EndDate.HasValue)
                        dayDifferenceEnd = (calendarEvent.EndDate.Value.Date - today).Days;
                    // Each event gets at most one notice, checked in this order; soon means it
                    // starts after today and within ten days, or its registration deadline falls
                    // from today to ten days ahead. An event that started two days ago and ends
                    // tomorrow gives -2 and 1, so it counts as today.
                    if (dayDifference == 0 || (dayDifference < 0 && dayDifferenceEnd >= 0))
                        MessagingCenter.Send<AbstractViewModel, CalendarEvent>(this, "EVENT_TODAY", calendarEvent);
                    else if (calendarEvent.StartDate.Date == tomorrow)
                        MessagingCenter.Send<AbstractViewModel, CalendarEvent>(this, "EVENT_TOMORROW", calendarEvent);
                    else if ((calendarEvent.StartDate > today && calendarEvent.StartDate.Date <= soonLimit) ||
                        (calendarEvent.RegistrationDueDate != null &&
                         calendarEvent.RegistrationDueDate.Value >= today && calendarEvent.RegistrationDueDate.Value <= soonLimit))
                        MessagingCenter.Send<AbstractViewModel, CalendarEvent>(this, "EVENT_SOON", calendarEvent);

                    // Each event adds at most one to the count: either it has open questions with
                    // registration enabled, or it takes registration, has no YES or NO answer, and
                    // starts or has its registration deadline within the next month.
                    if (calendarEvent.HasUnansweredQuestions && calendarEvent.RegistrationEnabled)
                        unansweredCount++;
                    else if (calendarEvent.HasRegistration && (calendarEvent.Attending != "YES" && calendarEvent.Attending != "NO") &&
                    ((calendarEvent.StartDate > today && calendarEvent.StartDate.Date <= unansweredLimit) ||
                        (calendarEvent.RegistrationDueDate != null &&
                         calendarEvent.RegistrationDueDate.Value >= today && calendarEvent.RegistrationDueDate.Value <= unansweredLimit)))
                        unansweredCount++;
                }
            }

            // The final count replaces the zero set at the start, and listeners receive the same
            // count and the review flag.
            PhoneService.UpdateApplicationBadge(unansweredCount);
            MessagingCenter.Send<AbstractViewModel, int>(this, "EVENTS_UNANSWERED", unansweredCount);
            MessagingCenter.Send<AbstractViewModel, bool>(this, "CAN_REVIEW_EVENT_TICKETS", canReview);
        }

        #endregion
    }
}
