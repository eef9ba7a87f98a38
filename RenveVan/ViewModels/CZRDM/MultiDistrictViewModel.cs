using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.CZRDM
{

	public class MultiDistrictViewModel : AbstractViewModel
	{
		readonly IDirectoryService _service;                              // Service to get obtain Clubs
		/// <summary>
		/// One shared instance. Services passed to later GetInstance calls are ignored, and only
		/// the first call's services are kept.
		/// </summary>
		private static MultiDistrictViewModel _instance;
		/// <summary>
		/// One for each of the three fetches, so starting one cancels only a pending result of the
		/// same fetch.
		/// </summary>
		private CancellationTokenSource _lastCancelSource;
		private CancellationTokenSource _fetchCommitteeCancelSource;
		private CancellationTokenSource _fetchFunctionHistoryCancelSource;

		// Two groups for members display in the multi-district. Committee and function members.
		public MultiDistrict MultiDistrict { get; private set; }
		public ObservableCollection<Member> Committee { get; private set; }
		public ObservableCollection<Member> FunctionMembers { get; private set; }

		public event EventHandler<ErrorEventArgs> Error;                            // Event raised when an error occurs.
		public event EventHandler<EventArgs> FetchMultiDistrictCompleted;			  // Event raised when multi-district data are fetched.
		public event EventHandler<EventArgs> FetchCommitteeCompleted;         // Event raised when committee data are fetched.
		public event EventHandler<EventArgs> FetchFunctionHistoryCompleted;  // Event raised when the function members are updated.

		public static MultiDistrictViewModel GetInstance(IPhoneFeatureService phoneService, IDirectoryService service)
		{
			if (_instance == null) {
				_instance = new MultiDistrictViewModel(phoneService, service);
			}
			// Handlers of these two events are dropped on every call so handlers from an earlier
			// page stop firing. Handlers of the committee and function-history events are kept
			// across calls.
			_instance.Error = null;
			_instance.FetchMultiDistrictCompleted = null;
			return _instance;
		}

		/// <summary>
		/// Drops the shared instance at sign-out, so the next member's multi-district is fetched anew.
		/// </summary>
		public static void Reset()
		{
			_instance = null;
		}

		private MultiDistrictViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
		}

		public void Fetch(int id)
		{
			IsBusy = true;
			_lastCancelSource?.Cancel();
			_lastCancelSource = new CancellationTokenSource();
			var cancelToken = _lastCancelSource.Token;
			_service.GetMultiDistrictAsync(id, cancelToken).ContinueWith(OnFetchMultiDistrictCompleted, cancelToken,
				TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchMultiDistrictCompleted(Task<MultiDistrict> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}
			// A null result keeps the earlier multi-district. FetchCommittee and
			// FetchFunctionHistory dereference MultiDistrict.Id, so they need a successful Fetch
			// first.
			if (fetchTask.Result != null)
			{
				MultiDistrict = fetchTask.Result;
				FetchMultiDistrictCompleted?.Invoke(this, new EventArgs());
			}
		}


		public void FetchCommittee()
		{
			IsBusy = true;
			_fetchCommitteeCancelSource?.Cancel();
			_fetchCommitteeCancelSource = new CancellationTokenSource();
			var cancelToken = _fetchCommitteeCancelSource.Token;
			_service
				.GetMultiDistrictCommitteeMembersAsync(MultiDistrict.Id, cancelToken)
				.ContinueWith(OnFetchCommitteeCompleted, cancelToken, TaskContinuationOptions.None, 
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchCommitteeCompleted(Task<IList<MemberGroup>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}

			var membersGroupsByFunction = fetchTask.Result.ToList();

			// Present the results as a flat list.
			var committeeMembers = new List<Member>();
			foreach (var group in membersGroupsByFunction)
			{
				foreach (var member in group.Members)
				{
					// The service's Member objects are changed in place. A shared instance in two
					// groups is added twice and shows the last group's name.
					member.GroupName = group.Name;
					member.InfoLineField = "Function";
					committeeMembers.Add(member);
				}
			}
			// Replaced without PropertyChanged; listeners rely on FetchCommitteeCompleted.
			Committee = new ObservableCollection<Member>(committeeMembers);

			FetchCommitteeCompleted?.Invoke(this, new EventArgs());
		}


		public void FetchFunctionHistory(int functionId)
		{
			IsBusy = true;
			_fetchFunctionHistoryCancelSource?.Cancel();
			_fetchFunctionHistoryCancelSource = new CancellationTokenSource();
			var cancelToken = _fetchFunctionHistoryCancelSource.Token;
			// "multi_district" selects the scope of the history. The district view passes
			// "district" for the same call.
			_service.GetFunctionHistoryAsync("multi_district", MultiDistrict.Id, functionId, cancelToken)
					.ContinueWith(OnFetchFunctionHistoryCompleted, cancelToken, TaskContinuationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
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

			// Present the results as a flat list.
			var functionMembers = new List<Member>();
			foreach (var member in functionHistory.Members)
			{
				member.GroupName = functionHistory.Function;
				member.InfoLineField = "Function";
				functionMembers.Add(member);
			}
			FunctionMembers = new ObservableCollection<Member>(functionMembers);

			FetchFunctionHistoryCompleted?.Invoke(this, new EventArgs());
		}

	}
}
