/*
 * Loads a club's social activities, with the currency, the edit right, the categories and the
 * statistics, from IDirectoryService. Fetch marks the view model busy and starts the request. Its
 * continuation, run on the caller's synchronization context, replaces all of these properties and
 * raises FetchCompleted. A newer Fetch cancels the older continuation. A faulted fetch only clears
 * IsBusy, raises no event and keeps the earlier data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Helpers;
using RenveVan.Services;

namespace RenveVan.ViewModels.SocialActivities
{
    public class SocialActivitiesViewModel : AbstractViewModel
    {
        protected readonly IDirectoryService Service;
        private CancellationTokenSource _lastCancelSource;

        public ObservableCollection<SocialActivity> SocialActivities { get; private set; }

        public string AmountCurrency { get; private set; }

        /// <summary>
        /// The quotes make the currency literal, so "€" gives "{0:'€' #,0}", and 1234 then formats
        /// as "€ 1,234" under a culture that uses a comma as group separator.
        /// </summary>
        public string AmountFormat { get { return "{0:'" + AmountCurrency + "' #,0}"; } }

        public bool CanEdit { get; private set; }

        public IList<SocialActivityCategory> Categories { get; private set; }

        public SocialActivitiesStatistics Statistics { get; private set; }

        public Club Club { get; private set; }

        public event EventHandler<EventArgs> FetchCompleted;

        public SocialActivitiesViewModel(
            IPhoneFeatureService phoneService,
            IDirectoryService service,
            Club club) : base(phoneService)
        {
            Service = service ?? throw new ArgumentNullException("service");
            Club = club ?? throw new ArgumentNullException("club");
            // Starts empty so that bindings have a collection before the first fetch.
            SocialActivities = new ObservableCollection<SocialActivity>();
        }

        public void Fetch()
        {
            IsBusy = true;

            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            Service.GetClubActivitiesAsync(Club.Id, cancelToken).ContinueWith(OnFetchCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnFetchCompleted(Task<SocialActivitiesData> fetchTask)
        {
            IsBusy = false;
            if (!fetchTask.IsFaulted)
            {
                AmountCurrency = fetchTask.Result.AmountCurrency;
                CanEdit = fetchTask.Result.CanEdit;
                Categories = fetchTask.Result.Categories.ToList();
                Statistics = fetchTask.Result.Statistics;
                // The collection is replaced without a property change here, and FetchCompleted
                // tells listeners to rebind.
                SocialActivities = new ObservableCollection<SocialActivity>(fetchTask.Result.SocialActivities.ToList());
                FetchCompleted?.Invoke(this, new EventArgs());
            }
        }
    }
}
