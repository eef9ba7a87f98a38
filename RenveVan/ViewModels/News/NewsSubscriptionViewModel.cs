using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.News
{
    /// <summary>
    ///     View Model for Subscription list of NewsSources
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NewsSubscriptionViewModel : AbstractViewModel
    {
        #region View Model Management

        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        private readonly IDirectoryService _service;

        /// <summary>
        ///     Backing store for cancel source for directory query/search.
        /// </summary>
        private CancellationTokenSource _lastCancelSourceSubscription, _lastCancelSourceSources, _lastCancelSourcePersist;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="phoneService">
        ///     Service for using features and infrastructure of the phone.
        /// </param>
        public NewsSubscriptionViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(
            phoneService)
        {
            // The service is required; construction fails at once when it is null.
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        #endregion

        #region Data Fetching

        /// <summary>
        /// Loads the user's current subscription; a newer call cancels the pending one so its
        /// result is discarded.
        /// </summary>
        public void FetchSubscription()
        {
            // cancel a running request
            _lastCancelSourceSubscription?.Cancel();

            // set search progress indicator
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelSourceSubscription = new CancellationTokenSource();
            var token = _lastCancelSourceSubscription.Token;
            _service.GetNewsSubscriptionAsync(token)
                .ContinueWith(OnFetchSubscriptionCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnFetchSubscriptionCompleted(Task<IList<NewsSource>> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            // A faulted task returns above, so Result is read only on success; a null list would
            // throw here.
            // The collection is replaced rather than refilled, so bindings need the completed
            // event to pick up the new instance.
            Subscription = new ObservableCollection<NewsSource>(fetchTask.Result.ToList());

            FetchSubscriptionCompleted?.Invoke(this, new EventArgs());
        }

        public void FetchSources()
        {
            // cancel a running request
            _lastCancelSourceSources?.Cancel();

            // set search progress indicator
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelSourceSources = new CancellationTokenSource();
            var token = _lastCancelSourceSources.Token;
            _service.GetNewsSourcesAsync(token)
                .ContinueWith(OnFetchSourcesCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnFetchSourcesCompleted(Task<IList<NewsSource>> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            // The list is copied before wrapping so later edits to the collection do not touch the
            // service's list.
            Sources = new ObservableCollection<NewsSource>(fetchTask.Result.ToList());
            // Sources was just assigned a new collection, so this check never skips the event.
            if (Sources != null) FetchSourcesCompleted?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Subscription Management

        /// <summary>
        /// Subscription must have been fetched first; before that it is null and adding throws.
        /// </summary>
        public void AddSubscription(NewsSource source)
        {
            Subscription.Add(source);
            // Every single add or remove sends the whole list, and a rapid second change cancels
            // the first send.
            PersistSubscription();
        }

        public void RemoveSubscription(NewsSource source)
        {
            Subscription.Remove(source);
            PersistSubscription();
        }

        #endregion
        #region Persist Subscriptions

        private void PersistSubscription()
        {
            // cancel a running request
            _lastCancelSourcePersist?.Cancel();

            // set progress indicator
            IsBusy = true;

            // pass asynchronous persist task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelSourcePersist = new CancellationTokenSource();
            var token = _lastCancelSourcePersist.Token;
            // A snapshot of the list is sent so later changes to the bound collection cannot alter
            // a request in flight.
            _service.UpdateNewsSourcesAsync(Subscription.ToList(), token)
                .ContinueWith(OnPersistSubscriptionCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when persisting preferences fails.
        /// </summary>
        /// <param name="persistTask"></param>
        private void OnPersistSubscriptionCompleted(Task<bool> persistTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // Update local Subscription if Server is not available and local Subscription is empty.
            if (Subscription.Count == 0)
            {
                // An empty list after persisting triggers a reload from the server; this runs
                // before the fault check, so it happens on failure too.
                FetchSubscription();
            }
            
            // handle errors
            if (persistTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(persistTask.Exception));
                return;
            }

            PersistSubscriptionCompleted?.Invoke(this, new EventArgs());
        }

        #endregion

        #region View & Data Interactions

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        ///     Event source announcing the completed subscription fetch.
        /// </summary>
        public event EventHandler<EventArgs> FetchSubscriptionCompleted;

        /// <summary>
        ///     Event source announcing the completed subscription persistence.
        /// </summary>
        public event EventHandler<EventArgs> PersistSubscriptionCompleted;

        public event EventHandler<EventArgs> FetchSourcesCompleted;

        #endregion

        #region Bound Object Accessors

        public ObservableCollection<NewsSource> Subscription { get; private set; }

        public ObservableCollection<NewsSource> Sources { get; private set; }

        /// <summary>
        /// Defaults to true; setting the same value raises no change notification.
        /// </summary>
        public bool IsCustomNewsSubscription
        {
            get => _isCustomNewsSubscription;
            set
            {
                if (value.Equals(_isCustomNewsSubscription))
                    return;

                _isCustomNewsSubscription = value;
                OnPropertyChanged("IsCustomNewsSubscription");
            }
        }
        private bool _isCustomNewsSubscription = true;
        #endregion
    }
}
