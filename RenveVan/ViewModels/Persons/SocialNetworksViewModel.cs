using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RenveVan.Data;
using RenveVan.Services;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.Persons
{
    /// <summary>
    ///     View Model for editing a member's social networks.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SocialNetworksViewModel : AbstractViewModel
    {
        #region View Model Management

        private readonly IDirectoryService _service;
        private CancellationTokenSource _lastCancelSource;

        public SocialNetworksViewModel(IPhoneFeatureService phoneService, IDirectoryService service,
            Member person) : base(phoneService)
        {
            // Both dependencies are required; a null service or member fails here rather than on
            // the first save.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            Person = person ?? throw new ArgumentNullException(nameof(person));

            // Edits go to a separate copy so the member's stored networks stay unchanged until the
            // server confirms the save.
            Networks = new SocialNetworks();
            Networks.CopyFrom(Person.SocialNetworks);

            // listen for changes to re-evaluate whether saving is possible
            Networks.PropertyChanged += RaiseCanExecuteChanged;

            // The command is enabled only while the edited copy passes validation, re-checked on
            // every property change.
            SaveCommand = new Command(() => { Update(); }, CanExecuteSave);
        }

        /// <summary>
        ///     Unsubscribe event handler.
        /// </summary>
        public void Dispose()
        {
            // Without detaching, the edited copy keeps a reference to this view model through the
            // handler.
            Networks.PropertyChanged -= RaiseCanExecuteChanged;
        }

        #endregion

        #region Data Fetching

        /// <summary>
        ///     Persist an member object's social networks.
        /// </summary>
        public void Update()
        {
            // set search progress indicator
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelSource?.Cancel();
            // Each save gets a fresh source; the previous one is cancelled so only the latest
            // request's continuation runs.
            _lastCancelSource = new CancellationTokenSource();
            var token = _lastCancelSource.Token;
            // The continuation is bound to the same token and to the UI context, so a cancelled
            // save never reaches the completion handler and the handler may touch bound
            // properties.
            _service.UpdateSocialNetworksAsync(Person.Uuid, Networks, token)
                .ContinueWith(OnUpdateCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnUpdateCompleted(Task<SocialNetworks> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            // A completed call with no result is reported as an error rather than treated as
            // success.
            if (fetchTask.Result != null)
            {
                // The server's answer replaces the local edits, so values normalised by the server
                // show up in the form.
                Networks.CopyFrom(fetchTask.Result);

                // persist data locally for offline availability
                Person.SocialNetworks.CopyFrom(Networks);

                SaveCompleted?.Invoke(this, new EventArgs());
            }
            else
            {
                Error?.Invoke(this,
                    new ErrorEventArgs(new Exception(Localize.Translate("SocialNetworks.Message.UnknownError"))));
            }
        }

        #endregion

        #region Command Interactions

        /// <summary>
        ///     Bind UI interaction event.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        ///     Called when reacting to a change in an observed property.
        /// </summary>
        /// <param name="sender">The object from which the event originated.</param>
        /// <param name="e">Event arguments.</param>
        private void RaiseCanExecuteChanged(object sender, object e)
        {
            (SaveCommand as Command)?.ChangeCanExecute();
        }

        /// <summary>
        ///     Called when reacting to a change in an observed property.
        /// </summary>
        /// <returns>
        ///     <c>true</c>, if execute save was caned, <c>false</c> otherwise.
        /// </returns>
        private bool CanExecuteSave()
        {
            // Save stays enabled for exactly as long as the networks report themselves valid.
            return Networks.IsValid();
        }

        #endregion

        #region View & Data Interactions

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        ///     Source of events signalling the save completed state.
        /// </summary>
        public event EventHandler<EventArgs> SaveCompleted;

        #endregion

        #region Bound Object Accessors

        public Member Person { get; }

        public SocialNetworks Networks { get; private set; }

        #endregion
    }
}
