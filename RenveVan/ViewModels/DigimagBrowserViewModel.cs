/*
 * Loads the list of digimags from the directory service into a collection the view binds to.
 * LoadDigimags cancels any pending load and starts a new one whose continuation runs on the
 * caller's synchronization context. On success, the continuation refills the existing collection
 * and raises LoadCompleted; on failure it raises Error and leaves the collection unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels
{
    public class DigimagBrowserViewModel: AbstractViewModel
    {
        protected readonly IDirectoryService Service;

        private CancellationTokenSource _lastCancelSource;

        public DigimagBrowserViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            Service = service ?? throw new ArgumentNullException("service");

            // The collection is created once and only refilled afterwards, so bindings made before
            // the first load keep receiving updates.
            Digimags = new ObservableCollection<Digimag>();
        }

        public ObservableCollection<Digimag> Digimags { get; private set; }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> LoadCompleted;


        public void LoadDigimags()
        {
            // Cancelling the previous source skips its continuation, so only the latest load's
            // results reach the collection.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSource.Token;
            Service.GetDigimagsAsync(cancelToken).ContinueWith(OnLoadCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLoadCompleted(Task<System.Collections.Generic.IList<Digimag>> loadTask)
        {
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            // Clearing and re-adding in place raises collection-changed notifications, one for the
            // reset and then one for each item.
            Digimags.Clear();
            loadTask.Result.ForEach(digimag =>
            {
                Digimags.Add(digimag);
            });
            LoadCompleted?.Invoke(this, new EventArgs());
        }
    }
}
