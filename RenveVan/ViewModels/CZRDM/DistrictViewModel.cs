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

	public class DistrictViewModel : AbstractViewModel
	{
		readonly IDirectoryService _service;                              // Service to get obtain Clubs
		/// <summary>
		/// One for each of the three fetches. Starting one cancels only a pending result of the
		/// same fetch, whose completed event is then never raised.
		/// </summary>
		private CancellationTokenSource _lastCancelSource;
		private CancellationTokenSource _fetchCommitteeCancelSource;
		private CancellationTokenSource _fetchFunctionHistoryCancelSource;

		// Two groups for members display in the district. Committee and function members.
		public District District { get; }
		public ObservableCollection<Member> Committee { get; private set; }
		public ObservableCollection<Member> FunctionMembers { get; private set; }

		public event EventHandler<ErrorEventArgs> Error;                            // Event raised when an error occurs.
		public event EventHandler<EventArgs> FetchRegionsCompleted;					// Event raised when district Regions data are fetched.
		public event EventHandler<EventArgs> FetchCommitteeCompleted;         // Event raised when district Committee data are fetched.
		public event EventHandler<EventArgs> FetchFunctionHistoryCompleted;  // Event raised when the function members are updated.

		public DistrictViewModel(IPhoneFeatureService phoneService, IDirectoryService service, District district) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
			// District is not null-checked, but every fetch dereferences District.Id.
			District = district;
		}

		public void FetchRegions()
		{
			IsBusy = true;
			_lastCancelSource?.Cancel();
			_lastCancelSource = new CancellationTokenSource();
			var cancelToken = _lastCancelSource.Token;
			_service
				.GetDistrictAsync(District.Id, cancelToken)
				.ContinueWith(OnFetchRegionsCompleted, cancelToken, TaskContinuationOptions.None, 
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchRegionsCompleted(Task<District> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted) {
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}
			var district = fetchTask.Result;
			if (district != null) {
				// Only Regions is copied onto the existing District instance, so holders of that
				// object see the new regions. The rest of the fetched district is discarded.
				District.Regions = district.Regions;
				FetchRegionsCompleted?.Invoke(this, new EventArgs());
			}
		}

		public void FetchCommittee()
		{
			IsBusy = true;
			_fetchCommitteeCancelSource?.Cancel();
			_fetchCommitteeCancelSource = new CancellationTokenSource();
			var cancelToken = _fetchCommitteeCancelSource.Token;
			_service
				.GetDistrictCommitteeMembersAsync(District.Id, cancelToken)
				.ContinueWith(OnFetchCommitteeCompleted, cancelToken, TaskContinuationOptions.None, 
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchCommitteeCompleted(Task<IList<MemberGroup>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted) {
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}

			var membersGroupsByFunction = fetchTask.Result.ToList();

			// Present the results as a flat list.
			var committeeMembers = new List<Member> {};
			foreach (var group in membersGroupsByFunction) {
				foreach (var member in group.Members) {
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
			// "district" selects the scope of the history. The multi-district view passes
			// "multi_district" for the same call.
			_service.GetFunctionHistoryAsync("district", District.Id, functionId, cancelToken)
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
			// Replaced without PropertyChanged; listeners rely on FetchFunctionHistoryCompleted.
			FunctionMembers = new ObservableCollection<Member>(functionMembers);

			FetchFunctionHistoryCompleted?.Invoke(this, new EventArgs());
		}

	}
}
