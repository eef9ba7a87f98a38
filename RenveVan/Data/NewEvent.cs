/*
 * Holds the form state for creating an event and raises PropertyChanged on each change so bound
 * views update. The date and time setters keep the parts consistent. Moving StartDate shifts
 * EndDate and RegistrationDate by their old offsets. Changing StartTime on a single-day event
 * keeps the duration. EnforceProperEndTime keeps a same-day end at least 30 minutes after the
 * start. IsValid needs a calendar and a title, and both setters notify it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenveVan.Data
{
    public class NewEvent : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults: tomorrow from 12:00 to 13:30, with registration open until 23:59 today.
        /// </summary>
        public NewEvent()
        {
            _startDate = _endDate = DateTime.Today.AddDays(1);
            _startTime = new TimeSpan(12, 0, 0);
            _endTime = new TimeSpan(13, 30, 0);
            _registrationDate = DateTime.Today;
            _registrationTime = new TimeSpan(23, 59, 0);
        }

        /// <summary>
        /// Copies the schedule, calendar and location but not the title, description or options. It
        /// assigns through the setters, so their cascades run along the way. The later explicit
        /// assignments of EndDate, EndTime and RegistrationDate then replace the values those
        /// cascades set.
        /// </summary>
        public NewEvent(NewEvent skeleton)
        {
            StartDate = skeleton.StartDate;
            StartTime = skeleton.StartTime;
            WholeDay = skeleton.WholeDay;
            EndDate = skeleton.EndDate;
            EndTime = skeleton.EndTime;
            RegistrationDate = skeleton.RegistrationDate;
            RegistrationTime = skeleton.RegistrationTime;
            Calendar = skeleton.Calendar;
            Location = skeleton.Location;
        }

        private NewEventData.Calendar _calendar;
        public NewEventData.Calendar Calendar
        {
            get => _calendar;
            set
            {
                // Reference comparison; setting the same calendar again raises no events. IsValid
                // is notified too because it depends on Calendar.
                if (value == _calendar)
                    return;
                _calendar = value;
                OnPropertyChanged();
                OnPropertyChanged("IsValid");
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (value == _title)
                    return;
                _title = value;
                OnPropertyChanged();
                OnPropertyChanged("IsValid");
            }
        }

        private System.DateTime _startDate;
        public System.DateTime StartDate
        {
            get => _startDate;
            set
            {
                if (value == _startDate)
                    return;
                // The offsets are taken before the start changes, so end and registration keep
                // their distance. Example: start 10 May, end 12 May, registration 8 May; a new
                // start of 20 May gives end 22 May and registration 18 May. A registration date
                // earlier than today is clamped to today.
                var duration = _endDate.Subtract(_startDate).TotalDays;
                var registrationDuration = _registrationDate.Subtract(_startDate).TotalDays;
                _startDate = value;
                OnPropertyChanged("StartDate");
                // MinimumEndDate and MaximumRegistrationDate are computed from StartDate and have
                // no setters, so they are notified here.
                OnPropertyChanged("MinimumEndDate");
                EndDate = _startDate.AddDays(duration);
                OnPropertyChanged("MaximumRegistrationDate");
                var newRegistrationDate = _startDate.AddDays(registrationDuration);
                RegistrationDate = newRegistrationDate < MinimumRegistrationDate ? MinimumRegistrationDate : newRegistrationDate;
            }
        }

        private TimeSpan _startTime;
        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                if (value == _startTime)
                    return;
                var oldStartTime = _startTime;
                _startTime = value;
                OnPropertyChanged();
                // Only for single-day events. Example: 12:00–13:30 with the start moved to 14:00
                // gives an end of 15:30.
                if (_startDate.CompareTo(_endDate) == 0)
                {
                    var durationTime = _endTime.Subtract(oldStartTime);
                    var newEndTime = _startTime.Add(durationTime);
                    // If the shifted end is not after the start or passes midnight (Days not 0),
                    // EnforceProperEndTime decides instead. Example: 90 minutes from 23:00 would
                    // be 24:30, so the end becomes 23:30.
                    if (newEndTime > _startTime && newEndTime.Days == 0)
                        EndTime = newEndTime;
                    else
                        EnforceProperEndTime();
                }
            }
        }

        private bool _wholeDay;
        public bool WholeDay
        {
            get => _wholeDay;
            set
            {
                if (value == _wholeDay)
                    return;
                _wholeDay = value;
                OnPropertyChanged();
            }
        }

        private System.DateTime _endDate;
        public System.DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (value == _endDate)
                    return;
                _endDate = value;
                OnPropertyChanged();
                // A change of date can make the event a same-day one, so the end time is checked
                // again.
                EnforceProperEndTime();
            }
        }

        private TimeSpan _endTime;
        public TimeSpan EndTime
        {
            get => _endTime;
            set
            {
                if (value == _endTime)
                    return;
                _endTime = value;
                OnPropertyChanged();
                EnforceProperEndTime();
            }
        }

        private System.DateTime _registrationDate;
        public System.DateTime RegistrationDate
        {
            get => _registrationDate;
            set
            {
                if (value == _registrationDate)
                    return;
                _registrationDate = value;
                OnPropertyChanged();
            }
        }

        private TimeSpan _registrationTime;
        public TimeSpan RegistrationTime
        {
            get => _registrationTime;
            set
            {
                if (value == _registrationTime)
                    return;
                _registrationTime = value;
                OnPropertyChanged();
            }
        }

        private NewEventData.CalendarLocation _location;
        public NewEventData.CalendarLocation Location
        {
            get => _location;
            set
            {
                if (value == _location)
                    return;
                _location = value;
                OnPropertyChanged();
            }
        }

        private string _description;
        public string Description
        {
           get => _description;
            set
            {
                if (value == _description)
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        private bool _optionHidden;
        public bool OptionHidden
        {
            get => _optionHidden;
            set
            {
                if (value == _optionHidden)
                    return;
                _optionHidden = value;
                OnPropertyChanged();
            }
        }

        private bool _optionAllowGuests;
        public bool OptionAllowGuests
        {
            get => _optionAllowGuests;
            set
            {
                if (value == _optionAllowGuests)
                    return;
                _optionAllowGuests = value;
                OnPropertyChanged();
            }
        }

        private bool _optionAccompanied;
        public bool OptionAccompanied
        {
            get => _optionAccompanied;
            set
            {
                if (value == _optionAccompanied)
                    return;
                _optionAccompanied = value;
                OnPropertyChanged();
            }
        }

        private bool _optionMeal;
        public bool OptionMeal
        {
            get => _optionMeal;
            set
            {
                if (value == _optionMeal)
                    return;
                _optionMeal = value;
                OnPropertyChanged();
            }
        }

        private bool _optionNumberPersons;
        public bool OptionNumberPersons
        {
            get => _optionNumberPersons;
            set
            {
                if (value == _optionNumberPersons)
                    return;
                _optionNumberPersons = value;
                OnPropertyChanged();
            }
        }

        public DateTime MinimumStartDate
        {
            // Tomorrow, the same day the constructor uses as the default start.
            get => DateTime.Today.AddDays(1);
        }

        public DateTime MinimumEndDate
        {
            get => StartDate;
        }

        public DateTime MinimumRegistrationDate
        {
            get => DateTime.Today;
        }

        public DateTime MaximumRegistrationDate
        {
            // Registration should end by the day before the start.
            get => StartDate.AddDays(-1);
        }

        public bool IsValid
        {
            get => (Calendar != null && !string.IsNullOrEmpty(Title));
        }

        /// <summary>
        /// Applies only when start and end are on the same date. If the end is less than 30 minutes
        /// after the start, it becomes start plus 30 minutes. When that passes midnight, the event
        /// is pinned to 23:25–23:55; a start of 23:50 gives 24:20, so that pinned slot is used.
        /// </summary>
        private void EnforceProperEndTime()
        {
            if (StartDate.CompareTo(EndDate) != 0)
                return;
            var minimumDurationTime = new TimeSpan(0, 30, 0);
            if (EndTime < StartTime.Add(minimumDurationTime))
            {
                var newStart = StartTime;
                var newEnd = newStart.Add(minimumDurationTime);
                // Assigning StartTime below runs that setter's own cascade before EndTime is
                // assigned.
                if (newEnd.Days == 1)
                {
                    newEnd = new System.TimeSpan(23, 55, 00);
                    newStart = new System.TimeSpan(23, 25, 00);
                }
                StartTime = newStart;
                EndTime = newEnd;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
