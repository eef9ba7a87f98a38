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

	public class ConventionsViewModel : AbstractViewModel
	{
		readonly IDirectoryService _service;                              // Service to get obtain Conventions
		public ObservableCollection<Convention> Conventions { get; private set; }  // All conventions
		/// <summary>
		/// One for Fetch and one for LoadMember; starting one cancels only its own pending result.
		/// </summary>
		private CancellationTokenSource _lastCancelSource;
		private CancellationTokenSource _loadMemberCancelSource;


		public event EventHandler<ErrorEventArgs> Error;                            // Event raised when an error occurs.

		public event EventHandler<LoadMemberCompletedEventArgs> LoadMemberCompleted;      // Event raised when the LoadMember is completed.



		public ConventionsViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
			// Created once and refilled in place, so no property-change notice is needed.
			Conventions = new ObservableCollection<Convention>();

		}

		/// <summary>
		/// Search process is started; conventions are fetched from the service.
		/// </summary>
		public void Fetch()
		{
			IsBusy = true;
			_lastCancelSource?.Cancel();
			_lastCancelSource = new CancellationTokenSource();
			var cancelToken = _lastCancelSource.Token;
			_service
				.GetConventionsAsync(cancelToken)
				.ContinueWith(OnFetchCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}


		/// <summary>
		/// Callback method to handle the fetch result.
		/// </summary>
		/// <param name="fetchTask">Result of the task.</param>
		void OnFetchCompleted(Task<IList<Convention>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}

			// Present the results as a list.
			var conventions = fetchTask.Result.ToList();

			// Kept in the order the service returned. Cleared and refilled rather than replaced,
			// so bound views update through collection changes, and no completion event is raised.
			Conventions.Clear();
			conventions.ForEach(c =>{Conventions.Add(c);});
		}

		public void LoadMember(string uuid)
		{
			_loadMemberCancelSource?.Cancel();
			_loadMemberCancelSource = new CancellationTokenSource();
			var cancelToken = _loadMemberCancelSource.Token;
			_service
				.GetMemberAsync(uuid, cancelToken)
				.ContinueWith(OnLoadMemberCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}


		/// <summary>
		/// Callback method to handle the Load Member result.
		/// </summary>
		/// <param name="loadTask">Result of the task.</param>
		void OnLoadMemberCompleted(Task<Member> loadTask)
		{
			if (loadTask.IsFaulted) {
				Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
				return;
			}
			var member = loadTask.Result;
			// A null member is ignored silently, with neither an event nor an error.
			if (member != null) {
				var args = new LoadMemberCompletedEventArgs() { Member = member };
				LoadMemberCompleted?.Invoke(this, args);
			}
		}
	}
}
