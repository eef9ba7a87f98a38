/*
 * Backs the form for inviting a guest to a calendar event. The four text fields start empty and
 * notify bindings only when they change; names and email can be typed or taken from a contact
 * picked in the phone's address book. CanInvite validates the fields and fills ValidationErrors.
 * InviteGuest sends the trimmed fields for CalendarEvent and reports the service's answer through
 * InviteGuestCompleted, or a fault through Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.Services;
using Xamarin.Forms;

namespace RenveVan.ViewModels.Events
{
    public class InviteGuestViewModel : AbstractViewModel
    {
        private readonly IDirectoryService _service;

        private string _firstName;
        private string _lastName;
        private string _email;
        private string _message;
        /// <summary>
        /// Built once for the type and shared by every instance.
        /// </summary>
        private static readonly Regex ValidEmailRegex = CreateValidEmailRegex();

        #region  Properties

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (value == _firstName) return;
                _firstName = value;
                OnPropertyChanged();
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (value == _lastName) return;
                _lastName = value;
                OnPropertyChanged();
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message) return;
                _message = value;
                OnPropertyChanged();
            }
        }

        public string ValidationErrors { get; private set; }

        #endregion Properties

        #region Events

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<InviteGuestCompletedEventArgs> InviteGuestCompleted;

        public class InviteGuestCompletedEventArgs : EventArgs
        {
            public bool Success { get; set; }
        }

        #endregion Events

        #region Constructor

        public InviteGuestViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));

            // Starting every field empty lets CanInvite call Trim without a null check.
            FirstName = string.Empty;
            LastName = string.Empty;
            Email = string.Empty;
            Message = string.Empty;

            // The contact chosen after PickFromAddressBook arrives through this event.
            phoneService.PickFromAddressBookCompleted += OnContactSelected;
        }

        #endregion

        #region Methods
        public CalendarEvent CalendarEvent { get; set; }

        public bool CanInvite
        {
            get
            {
                // Reading this property rebuilds ValidationErrors as a side effect, with one
                // localized line per failed field joined by newlines; read it before showing
                // ValidationErrors, which raises no change notice of its own.
                var errors = new List<string>();
                if (string.IsNullOrEmpty(FirstName.Trim())) errors.Add(Localization.Localize.Translate("InviteGuest.Message.EnterFirstName"));
                if (string.IsNullOrEmpty(LastName.Trim())) errors.Add(Localization.Localize.Translate("InviteGuest.Message.EnterLastName"));
                // An empty, whitespace-only or malformed address all add the same email message.
                if (string.IsNullOrEmpty(Email.Trim()) || !EmailIsValid(Email.Trim())) errors.Add(Localization.Localize.Translate("InviteGuest.Message.EnterEmail"));
                if (string.IsNullOrEmpty(Message.Trim())) errors.Add(Localization.Localize.Translate("InviteGuest.Message.EnterMessage"));
                ValidationErrors = string.Join("\n", errors);

                return string.IsNullOrEmpty(ValidationErrors);
            }
        }

        private static Regex CreateValidEmailRegex()
        {
            const string pattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
                                 + @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
                                 + @"@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

            return new Regex(pattern, RegexOptions.IgnoreCase);
        }

        private bool EmailIsValid(string emailAddress)
        {
            return ValidEmailRegex.IsMatch(emailAddress);
        }

        private CancellationTokenSource _lastCancelSource;

        public void InviteGuest()
        {
            // A new invite drops the previous one's continuation, so only the newest reply clears
            // IsBusy and raises an event.
            _lastCancelSource?.Cancel();
            IsBusy = true;
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _lastCancelSource.Token;
            // This method does not check CanInvite; the fields are sent trimmed as they stand, and
            // CalendarEvent must already be set, since its Id is read.
            _service.InviteGuestToEventAsync(CalendarEvent.Id, FirstName.Trim(), LastName.Trim(), Email.Trim(), Message.Trim(), cancellationToken).ContinueWith(OnInviteGuestCompleted,
                cancellationToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnInviteGuestCompleted(Task<bool> inviteGuestTask)
        {
            IsBusy = false;
            if (inviteGuestTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(inviteGuestTask.Exception));
                return;
            }

            // Success is the service's own answer; a fault raises Error instead of this event.
            InviteGuestCompleted?.Invoke(this, new InviteGuestCompletedEventArgs() { Success = inviteGuestTask.Result });
        }

        public void PickFromAddressBook()
        {
            // The picker is opened on the main thread, whichever thread calls this.
            Device.BeginInvokeOnMainThread(() => {
                PhoneService.PickFromAddressBook();
            });
        }

        /// <summary>
        /// Message is left as typed; only the names and the email come from the contact.
        /// </summary>
        private void OnContactSelected(object sender, MemberEventArgs e)
        {
            // A contact field that is missing becomes empty, as CanInvite calls Trim on it.
            FirstName = e.FirstName ?? string.Empty;
            LastName = e.LastName ?? string.Empty;
            Email = e.Email ?? string.Empty;
        }

        #endregion Methods
    }
}
