/*
 * Holds one social activity as a bindable record. Each property setter compares the new value with
 * its backing field, stores it only when it differs, and then raises PropertyChanged through
 * OnPropertyChanged. StartDate is the only setter with side effects: it also announces
 * MinimumEndDate and, when the new start has a value, moves EndDate through that property's
 * setter. Dates and CanDelete are worked out on every read and raise no notifications of their
 * own. Clone builds a new instance through the same setters, so the StartDate rule runs during
 * copying too.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenveVan.Data
{
    /// <summary>
    /// Editable social activity record; every setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    public class SocialActivity : INotifyPropertyChanged
    {
        private int _id;
        private string _title;
        private string _description;
        private string _beneficiary;
        private string _location;
        private string _link;
        private int _year;
        private string _president;
        /// <summary>
        /// Null means the date is not set; the StartDate setter and Dates branch on HasValue or
        /// null rather than on a default DateTime.
        /// </summary>
        private DateTime? _startDate;
        private DateTime? _endDate;
        private int _amountCollected;
        private int _amountDonated;
        private int _personsServed;
        private int _volunteers;
        private int _hoursWorked;
        private SocialActivityCategory _category;
        private string _status;
        private bool _canEdit;
        
        public int Id
        {
            get => _id;
            set
            {
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }
        
        public string Title
        {
            get => _title;
            set
            {
                // String == compares contents, so assigning an equal string from another instance
                // returns here without an event; null == null also counts as unchanged.
                if (value == _title) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public string Beneficiary
        {
            get => _beneficiary;
            set
            {
                if (value == _beneficiary) return;
                _beneficiary = value;
                OnPropertyChanged();
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                if (value == _location) return;
                _location = value;
                OnPropertyChanged();
            }
        }

        public string Link
        {
            get => _link;
            set
            {
                if (value == _link) return;
                _link = value;
                OnPropertyChanged();
            }
        }

        public int Year
        {
            get => _year;
            set
            {
                if (value == _year) return;
                _year = value;
                OnPropertyChanged();
            }
        }

        public string President
        {
            get => _president;
            set
            {
                if (value == _president) return;
                _president = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the start date moves the end date along and keeps the duration: start 1 March,
        /// end 4 March, new start 10 March gives end 13 March. Clearing the start leaves the end as
        /// it is.
        /// </summary>
        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                // Lifted == on DateTime? treats two nulls as equal and null versus a value as
                // different, so clearing an already empty start raises nothing.
                if (value == _startDate) return;

                // This is saved before _startDate is modified:
                var durationDays = !_endDate.HasValue || !_startDate.HasValue ? 0 : _endDate.Value.Subtract(_startDate.Value).TotalDays;

                _startDate = value;
                // Listeners see StartDate first, then MinimumEndDate, then possibly EndDate,
                // because the EndDate assignment comes last.
                OnPropertyChanged();
                OnPropertyChanged(nameof(MinimumEndDate));

                // If either date was null before this change, durationDays is 0 and the end
                // becomes equal to the new start; for example, with no end set, choosing start 5
                // May gives end 5 May. TotalDays keeps fractions: 08:00 on 1 March to 20:00 on 4
                // March is 3.5 days, so a new start at 08:00 on 10 March gives 20:00 on 13 March.
                if (!_startDate.HasValue) return;

                // Setting the property rather than the field raises the EndDate change
                // notification.
                EndDate = _startDate.Value.AddDays(durationDays);
            }
        }

        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                // No check against StartDate is made here, so an end earlier than the start is
                // stored as given; MinimumEndDate only exposes the lower bound.
                if (value == _endDate) return;
                _endDate = value;
                OnPropertyChanged();
            }
        }

        public int AmountCollected
        {
            get => _amountCollected;
            set
            {
                if (value == _amountCollected) return;
                _amountCollected = value;
                OnPropertyChanged();
            }
        }

        public int AmountDonated
        {
            get => _amountDonated;
            set
            {
                if (value == _amountDonated) return;
                _amountDonated = value;
                OnPropertyChanged();
            }
        }

        public int PersonsServed
        {
            get => _personsServed;
            set
            {
                if (value == _personsServed) return;
                _personsServed = value;
                OnPropertyChanged();
            }
        }

        public int Volunteers
        {
            get => _volunteers;
            set
            {
                if (value == _volunteers) return;
                _volunteers = value;
                OnPropertyChanged();
            }
        }

        public int HoursWorked
        {
            get => _hoursWorked;
            set
            {
                if (value == _hoursWorked) return;
                _hoursWorked = value;
                OnPropertyChanged();
            }
        }

        public SocialActivityCategory Category
        {
            get => _category;
            set
            {
                // Uses static object.Equals because the category may be null; with both non-null,
                // the result depends on how SocialActivityCategory defines Equals.
                if (Equals(value, _category)) return;
                _category = value;
                OnPropertyChanged();
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (value == _status) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (value == _canEdit) return;
                _canEdit = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Depends on StartDate, so the StartDate setter raises the change notification for it.
        /// </summary>
        public DateTime? MinimumEndDate => StartDate;

        /// <summary>
        /// Shallow copy; Category is shared. Year and President are not copied. StartDate is set
        /// before EndDate, so the copied EndDate overwrites the value the StartDate setter derives.
        /// </summary>
        public SocialActivity Clone()
        {
            // The initializer runs after construction, when PropertyChanged has no subscribers, so
            // the notifications raised while copying reach no one.
            return new SocialActivity
            {
                Id = Id,
                Title = Title,
                Description = Description,
                Beneficiary = Beneficiary,
                Location = Location,
                Link = Link,
                StartDate = StartDate,
                EndDate = EndDate,
                AmountCollected = AmountCollected,
                AmountDonated = AmountDonated,
                PersonsServed = PersonsServed,
                Volunteers = Volunteers,
                HoursWorked = HoursWorked,
                Category = Category,
                Status = Status,
                CanEdit = CanEdit
            };
        }

        /// <summary>
        /// Formats as "dd.MM.yyyy - dd.MM.yyyy". With only an end date the text begins with " - ".
        /// Empty when neither date is set.
        /// </summary>
        public string Dates
        {
            get
            {
                var dates = "";
                // The null check comes first, so a missing start leaves dates as "" and an end
                // alone yields " - " plus the end. The dd and MM specifiers pad to two digits, and
                // the dots are literal separators.
                if (StartDate != null) dates = StartDate?.ToString("dd.MM.yyyy");
                if (EndDate != null) dates += " - " + EndDate?.ToString("dd.MM.yyyy");
                return dates;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if CanEdit is true and Status is null.
        /// </summary>
        public bool CanDelete => CanEdit && Status.Equals("PLANNED");
        
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass nothing;
        /// StartDate passes nameof(MinimumEndDate) explicitly because that property has no setter
        /// of its own. The null-conditional Invoke skips the call when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised once per actual change, from within the setter after the field is updated, so
        /// handlers that read the property get the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
