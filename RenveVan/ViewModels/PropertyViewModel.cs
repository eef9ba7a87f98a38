/*
 * Edits one value, either a member's profile field or an answer on a calendar event, and saves it
 * through IDirectoryService. The constructor chosen sets the mode. With a member and a field name,
 * the constructor loads the current value into Value or Address. With a calendar event, the
 * constructor saves answers for the current user when no person is given, or for another
 * participant when one is given. Persist picks the save path from that mode, and all saves share
 * one cancel source, so only the latest save's continuation runs. Countries are fetched separately
 * and cached in a static list that every instance reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Localization;
using RenveVan.Data;
using RenveVan.Helpers;
using RenveVan.Services;
using Xamarin.Forms;

namespace RenveVan.ViewModels
{
    public class PropertyViewModel : AbstractViewModel
    {
        public enum PropertyType
        {
            None,
            Text,
            Numeric,
            Radio,
            Textarea,
            Email,
            Telephone,
            Url,
            NullableYearDate,
            StructuredAddress
        }

        private readonly IDirectoryService _service;
        private readonly CalendarEvent _calendarEvent;
        /// <summary>
        /// A static cache shared by all instances. OnFetchCountriesCompleted fills it, and the
        /// member constructor copies it, so a later instance has countries without fetching.
        /// </summary>
        private static List<Country> AllCountries;
        private bool _hasStates;
        private string _field;
        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _countriesCancelSource;

        public ObservableCollection<Country> Countries { get; private set; }

        public bool HasStates
        {
            get { return _hasStates;  }
            set
            {
                _hasStates = value;
                OnPropertyChanged("HasStates");
            }
        }

        /// <summary>
        /// In member mode, the names PrivateAddress and BusinessAddress load a clone of the
        /// matching address into Address, and every other name loads into Value. Any exception is
        /// swallowed, which leaves Value and Address as they were.
        /// </summary>
        public string Field
        {
            get { return _field; }
            set
            {
                _field = value;
                if (_calendarEvent != null)
                {
                    try
                    {
                        Value = _calendarEvent.GetProperty(_field);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        if (_field.Equals("PrivateAddress"))
                        {
                            // A clone is taken so that editing Address does not change Person's
                            // components before a successful save.
                            Address = Person.PrivateAddressComponents.Clone();
                        }
                        else if (_field.Equals("BusinessAddress"))
                        {
                            Address = Person.BusinessAddressComponents.Clone();
                        }
                        else
                        {
                            Value = Person.GetProperty(_field);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public QuestionAnswer QuestionAnswer { get; set; }

        public PropertyType Type { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }

        public Address Address { get; set; }

        public string OriginalValue { get; set; }

        public Member Person { get; private set; }

        public bool PersistAutomatically { get; set; } = true;

        public bool UpdateNeedsEmailConfirmation { get; set; }

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler PersistMemberPropertyCompleted;

        public event EventHandler FetchCountriesCompleted;

        public PropertyViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Member person, string field) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException("service");
            Person = person ?? throw new ArgumentException("person");
            Field = field ?? throw new ArgumentException("field");
            // Captured after the Field setter has loaded Value, so it is null for address fields.
            // PersistOtherParticipantEventAnswer uses it as its rollback target.
            OriginalValue = Value;
            // A lifted comparison with null is false, so Countries stays null until FetchCountries
            // completes when nothing is cached.
            if (AllCountries?.Count > 0)
            {
                Countries = new ObservableCollection<Country>(AllCountries);
            }
        }

        public PropertyViewModel(IPhoneFeatureService phoneService, IDirectoryService service, CalendarEvent calendarEvent) : this(phoneService, service, calendarEvent, null)
        {
        }

        public PropertyViewModel(IPhoneFeatureService phoneService, IDirectoryService service, CalendarEvent calendarEvent, Member person) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException("service");
            _calendarEvent = calendarEvent ?? throw new ArgumentNullException("calendarEvent");
            // A null person means the answer is the current user's own. Field is not set by this
            // constructor.
            Person = person;
        }

        public void Persist()
        {
            if (_calendarEvent != null)
            {
                if (Person == null)
                {
                    PersistPersonalEventAnswer();
                }
                else
                {
                    PersistOtherParticipantEventAnswer();
                }
                // This runs right after the request starts, so it sees the locally applied answer
                // even if the save later rolls back.
                _calendarEvent.CheckHasUnansweredQuestions();
            }
            else
            {
                PersistMemberProperty();
            }
        }

        /// <summary>
        /// The answer is applied locally before the request is sent. It is rolled back to the old
        /// value if the call faults or returns false. A value never entered is saved as empty.
        /// </summary>
        private void PersistPersonalEventAnswer()
        {
            string oldValue;
            if (QuestionAnswer == null)
            {
                oldValue = _calendarEvent.GetProperty(Field);
                _calendarEvent.SetProperty(Field, (Value ?? string.Empty).Trim());
            }
            else
            {
                oldValue = QuestionAnswer.Answer;
                QuestionAnswer.Answer = (Value ?? string.Empty).Trim();
            }

            // One cancel source is shared by every save in this instance. Cancelling it stops
            // the continuation of a superseded request, so a late rollback cannot overwrite a
            // newer answer.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // Sends no person id and the event's current AttendingComment, together with
            // QuestionAnswer, which is null for a plain event field. A failure only rolls back and
            // raises no Error.
            _service.UpdateEventAnswerAsync(_calendarEvent, null, _calendarEvent.AttendingComment, QuestionAnswer, null, cancelToken).ContinueWith(t =>
            {
                if (t.IsFaulted || !t.Result)
                {
                    if (QuestionAnswer == null)
                    {
                        _calendarEvent.SetProperty(Field, oldValue);
                    }
                    else
                    {
                        QuestionAnswer.Answer = oldValue;
                    }
                }
            }, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void PersistOtherParticipantEventAnswer()
        {
            string oldValue = null;
            string personComment = null;
            if (QuestionAnswer == null)
            {
                // For another participant with no question, the trimmed value is sent as that
                // person's comment and nothing local changes beforehand. A failure then resets
                // Value to OriginalValue.
                personComment = (Value ?? string.Empty).Trim();
            }
            else
            {
                oldValue = QuestionAnswer.Answer;
                QuestionAnswer.Answer = (Value ?? string.Empty).Trim();
            }

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            _service.UpdateEventAnswerAsync(_calendarEvent, Person.Id, personComment, QuestionAnswer, null, cancelToken).ContinueWith(t =>
            {
                if (t.IsFaulted || !t.Result)
                {
                    if (QuestionAnswer != null)
                    {
                        QuestionAnswer.Answer = oldValue;
                    }
                    else
                    {
                        Value = OriginalValue;
                    }
                }
            }, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void PersistMemberProperty()
        {
            // Cleared in OnPersistMemberPropertyCompleted. If a newer save cancels this
            // continuation, the newer completion clears it instead.
            IsBusy = true;

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // A non-null Address means the Field setter chose an address field, so the structured
            // overload is used.
            if (Address == null)
            {
                _service.UpdateMemberPropertyAsync(Person.Id, _field, Value, cancelToken).ContinueWith(OnPersistMemberPropertyCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                _service.UpdateMemberPropertyAsync(Person.Id, _field, Address, cancelToken).ContinueWith(OnPersistMemberPropertyCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void OnPersistMemberPropertyCompleted(Task<UpdateProfileFieldResponse> fetchTask)
        {
            IsBusy = false;
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }
            // A null response is treated as a failure with code UNKNOWN.
            UpdateProfileFieldResponse result = fetchTask.Result ?? new UpdateProfileFieldResponse
            {
                Success = false,
                ErrorCode = "UNKNOWN"
            };
            if (!result.Success)
            {
                // The key is built from the code, such as "Person.Error.UNKNOWN", and the raw code
                // is used when no translation comes back. A message "{0} is invalid" with
                // CleanValue "abc" becomes "abc is invalid".
                string message = Localize.Translate("Person.Error." + result.ErrorCode);
                if (string.IsNullOrEmpty(message))
                {
                    message = result.ErrorCode;
                }
                if (message.IndexOf("{0}") >= 0)
                {
                    message = string.Format(message, result.CleanValue);
                }
                Error?.Invoke(this, new ErrorEventArgs(new Exception(message)));
            }
            else
            {
                if (Address == null)
                {
                    // The server's cleaned value replaces what was typed, so the shown value
                    // matches the stored one.
                    Value = result.CleanValue;
                }
                else
                {
                    Address = result.CleanAddress;
                }
                // This code arrives with Success true, so it is a notice and not an error. The
                // flag is never reset here.
                if (result.ErrorCode == "VALIDATE_EMAIL")
                {
                    UpdateNeedsEmailConfirmation = true;
                }
                if (!string.IsNullOrEmpty(result.Username))
                {
                    // Subscribers registered for <object, string> on "USERNAME_CHANGED" receive
                    // the new username.
                    MessagingCenter.Send<object, string>(this, "USERNAME_CHANGED", result.Username);
                }
                PersistMemberPropertyCompleted?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Has a cancel source of its own, so fetching countries cancels only a pending fetch of
        /// countries, not a pending save.
        /// </summary>
        public void FetchCountries()
        {
            _countriesCancelSource?.Cancel();
            _countriesCancelSource = new CancellationTokenSource();
            var cancelToken = _countriesCancelSource.Token;
            _service.GetAddressCountriesAsync(cancelToken).ContinueWith(OnFetchCountriesCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnFetchCountriesCompleted(Task<IList<Country>> fetchTask)
        {
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
            }
            else
            {
                // Replacing the static cache means later instances start with this list. Countries
                // is replaced without a property change, and FetchCountriesCompleted is what
                // signals it.
                AllCountries = fetchTask.Result.ToList();
                Countries = new ObservableCollection<Country>(AllCountries);
                FetchCountriesCompleted?.Invoke(this, new EventArgs());
            }
        }
    }
}
