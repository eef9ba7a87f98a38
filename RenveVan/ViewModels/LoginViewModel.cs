/*
 * Collects the multi-district choice, username and password for sign-in. It validates them through
 * CanSignIn, and DoLogin then calls the directory service's login. The district list always begins
 * with a blank placeholder with Id 0, followed by each of the four fixed district ids that the
 * service reports as active. The login result is a username string: an empty or null result means
 * the login failed. Listeners get that string through DoLoginCompleted whether or not
 * authentication succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Services;

namespace RenveVan.ViewModels
{
    public class LoginViewModel : AbstractViewModel
    {

        public readonly IDirectoryService Service;

        /// <summary>
        /// A value of 0 selects the blank placeholder, which CanSignIn rejects.
        /// </summary>
        private int _currentMultiDistrict;
        private string _username;
        private string _password;
        private bool _isAuthenticated;

        private CancellationTokenSource _lastCancelSource;

        public ObservableCollection<MultiDistrict> MultiDistricts { get; }

        public int CurrentMultiDistrict
        {
            get => _currentMultiDistrict;
            set
            {
                if (value == _currentMultiDistrict)
                    return;
                _currentMultiDistrict = value;
                OnPropertyChanged(nameof(CurrentMultiDistrict));
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                if (value == _username)
                    return;
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (value == _password)
                    return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            private set
            {
                if (value == _isAuthenticated)
                    return;
                _isAuthenticated = value;
                OnPropertyChanged(nameof(IsAuthenticated));
            }
        }

        public string ValidationErrors { get; private set; }

        /// <summary>
        /// Reading this property rebuilds ValidationErrors as a side effect, so read it before
        /// ValidationErrors. For example, with no district chosen and an empty username, there are
        /// two translated messages joined by a newline, and the result is false.
        /// </summary>
        public bool CanSignIn
        {
            get
            {
                var errors = new List<string>();
                if (CurrentMultiDistrict == 0)
                    errors.Add(Localization.Localize.Translate("Login.Message.ChooseMultiDistrict"));
                if (string.IsNullOrEmpty(Username))
                    errors.Add(Localization.Localize.Translate("Login.Message.EnterUsername"));
                if (string.IsNullOrEmpty(Password))
                    errors.Add(Localization.Localize.Translate("Login.Message.EnterPassword"));
                ValidationErrors = string.Join("\n", errors);
                return string.IsNullOrEmpty(ValidationErrors);
            }
        }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<LoginCompletedEventArgs> DoLoginCompleted;

        public LoginViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            Service = service ?? throw new ArgumentNullException("service");
            // The placeholder has Id 0 and a single-space name so that the picker can show an
            // empty first entry.
            MultiDistricts = new ObservableCollection<MultiDistrict> { new MultiDistrict { Id = 0, Name = " " } };
            var multiDistricts = new[] { 102, 103, 111, 114 };
            foreach (var m in multiDistricts)
            {
                // Districts that the service reports as inactive are left out entirely, so they
                // cannot be selected.
                if (service.IsActive(m))
                    this.MultiDistricts.Add(new MultiDistrict { Id = m, Name = Localization.Localize.Translate("Login.MD." + m.ToString()) });
            }
            // These assignments run the setters, which raise change notifications for any value
            // that differs from the field defaults, such as the change from null to the empty
            // string.
            CurrentMultiDistrict = 0;
            Username = string.Empty;
            Password = string.Empty;
        }

        public void DoLogin()
        {
            // Cancelling the previous source skips the earlier attempt's continuation. This stops
            // a late earlier reply from setting IsAuthenticated after a newer attempt.
            _lastCancelSource?.Cancel();
            IsBusy = true;
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSource.Token;
            Service.LoginAsync(CurrentMultiDistrict, Username, Password, cancelToken).ContinueWith(OnDoLoginCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Only the password is cleared; the username and the chosen district stay filled in for
        /// the next sign-in.
        /// </summary>
        public void DoSignOut()
        {
            IsAuthenticated = false;
            Password = string.Empty;
            Service.Logout();
        }

        private void OnDoLoginCompleted(Task<string> loginTask)
        {
            IsBusy = false;
            if (loginTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loginTask.Exception));
                return;
            }

            // A fetch that completed without an exception but returned an empty name marks the
            // user as not authenticated. DoLoginCompleted is still raised, with its Authenticated
            // property false.
            IsAuthenticated = !string.IsNullOrEmpty(loginTask.Result);
            DoLoginCompleted?.Invoke(this, new LoginCompletedEventArgs { UserName = loginTask.Result });
        }

        public class MultiDistrict
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class LoginCompletedEventArgs : EventArgs
        {
            public string UserName { get; set; }
            public bool Authenticated => !string.IsNullOrEmpty(UserName);
        }
    }
}
