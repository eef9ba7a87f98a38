/*
 * Backs the form for creating a calendar event: it fetches the calendars a member may post to,
 * keeps the location picker in step with the chosen calendar, and submits the event.
 * InitializeEvent prepares a NewEvent and watches its Calendar, GetNewEventData fills Calendars,
 * and CreateEvent sends a valid event. Results come back on the calling synchronization context
 * through Error, CreateEventCompleted or CreateEventFailed.
 */
using RenveVan.Data;
using RenveVan.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveVan.ViewModels.Events
{
    public class CreateEventViewModel : AbstractViewModel
    {
        protected readonly IDirectoryService Service;

        public ObservableCollection<NewEventData.Calendar> Calendars { get; private set;  }
        public ObservableCollection<NewEventData.CalendarLocation> Locations { get; private set; }

        public NewEvent Event { get; private set; }

        #region Events

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> CreateEventCompleted;
        public event EventHandler<EventArgs> CreateEventFailed;

        #endregion

        #region Constructor

        public CreateEventViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            Service = service;
            // Locations is created once and after that only cleared and refilled, so a binding to
            // it keeps working; Calendars stays null until the first successful fetch.
            Locations = new ObservableCollection<NewEventData.CalendarLocation>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts at DateTime.MinValue, so the first InitializeEvent always starts a blank event.
        /// </summary>
        private DateTime LastInitializeEvent;

        public void InitializeEvent()
        {
            Locations.Clear();
            // The old event is unhooked so that its later changes no longer rebuild Locations.
            if (Event != null) Event.PropertyChanged -= Event_PropertyChanged;

            // A form reopened within two hours keeps a copy of the previous input; reopening after
            // 90 minutes copies it, while reopening after three hours starts fresh.
            var previousEvent = DateTime.Now.Subtract(LastInitializeEvent).TotalHours < 2 ? Event : null;
            if (previousEvent != null)
            {
                Event = new NewEvent(previousEvent);
                // The handler is attached only below, so the copied calendar's locations are
                // filled here explicitly.
                PopulateLocations();
            }
            else Event = new NewEvent();

            Event.PropertyChanged += Event_PropertyChanged;
            LastInitializeEvent = DateTime.Now;
        }

        private CancellationTokenSource _lastCancelSource;

        public void GetNewEventData()
        {
            // GetNewEventData and CreateEvent share one token source, so starting either drops the
            // other's pending continuation.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            Service.GetCreateEventDataAsync(cancellationToken).ContinueWith(OnGetNewEventDataCompleted,
                cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnGetNewEventDataCompleted(Task<NewEventData> getTask)
        {
            if (getTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(getTask.Exception));
                return;
            }

            // Calendars is replaced rather than filled, so the change is announced for bindings
            // made before this.
            Calendars = new ObservableCollection<NewEventData.Calendar>(getTask.Result.Calendars);
            OnPropertyChanged(nameof(Calendars));
        }

        public void CreateEvent()
        {
            // A null or invalid event sends nothing and raises no event.
            if (!(Event?.IsValid ?? false)) return;

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            Service.CreateEventAsync(Event, cancellationToken).ContinueWith(OnCreateEventCompleted,
                cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnCreateEventCompleted(Task<bool> createTask)
        {
            if (createTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(createTask.Exception));
                return;
            }

            // A completed call reports the service's answer: true raises CreateEventCompleted and
            // false raises CreateEventFailed.
            if (createTask.Result)
                CreateEventCompleted?.Invoke(this, new EventArgs());
            else
                CreateEventFailed?.Invoke(this, new EventArgs());
        }

        private void Event_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NewEvent.Calendar)) PopulateLocations();
        }

        private void PopulateLocations()
        {
            Locations.Clear();
            // Without a calendar the picker is empty, with no placeholder and no Other entry.
            if (Event.Calendar == null) return;

            foreach (var location in Event.Calendar.Locations)
                Locations.Add(location);

            // The list opens with an empty placeholder with Id -2 and ends with a localized Other
            // entry with Id -1, around the calendar's own locations.
            Locations.Insert(0, new NewEventData.CalendarLocation { Id = -2, Name = "" });
            Locations.Add(new NewEventData.CalendarLocation { Id = -1, Name = "📍 " + Localization.Localize.Translate("CreateEvent.Field.Location.Other") });
        }

        #endregion
    }
}
