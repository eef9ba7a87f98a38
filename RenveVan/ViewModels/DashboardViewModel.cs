/*
 * Backs the dashboard: member data, the news feed, the custom-news subscription flag and the
 * member inbox. It is a process-wide singleton reached through GetInstance. Each load cancels the
 * previous request of its kind and starts a service call whose continuation runs on the caller's
 * synchronization context and is tied to the new token. A superseded request's continuation is
 * therefore skipped, and only the latest result updates state and raises events. Successful news
 * loads schedule another background refresh an hour later, and successful inbox operations trigger
 * an inbox reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using Localization;
using Xamarin.Forms;

namespace RenveVan.ViewModels
{
    public class DashboardViewModel: AbstractViewModel
    {
        /// <summary>
        /// Holds the single instance shared by every caller of GetInstance.
        /// </summary>
        private static DashboardViewModel _instance;
        private readonly IDirectoryService _service;

        /// <summary>
        /// Backing field for Member, which raises a change notification whenever it is replaced.
        /// </summary>
        private Member _member;

        private bool _isAuthenticated;
        /// <summary>
        /// Starts as true until CheckIsCustomNewsSubscription reports otherwise.
        /// </summary>
        private bool _isCustomNewsSubscription = true;

        /// <summary>
        /// Each source belongs to the newest pending request of its kind and is cancelled when a
        /// newer request of that kind starts.
        /// </summary>
        private CancellationTokenSource _lastCancelSourceMemberData;
        private CancellationTokenSource _lastCancelSourceNews;
        private CancellationTokenSource _lastCancelSourceCustomNewsSubscription;
        /// <summary>
        /// Shared by LoadInbox, ConfirmInboxOperation and DismissInboxOperation, so starting any
        /// one of these cancels whichever of them is still pending.
        /// </summary>
        private CancellationTokenSource _lastCancelInbox;

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> LoadMemberCompleted;
        public event EventHandler<EventArgs> LoadNewsCompleted;
        public event EventHandler<EventArgs> LoadInboxCompleted;

        public Member Member
        {
            get => _member;
            set
            {
                // Only a non-null value equal to the current member is skipped. Assigning null
                // always raises a change notification, even when the member is already null.
                if (value != null && value.Equals(_member))
                    return;
                _member = value;
                OnPropertyChanged(nameof(Member));
            }
        }

        public ObservableCollection<NewsArticle> News { get; private set; }

        public bool IsAuthenticated
        {
            get => _isAuthenticated;
            set
            {
                if (value.Equals(_isAuthenticated))
                    return;
                _isAuthenticated = value;
                OnPropertyChanged(nameof(IsAuthenticated));
            }
        }

        public bool IsCustomNewsSubscription
        {
            get => _isCustomNewsSubscription;
            set
            {
                if (value.Equals(_isCustomNewsSubscription))
                    return;
                _isCustomNewsSubscription = value;
                OnPropertyChanged(nameof(IsCustomNewsSubscription));
            }
        }

        public ObservableCollection<InboxOperationItem> InboxItems { get; private set; }

        /// <summary>
        /// Only the first call's services are used; later calls return the existing instance and
        /// ignore their arguments.
        /// </summary>
        public static DashboardViewModel GetInstance(IPhoneFeatureService phoneService, IDirectoryService service)
        {
            return _instance ?? (_instance = new DashboardViewModel(phoneService, service));
        }

        private DashboardViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            _service = service;
        }

        public void LoadMemberData(string username)
        {
            // Cancelling the older source skips its continuation, because that continuation was
            // registered with its own token. A slow older response therefore cannot overwrite the
            // newer one or clear IsBusy early.
            _lastCancelSourceMemberData?.Cancel();
            IsBusy = true;
            _lastCancelSourceMemberData = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSourceMemberData.Token;
            _service.GetMemberAsync(username, cancelToken).ContinueWith(OnLoadMemberDataCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called by the task completion event. Handles erorrs that occurred during load and bubbles them up.
        /// Once successfull, calls the completion event to inform the view of changes.
        /// </summary>
        private void OnLoadMemberDataCompleted(Task<Member> loadTask)
        {
            IsBusy = false;
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            Member = loadTask.Result;

            // A null member still clears IsBusy and replaces Member, but it does not raise
            // LoadMemberCompleted.
            if (Member != null)
                LoadMemberCompleted?.Invoke(this, new EventArgs());
        }

        public void LoadNews(bool backgroundRefresh = false)
        {
            _lastCancelSourceNews?.Cancel();
            // A background refresh sets IsBusy to false rather than true, so the view shows no
            // busy state for it.
            IsBusy = !backgroundRefresh;
            _lastCancelSourceNews = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSourceNews.Token;
            _service.LoadNewsAsync(cancelToken).ContinueWith(OnLoadNewsCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called by the task completion event. Handles erorrs that occurred during load and bubbles them up.
        /// Once successfull, calls the completion event to inform the view of changes.
        /// </summary>
        private void OnLoadNewsCompleted(Task<System.Collections.Generic.IList<NewsArticle>> loadTask)
        {
            IsBusy = false;
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }

            // News is replaced with a new collection rather than refilled, and the property raises
            // no change notification. Views therefore pick up the new list through
            // LoadNewsCompleted.
            News = new ObservableCollection<NewsArticle>(loadTask.Result.ToList());
            // The release-notes article is inserted before listeners are told, so it appears first
            // in the list they read.
            ExtendNews();
            LoadNewsCompleted?.Invoke(this, new EventArgs());

            // Returning false makes the timer fire once. Because each successful load schedules
            // the next one, refreshes continue roughly hourly until a load fails or is superseded.
            Device.StartTimer(TimeSpan.FromHours(1), () =>
            {
                LoadNews(true);
                return false;
            });
        }

        /// <summary>
        /// Prepends a release-notes article when a new version is installed. For example, Android
        /// with version "1.2.3" and a "de" locale gives deutsch/RenveVanMobile/Android/1-2-3.html.
        /// </summary>
        private void ExtendNews()
        {
            if (PhoneService.IsNewVersionInstalled())
            {
                var path = Device.RuntimePlatform == Device.Android ? "Android/" : "IOS/";
                path += PhoneService.GetPackageVersion().Replace('.', '-') + ".html";
                string lang = "english/";

                // Only the first two characters of the locale are used, so the locale must be at
                // least two characters long. Any language other than de, fr or it keeps the
                // english folder.
                switch (Localize.Locale.Substring(0, 2))
                {
                    case "de":
                        lang = "deutsch/";
                        break;
                    case "fr":
                        lang = "francais/";
                        break;
                    case "it":
                        lang = "italiano/";
                        break;
                    default:
                        break;
                }

                News.Insert(0, new NewsArticle {
                    Title = Localize.Translate("Application.NewVersion.Installed"),
                    Author = "RenveVan",
                    AuthorPhoto = "https://m.renvevan.example/appicon.jpg",
                    Date = DateTime.Now,
                    Media = "https://m.renvevan.example/banner-new-version.jpg",
                    Url = "https://www.renvevan.example/resources/documentation/" + lang + "RenveVanMobile/" + path
                });
            }
        }

        /// <summary>
        /// Shares IsBusy with the other loads. Whichever of them finishes first clears the flag.
        /// </summary>
        public void CheckIsCustomNewsSubscription()
        {
            _lastCancelSourceCustomNewsSubscription?.Cancel();
            IsBusy = true;
            _lastCancelSourceCustomNewsSubscription = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelSourceCustomNewsSubscription.Token;
            _service.GetIsCustomNewsSubscriptionAsync(cancelToken).ContinueWith(OnCheckIsCustomNewsSubscription, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called by the task completion event. Handles erorrs that occurred during load and bubbles them up.
        /// Once successfull, calls the completion event to inform the view of changes.
        /// </summary>
        private void OnCheckIsCustomNewsSubscription(Task<bool> checkTask)
        {
            IsBusy = false;
            if (checkTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(checkTask.Exception));
                return;
            }

            IsCustomNewsSubscription = checkTask.Result;
        }

        public void LoadInbox()
        {
            _lastCancelInbox?.Cancel();
            _lastCancelInbox = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelInbox.Token;
            _service.LoadMemberInboxAsync(cancelToken).ContinueWith(OnLoadInboxCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// A failed inbox load is dropped without raising Error. InboxItems keeps its previous
        /// collection and no completion event fires.
        /// </summary>
        public void OnLoadInboxCompleted(Task<System.Collections.Generic.IList<InboxOperationItem>> loadTask)
        {
            if (loadTask.IsFaulted)
                return;
            InboxItems = new ObservableCollection<InboxOperationItem>(loadTask.Result);
            LoadInboxCompleted?.Invoke(this, new EventArgs());
        }

        public void ConfirmInboxOperation(int id, string code)
        {
            // A code that is not exactly six characters long returns without any service call or
            // event.
            if (code.Length != 6) return;

            // Cancelling here also skips the continuation of a pending LoadInbox, so that stale
            // result is never shown. The inbox is reloaded after a successful operation instead.
            _lastCancelInbox?.Cancel();
            _lastCancelInbox = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelInbox.Token;
            _service.ConfirmMemberInboxOperationAsync(id, code, cancelToken).ContinueWith(OnInboxOperationCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void DismissInboxOperation(int id)
        {
            _lastCancelInbox?.Cancel();
            _lastCancelInbox = new CancellationTokenSource();
            CancellationToken cancelToken = _lastCancelInbox.Token;
            _service.DismissMemberInboxOperationAsync(id, cancelToken).ContinueWith(OnInboxOperationCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The inbox is reloaded only when the operation did not fault and the service returned
        /// true. A false result or a fault leaves the current items unchanged.
        /// </summary>
        public void OnInboxOperationCompleted(Task<bool> operationTask)
        {
            if (!operationTask.IsFaulted && operationTask.Result)
            {
                LoadInbox();
            }
        }
    }
}
