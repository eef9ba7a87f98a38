/*
 * View model for one zone that loads its committee and the member history of one of its functions
 * from the directory service. Each Fetch method sets IsBusy, cancels its own earlier request,
 * starts the service call, and schedules a handler on the calling thread's synchronization
 * context. The handler clears IsBusy and either reports a fault through Error or builds a new
 * collection and raises the matching completed event. It follows the same pattern as
 * RegionViewModel but has no zones fetch.
 */
using RenveVan.Data;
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
    public class ZoneViewModel : AbstractViewModel
    {
        readonly IDirectoryService _service;
        /// <summary>
        /// One for each fetch; starting one cancels the same fetch if it is still running, and the
        /// cancelled continuation never runs.
        /// </summary>
        CancellationTokenSource _lastCancelSource;
        CancellationTokenSource _fetchFunctionHistoryCancelSource;

        /// <summary>
        /// Fixed at construction and not checked for null, although both fetches read Zone.Id.
        /// </summary>
        public Zone Zone { get; }
        public ObservableCollection<Member> Committee { get; private set; }
        public ObservableCollection<Member> FunctionMembers { get; private set; }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<EventArgs> FetchCommitteeCompleted;
        public event EventHandler<EventArgs> FetchFunctionHistoryCompleted;

        public ZoneViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Zone zone) 
            : base(phoneService)
        {
           _service = service ?? throw new ArgumentNullException(nameof(service));
            Zone = zone;
        }

        public void FetchCommittee()
        {
            IsBusy = true;

            // cancel any existing task
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // Must be called on a thread that has a synchronization context, because
            // FromCurrentSynchronizationContext throws otherwise. When a request is superseded,
            // IsBusy is cleared by the newer request's handler.
            _service.GetZoneCommitteeMembersAsync(Zone.Id, cancelToken).ContinueWith(OnFetchCommitteeCompleted, cancelToken,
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

            // Members are flattened in group order, and each is tagged with its group's name and
            // the "Function" info field. An empty result gives an empty Committee and still raises
            // the completed event.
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
            // Passing "zone" with Zone.Id tells the shared service call which level's function
            // history to fetch.
            _service.GetFunctionHistoryAsync("zone", Zone.Id, functionId, cancelToken).ContinueWith(OnFetchFunctionHistoryCompleted, cancelToken,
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
            foreach (var member in functionHistory.Members)
            {
                member.GroupName = functionHistory.Function;
                member.InfoLineField = "Function";
                members.Add(member);
            }

            // FunctionMembers is replaced with a new collection, so listeners must read it again
            // after FetchFunctionHistoryCompleted.
            FunctionMembers = new ObservableCollection<Member>(members);
            FetchFunctionHistoryCompleted?.Invoke(this, new EventArgs());
        }
    }
}
