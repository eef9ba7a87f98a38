/*
 * Loads and saves the data-sharing configuration for one member, whose id defaults to 0 when no
 * member is given. FetchConfiguration retrieves the configuration, stores it and records its
 * Enable value in IsEnabled. PersistChanges sends the current Configuration, so it is meant to
 * follow a completed fetch; before that, Configuration is null. Fetches and persists use separate
 * token sources, so each cancels only its own earlier pending call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels
{
    public class DataExchangeViewModel: AbstractViewModel
    {
        private readonly IDirectoryService _service;

        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _persistCancelSource;

        private Member Person { get; set; }

        /// <summary>
        /// The last Enable value seen from the server. It is used to decide whether a persist
        /// result should replace Configuration.
        /// </summary>
        private bool IsEnabled { get; set; }

        public ShareConfiguration Configuration { get; private set; }

        public DataExchangeViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Member person) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException("service");
            Person = person;
        }

        public void FetchConfiguration()
        {
            _lastCancelSource?.Cancel();
            IsBusy = true;
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSource.Token;
            _service.FetchShareConfigurationAsync(Person?.Id??0, cancelToken).ContinueWith(OnFetchConfigurationCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Has a token source of its own, so persisting cancels only a pending persist, not a
        /// fetch. IsBusy is not set here.
        /// </summary>
        public void PersistChanges()
        {
            _persistCancelSource?.Cancel();
            _persistCancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = _persistCancelSource.Token;
            _service.UpdateShareConfigurationAsync(Person?.Id ?? 0, Configuration, cancelToken).ContinueWith(OnUpdateConfigurationCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> FetchConfigurationCompleted;


        private void OnFetchConfigurationCompleted(Task<ShareConfiguration> fetchTask)
        {
            IsBusy = false;
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            Configuration = fetchTask.Result;
            // If the service returns a null configuration, this line throws inside the
            // continuation and FetchConfigurationCompleted is not raised.
            IsEnabled = Configuration.Enable;
            FetchConfigurationCompleted?.Invoke(this, new EventArgs());
        }

        private void OnUpdateConfigurationCompleted(Task<ShareConfiguration> updateTask)
        {
            if (updateTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(updateTask.Exception));
                return;
            }

            // The server's copy replaces Configuration only when its Enable differs from the last
            // known value. For example, if IsEnabled is true and the server returns Enable false,
            // Configuration is swapped and listeners are told to refresh. If the server also
            // returns true, the local Configuration object is kept.
            if (IsEnabled != updateTask.Result.Enable)
            {
                Configuration = updateTask.Result;
                FetchConfigurationCompleted?.Invoke(this, new EventArgs());
            }

            // This resynchronizes IsEnabled from whichever Configuration was kept, whether that is
            // the local object or the one just taken from the server.
            IsEnabled = Configuration.Enable;
        }
    }
}
