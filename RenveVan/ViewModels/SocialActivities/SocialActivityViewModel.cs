/*
 * Edits one club social activity and saves, publishes or deletes it through IDirectoryService. It
 * works on the result of Clone on a given activity, or on a new planned one when none is given.
 * Three commands drive the actions, and their availability is recomputed whenever the activity
 * raises PropertyChanged. Publish and delete ask for confirmation on Page first. Each action marks
 * the view model busy, cancels the continuation of any earlier action, and reports through its own
 * completion event or Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Localization;
using RenveVan.Data;
using RenveVan.Helpers;
using RenveVan.Services;
using Xamarin.Forms;

namespace RenveVan.ViewModels.SocialActivities
{
    public class SocialActivityViewModel : AbstractViewModel
    {
        private readonly IDirectoryService _service;
        protected Club Club;
        private CancellationTokenSource _lastCancelSource;

        public ICommand SaveCommand { get; set; }

        public ICommand PublishCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler<EventArgs> SaveCompleted;

        public event EventHandler<EventArgs> PublishCompleted;

        public event EventHandler<EventArgs> DeleteCompleted;

        public string AmountCurrency { get; }

        /// <summary>
        /// Zero formats as only the quoted currency and a space, because # placeholders drop zero
        /// digits, and 1234 gives "€ 1,234" under a comma-grouping culture.
        /// </summary>
        public string AmountFormat { get { return "'" + AmountCurrency + "' ##,#"; } }

        public SocialActivity SocialActivity { get; }

        public ObservableCollection<SocialActivityCategory> Categories { get; }

        /// <summary>
        /// Must be set before PublishCommand or DeleteCommand runs, because both show their dialogs
        /// on it.
        /// </summary>
        public Page Page { get; set; }

        public SocialActivityViewModel(
            IPhoneFeatureService phoneService,
            IDirectoryService service,
            Club club,
            string amountCurrency,
            SocialActivity socialActivity,
            IList<SocialActivityCategory> categories) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException("service");
            Club = club ?? throw new ArgumentNullException("club");
            // A null currency defaults to "€".
            AmountCurrency = amountCurrency ?? "€";

            if (socialActivity != null)
            {
                SocialActivity = socialActivity.Clone();
            }
            else
            {
                // A new activity is planned and editable. Its Id is not above zero, so
                // DeleteCommand stays disabled until it has one.
                SocialActivity = new SocialActivity
                {
                    StartDate = DateTime.Now,
                    EndDate = DateTime.Now,
                    Status = "PLANNED",
                    CanEdit = true
                };

                // The first category with Id 98 is preselected, and Category stays unset when none
                // matches. Categories must not be null, because both this loop and the collection
                // below read it.
                foreach (var c in categories)
                {
                    if (c.Id == 98)
                    {
                        SocialActivity.Category = c;
                        break;
                    }
                }
            }

            Categories = new ObservableCollection<SocialActivityCategory>(categories);

            // Any property change re-evaluates all three commands, and Dispose must detach this
            // handler, or SocialActivity keeps a reference to this view model.
            SocialActivity.PropertyChanged += RaiseCanExecuteChanged;
            SaveCommand = new Command(() => {
                // The save is blocked with a notice only when the end is strictly before the
                // start. Equal dates pass, and a null EndDate makes the comparison false, so the
                // save goes ahead.
                if (SocialActivity.EndDate < SocialActivity.StartDate)
                {
                    PhoneService.Notify(Localize.Translate("SocialActivity.Message.EndDateBeforeStartDate"));
                }
                else
                {
                    Update();
                }
            }, CanExecuteSave);
            PublishCommand = new Command(async () =>
            {
                // Only "Yes" publishes. "Later" leaves the activity unchanged.
                bool yesPressed = await Page.DisplayAlert(Localize.Translate("Action.Publish"), Localize.Translate("SocialActivity.Message.WarningPublish"), Localize.Translate("Action.Yes"), Localize.Translate("Action.Later"));
                if (yesPressed)
                {
                    Publish();
                }
            }, CanExecutePublish);
            DeleteCommand = new Command(async () =>
            {
                bool yesPressed = await Page.DisplayAlert(Localize.Translate("Action.Delete"), Localize.Translate("SocialActivity.Message.WarningDelete"), Localize.Translate("Action.Yes"), Localize.Translate("Action.No"));
                if (yesPressed)
                {
                    Delete();
                }
            }, CanExecuteDelete);
        }

        public void Dispose()
        {
            SocialActivity.PropertyChanged -= RaiseCanExecuteChanged;
        }

        /// <summary>
        /// Shares one cancel source with Publish and Delete, so starting any action drops the
        /// pending continuation of another, and the newest completion clears IsBusy.
        /// </summary>
        public void Update()
        {
            IsBusy = true;
            
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // The false flag saves without publishing, and Publish sends the same call with true.
            _service.UpdateClubActivityAsync(Club.Id, SocialActivity, false, cancelToken).ContinueWith(OnUpdateCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnUpdateCompleted(Task<bool> fetchTask)
        {
            IsBusy = false;
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
            }
            else if (fetchTask.Result)
            {
                SaveCompleted?.Invoke(this, new EventArgs());
            }
            else
            {
                // A false result from the service has no detail, so a generic localized error is
                // raised.
                Error?.Invoke(this, new ErrorEventArgs(new Exception(Localize.Translate("SocialActivity.Message.UnknownError"))));
            }
        }

        public void Publish()
        {
            IsBusy = true;

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            _service.UpdateClubActivityAsync(Club.Id, SocialActivity, true, cancelToken).ContinueWith(OnPublishCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnPublishCompleted(Task<bool> fetchTask)
        {
            IsBusy = false;
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
            }
            else if (fetchTask.Result)
            {
                PublishCompleted?.Invoke(this, new EventArgs());
            }
            else
            {
                Error?.Invoke(this, new ErrorEventArgs(new Exception(Localize.Translate("SocialActivity.Message.UnknownError"))));
            }
        }

        public void Delete()
        {
            IsBusy = true;

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            _service.DeleteClubActivityAsync(Club.Id, SocialActivity, cancelToken).ContinueWith(OnDeleteCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnDeleteCompleted(Task<bool> fetchTask)
        {
            IsBusy = false;
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
            }
            else if (fetchTask.Result)
            {
                DeleteCompleted?.Invoke(this, new EventArgs());
            }
            else
            {
                Error?.Invoke(this, new ErrorEventArgs(new Exception(Localize.Translate("SocialActivity.Message.UnknownError"))));
            }
        }

        /// <summary>
        /// The object-typed second parameter lets this method serve as a
        /// PropertyChangedEventHandler through delegate contravariance.
        /// </summary>
        private void RaiseCanExecuteChanged(object sender, object e)
        {
            ((Command)SaveCommand)?.ChangeCanExecute();
            ((Command)PublishCommand)?.ChangeCanExecute();
            ((Command)DeleteCommand)?.ChangeCanExecute();
        }

        private bool CanExecuteSave()
        {
            // Requires a non-empty title and a start date. EndDate is checked only when the
            // command runs.
            return !String.IsNullOrEmpty(SocialActivity.Title) && SocialActivity.StartDate.HasValue;
        }

        private bool CanExecutePublish()
        {
            // Status must equal "PLANNED" exactly, and at least one figure must be positive.
            // Volunteers 3 with every other figure 0 enables publishing.
            return SocialActivity.Status.Equals("PLANNED") && (SocialActivity.AmountCollected > 0 || SocialActivity.AmountDonated > 0 || SocialActivity.PersonsServed > 0 || SocialActivity.Volunteers > 0 || SocialActivity.HoursWorked > 0);
        }

        private bool CanExecuteDelete()
        {
            return SocialActivity.Id > 0;
        }
    }
}
