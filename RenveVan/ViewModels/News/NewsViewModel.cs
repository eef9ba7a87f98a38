using System;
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
    ///     View model for the news articles.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NewsViewModel : AbstractViewModel
    {
        #region View Model Management

        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        private readonly IDirectoryService _service;

        /// <summary>
        ///     Backing store for cancel source for directory query/search.
        /// </summary>
        private CancellationTokenSource _lastCancelShare;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="phoneService">
        ///     Service for using features and infrastructure of the phone.
        /// </param>
        public NewsViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
        {
            // The service is required; construction fails at once when it is null.
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        #endregion

        #region Sharing the News Article
        /// <summary>
        /// Sharing again before the previous share finishes cancels the earlier one, so only the
        /// last outcome is reported.
        /// </summary>
        public void Share(NewsArticle newsArticle, int target)
        {
            // cancel a running request
            _lastCancelShare?.Cancel();

            // set search progress indicator
            IsBusy = true;

            // pass asynchronous fetch task and manage it, should search be
            // invoked again (e.g. by changing text during search is executed)
            _lastCancelShare = new CancellationTokenSource();
            var token = _lastCancelShare.Token;
            _service.ShareNewsAsync(newsArticle, target, token)
                .ContinueWith(OnShareCompleted, token, TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        ///     Fallback when fetching data from web service failed.
        /// </summary>
        /// <param name="fetchTask"></param>
        private void OnShareCompleted(Task<String> fetchTask)
        {
            // reset search progress indicator
            IsBusy = false;

            // handle errors
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            string messageKey;
            // The server's status string is mapped to a localisation key; the view is expected to
            // translate Message.
            switch (fetchTask.Result)
            {
                case "SUCCESS":
                    messageKey = "NewsArticle.Message.Success";
                    break;
                case "SHARE_EXISTS":
                    messageKey = "NewsArticle.Error.AlreadyShared";
                    break;
                // Any status other than the two known ones, including null, is shown as an unknown
                // error.
                default:
                    messageKey = "NewsArticle.Error.Unknown";
                    break;
            }
            ShareCompleted?.Invoke(this, new ShareEventArgs { Message = messageKey });
        }

        #endregion

        #region View & Data Interactions

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        ///     Source of events signalling the save completed state.
        /// </summary>
        public event EventHandler<ShareEventArgs> ShareCompleted;

        #endregion

        #region Events
        /// <summary>
        /// Carries a localisation key, not display text.
        /// </summary>
        public class ShareEventArgs : EventArgs
        {
            public string Message { get; set; }
        }
        #endregion
    }
}
