/*
 * Loads one club's committee, members, events and the past holders of one function from a
 * directory service, and uploads a new background image for the club. Each public fetch starts a
 * service call and passes its result to a matching completion method that runs on the caller's
 * synchronization context, so it must be called from a thread that has one. Each completion either
 * raises Error with the task's exception or builds a new collection and raises its own completed
 * event. All fetches share the one IsBusy flag from the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using RenveVan.ViewModels.Persons;

namespace RenveVan.ViewModels.CZRDM
{

	public class ClubViewModel : AbstractViewModel
	{
		readonly IDirectoryService _service;                              // Service to get obtain Clubs
		/// <summary>
		/// One token source for each fetch below. Starting a fetch cancels only a pending fetch of
		/// the same kind, so the newest result of each kind is the one shown.
		/// </summary>
		private CancellationTokenSource _committeeCancelSource;
		private CancellationTokenSource _membersCancelSource;
		private CancellationTokenSource _eventsCancelSource;
		private CancellationTokenSource _functionHistoryCancelSource;
		private CancellationTokenSource _backgroundImageCancelSource;

		// Two groups for members display in the club. Committee and regular members.
		public Club Club { get; private set; }
		public ObservableCollection<Member> Committee { get; private set; }
		public ObservableCollection<Member> Members { get; private set; }
		public ObservableCollection<Member> FunctionMembers { get; private set; }

		public ObservableCollection<CalendarEvent> Events { get; private set; }

		public event EventHandler<ErrorEventArgs> Error;                            // Event raised when an error occurs.
		public event EventHandler<EventArgs> FetchCommitteeCompleted;         // Event raised when the committee members are updated.
		public event EventHandler<EventArgs> FetchMembersCompleted;  // Event raised when the club members are updated.
		public event EventHandler<EventArgs> FetchFunctionHistoryCompleted;  // Event raised when the function members are updated.
		public event EventHandler<EventArgs> FetchEventsCompleted;			 // Event raised when the events are updated.


		/// <summary>
		/// The club is stored without a null check, but every fetch and the upload read its Uuid or
		/// Id, so callers must pass a club.
		/// </summary>
		public ClubViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Club club) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
			Club = club;
		}


		public void FetchCommittee()
		{
			IsBusy = true;
			_committeeCancelSource?.Cancel();
			_committeeCancelSource = new CancellationTokenSource();
			var cancelToken = _committeeCancelSource.Token;
			// The same token is passed to ContinueWith, so a fetch that a newer one cancels never
			// runs its completion, and neither Error nor the completed event is raised for it.
			_service.GetClubCommitteeMembersAsync(Club.Uuid, cancelToken)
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
			var committeeMembers = new List<Member> { };
			// Groups are flattened in their given order, and members keep their order within each
			// group. For example, group A with two members followed by group B with one gives a
			// three-item list, and the first two items carry A's name.
			foreach (var group in membersGroupsByFunction)
			{
				foreach (var member in group.Members)
				{
					// The group name is written onto the member objects the service returned, and
					// every member gets the same info-line field text.
					member.GroupName = group.Name;
					member.InfoLineField = "Function";
					committeeMembers.Add(member);
				}
			}
			// The old collection is replaced rather than filled in place. This auto-property
			// raises no change notice, so views must read Committee again when
			// FetchCommitteeCompleted fires.
			Committee = new ObservableCollection<Member>(committeeMembers);

			FetchCommitteeCompleted?.Invoke(this, new EventArgs());
		}

		public void FetchMembers()
		{
			IsBusy = true;
			_membersCancelSource?.Cancel();
			_membersCancelSource = new CancellationTokenSource();
			var cancelToken = _membersCancelSource.Token;
			_service.GetClubMembersAsync(Club.Uuid, cancelToken)
					.ContinueWith(OnFetchMembersCompleted, cancelToken, TaskContinuationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchMembersCompleted(Task<IList<Member>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}

			var membersList = fetchTask.Result.ToList();
			Members = new ObservableCollection<Member>(membersList);
			FetchMembersCompleted?.Invoke(this, new EventArgs());
		}

		public void FetchEvents()
		{
			IsBusy = true;
			_eventsCancelSource?.Cancel();
			_eventsCancelSource = new CancellationTokenSource();
			var cancelToken = _eventsCancelSource.Token;
			// Unlike the other fetches, events are requested by the club's Id rather than its
			// Uuid.
			_service.GetClubEventsAsync(Club.Id, cancelToken)
					.ContinueWith(OnFetchEventsCompleted, cancelToken, TaskContinuationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		void OnFetchEventsCompleted(Task<IList<CalendarEvent>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}
			var events = fetchTask.Result.ToList();
			Events = new ObservableCollection<CalendarEvent>(events);
			FetchEventsCompleted?.Invoke(this, new EventArgs());
		}



		public void FetchFunctionHistory(int functionId)
		{
			IsBusy = true;
			_functionHistoryCancelSource?.Cancel();
			_functionHistoryCancelSource = new CancellationTokenSource();
			var cancelToken = _functionHistoryCancelSource.Token;
			_service.GetClubFunctionHistoryAsync(Club.Uuid, functionId, cancelToken)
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
				// Every member is tagged with the single function's name, so the whole list shows
				// as one group.
				member.GroupName = functionHistory.Function;
				member.InfoLineField = "Function";
				functionMembers.Add(member);
			}
			FunctionMembers = new ObservableCollection<Member>(functionMembers);

			FetchFunctionHistoryCompleted?.Invoke(this, new EventArgs());
		}


		/// <summary>
		/// Reports the upload's outcome to the user through phone-service notifications rather than
		/// through the Error event.
		/// </summary>
		public void UpdateBackgroundImage(byte[] bytes)
		{
			IsBusy = true;

			_backgroundImageCancelSource?.Cancel();
			_backgroundImageCancelSource = new CancellationTokenSource();
			var cancelToken = _backgroundImageCancelSource.Token;
			// If a newer upload cancels this one, neither notice is shown for it.
			_service.UpdateClubBackgroundImageAsync(Club.Id, bytes, cancelToken)
				.ContinueWith(task =>
					{
						IsBusy = false;
						// IsFaulted is tested first, so Result, which would throw on a faulted
						// task, is read only after a successful call. A null or empty returned
						// string also counts as failure.
						if (task.IsFaulted || string.IsNullOrEmpty(task.Result))
						{
							// On failure the profile source is cleared and BackgroundImage keeps
							// its earlier value.
							Club.BackgroundProfileSource = null;
							PhoneService.Notify(Localization.Localize.Translate("BackgroundImage.Update.Failure"));
						}
						else
						{
							Club.BackgroundImage = task.Result;
							PhoneService.Notify(Localization.Localize.Translate("BackgroundImage.Update.Success"));
						}
					},
				cancelToken, TaskContinuationOptions.None,
				TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
