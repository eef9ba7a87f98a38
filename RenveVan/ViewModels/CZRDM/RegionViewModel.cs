/*
 * View model for one region that loads three kinds of data from the directory service: the
 * region's zones, its committee, and the member history of a given function. Each public Fetch
 * method sets IsBusy, cancels its own previous request, starts the async service call, and
 * schedules a completion handler on the calling thread's synchronization context. Each handler
 * clears IsBusy and reports faults through Error. Otherwise it stores the result in Region.Zones,
 * Committee or FunctionMembers and raises the matching completed event so the view can read it.
 */
using RenveVan.Data;
using Region = RenveVan.Data.Region;
using RenveVan.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveVan.ViewModels.CZRDM
{
    public class RegionViewModel : AbstractViewModel
    {
        readonly IDirectoryService _service;
        /// <summary>
        /// One for each of the three fetches, so starting a fetch cancels only the same fetch if
        /// it is still running; only its latest request reaches its completion handler.
        /// </summary>
        CancellationTokenSource _lastCancelSource;
        CancellationTokenSource _fetchCommitteeCancelSource;
        CancellationTokenSource _fetchFunctionHistoryCancelSource;

        public Region Region { get; private set; }
        public ObservableCollection<Member> Committee { get; private set; }
        public ObservableCollection<Member> FunctionMembers { get; private set; }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> FetchZonesCompleted;
        public event EventHandler<EventArgs> FetchCommitteeCompleted;
        public event EventHandler<EventArgs> FetchFunctionHistoryCompleted;

        public RegionViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Region region) 
            : base(phoneService)
        {
           // A null service is rejected at once. region is not checked, but every Fetch method
           // reads Region.Id.
           _service = service ?? throw new ArgumentNullException(nameof(service));
            Region = region;
        }

        public void FetchZones()
        {
            IsBusy = true;

            // cancel any existing task
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // FromCurrentSynchronizationContext throws if the calling thread has no
            // synchronization context, so this must be called from the UI thread, where the
            // handler will then run. When an earlier request is superseded, the newer request's
            // handler is the one that clears IsBusy.
            _service.GetRegionAsync(Region.Id, cancelToken).ContinueWith(OnFetchZonesCompleted, cancelToken,
                TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void OnFetchZonesCompleted(Task<Region> fetchTask)
        {
            IsBusy = false;

            // Faults are reported and nothing else changes; a null region likewise changes nothing
            // and raises no event.
            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            var region = fetchTask.Result;
            if (region != null)
            {
                // Only Zones is copied onto the existing Region object, so other holders of Region
                // keep seeing the same instance.
                Region.Zones = region.Zones;
                FetchZonesCompleted?.Invoke(this, new EventArgs());
            }
        }

        public void FetchCommittee()
        {
            IsBusy = true;

            // cancel any existing task
            _fetchCommitteeCancelSource?.Cancel();
            _fetchCommitteeCancelSource = new CancellationTokenSource();
            var cancelToken = _fetchCommitteeCancelSource.Token;
            _service.GetRegionCommitteeMembersAsync(Region.Id, cancelToken).ContinueWith(OnFetchCommitteeCompleted, cancelToken,
                TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void OnFetchCommitteeCompleted(Task<IList<MemberGroup>> fetchTask)
        {
            IsBusy = false;

            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            // Flattens the groups into one list and tags each member with its group's name; for
            // example, groups A{m1, m2} and B{m3} give [m1, m2, m3] with GroupName A, A, B. The
            // returned member objects are changed directly.
            var memberGroups = fetchTask.Result.ToList();
            var councilMembers = new List<Member>();
            foreach (var memberGroup in memberGroups)
            {
                foreach (var councilMember in memberGroup.Members)
                {
                    councilMember.GroupName = memberGroup.Name;
                    councilMember.InfoLineField = "Function";
                    councilMembers.Add(councilMember);
                }
            }

            // Committee is replaced with a new collection rather than updated, so views should
            // read the property again when FetchCommitteeCompleted fires.
            Committee = new ObservableCollection<Member>(councilMembers);
            FetchCommitteeCompleted?.Invoke(this, new EventArgs());
        }

        public void FetchFunctionHistory(int functionId)
        {
            IsBusy = true;

            // cancel any existing task
            _fetchFunctionHistoryCancelSource?.Cancel();
            _fetchFunctionHistoryCancelSource = new CancellationTokenSource();
            var cancelToken = _fetchFunctionHistoryCancelSource.Token;
            // The scope string "region" together with Region.Id selects whose history is fetched;
            // ZoneViewModel passes "zone" to the same call.
            _service.GetFunctionHistoryAsync("region", Region.Id, functionId, cancelToken).ContinueWith(OnFetchFunctionHistoryCompleted, cancelToken,
                TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void OnFetchFunctionHistoryCompleted(Task<FunctionHistory> fetchTask)
        {
            IsBusy = false;

            if (fetchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
                return;
            }

            var functionHistory = fetchTask.Result;

            var members = new List<Member>();
            // Every member is labelled with the function's name as its group.
            foreach (var member in functionHistory.Members)
            {
                member.GroupName = functionHistory.Function;
                member.InfoLineField = "Function";
                members.Add(member);
            }

            FunctionMembers = new ObservableCollection<Member>(members);
            FetchFunctionHistoryCompleted?.Invoke(this, new EventArgs());
        }
    }
}
