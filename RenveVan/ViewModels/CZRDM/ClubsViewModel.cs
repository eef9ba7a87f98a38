using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Services;
using RenveVan.ViewModels.Persons;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.CZRDM
{

	public class ClubsViewModel : AbstractViewModel
	{
		readonly IDirectoryService _service;                              // Service to get obtain Clubs
		readonly SearchClubs _search;                                     // Active search
		public ObservableCollection<ClubsGroup> Groups { get; private set; }  // Groups of clubs for display
		public List<Club> Clubs { get; private set;  }                    // All clubs; loaded by Search.
		public int Count { get; private set; }
		private ClubsGroup.Sorting _sorting;
		private CancellationTokenSource _lastCancelSource;
		public ObservableCollection<MDCountry> Countries { get; private set; }

		public event EventHandler<ErrorEventArgs> Error;                            // Event raised when an error occurs.
		public event EventHandler<EventArgs> LoadCountriesCompleted;            // Event raised when the countries are loaded with GetClubsAsync
		public event EventHandler<SearchCompletedEventArgs> SearchCompleted;        // Event raised when search is completed
		public event EventHandler<LoadClubCompletedEventArgs> LoadClubCompleted;      // Event raised when the LoadClubAsync is completed.


		public ClubsViewModel(IPhoneFeatureService phoneService, IDirectoryService service, SearchClubs search) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
			_search = search ?? throw new ArgumentNullException(nameof(search));
			Countries = new ObservableCollection<MDCountry>();
		}


		public string SearchText {
			get {
				return _search.Text;
			}
			set {
				// Null is stored as empty so Filter can call Trim without a null check.
				_search.Text = value ?? string.Empty;
			}
		}


		/// <summary>
		/// Search process is started; clubs are fetched from the service.
		/// </summary>
		public void Search()
		{
			// Cancels the previous search's token so its continuation never runs, and a slower
			// older response cannot overwrite newer results.
			_lastCancelSource?.Cancel();
			_lastCancelSource = new CancellationTokenSource();
			var cancelToken = _lastCancelSource.Token;
			// The continuation is posted to the caller's synchronization context, so Search must
			// be called from the UI thread. FromCurrentSynchronizationContext throws when no
			// context is current.
			_service
				.GetClubsAsync(cancelToken)
				.ContinueWith(OnSearchCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}


		/// <summary>
		/// Filtering the loaded clubs by name.
		/// </summary>
		public void Filter()
		{
			// Before the first search completes there is nothing to filter, and no SearchCompleted
			// is raised.
			if (Clubs == null) return;

			// Whitespace-only text counts as empty and shows every club.
			var partialName = SearchText.Trim();
			if (!string.IsNullOrEmpty(partialName)) {
				var filtered = Clubs.Where(c => c.IsPartialName(partialName));
				SetGroupedClubs(filtered.ToList());
			} else {
				SetGroupedClubs(Clubs);
			}
			NotifyChange();
		}

		/// <summary>
		/// 0 sorts by name and 1 by charter night. Any other value keeps the current sorting but
		/// still regroups.
		/// </summary>
		public void SortClubs(int type)
		{
			switch (type)
			{
				case 0:
					_sorting = ClubsGroup.Sorting.Name;
					break;
				case 1:
					_sorting = ClubsGroup.Sorting.CharterNight;
					break;
			}
			// If clubs are not loaded yet this does nothing, but the chosen sorting is still used
			// when the search result arrives.
			Filter();
		}

		/// <summary>
		/// Callback method to handle the search result.
		/// </summary>
		/// <param name="searchTask">Result of the task.</param>
		void OnSearchCompleted(Task<ClubsMDCountries> searchTask)
		{
			if (searchTask.IsFaulted) {
				Error?.Invoke(this, new ErrorEventArgs(searchTask.Exception));
				return;
			}

			// Clubs is a separate list copied from the search results, so filtering never changes
			// _search.Results.
			_search.Results = new Collection<Club>(searchTask.Result.Clubs);
			Clubs = _search.Results.ToList();
			// New results are grouped unfiltered, whatever SearchText holds, until Filter is
			// called.
			SetGroupedClubs(Clubs);
			// Countries is created once and refilled in place, so views bound to this same
			// instance see the change.
			Countries.Clear();
			// ForEach here is the extension from Xamarin.Forms.Internals.
			searchTask.Result.MDCountries.ForEach(country => {Countries.Add(country);});
			// Countries are announced before SearchCompleted.
			LoadCountriesCompleted?.Invoke(this, new EventArgs());  
			NotifyChange();
		}


		/// <summary>
		/// Send a notification that the search is complete.
		/// </summary>
		void NotifyChange()
		{
			// Raised both after a fetch and after every Filter, always with the current text.
			var args = new SearchCompletedEventArgs() { SearchText = SearchText };
			SearchCompleted?.Invoke(this, args);
		}


		/// <summary>
		/// Load club details from the service.
		/// </summary>
		/// <param name="uuid">UUId of the club</param>
		public void LoadClub(string uuid)
		{
			// Uses its own token source, so club loads neither cancel nor get cancelled by
			// searches. Overlapping loads each raise LoadClubCompleted.
			var cancelSource = new CancellationTokenSource();
			var cancelToken = cancelSource.Token;
			_service
				.GetClubAsync(uuid, cancelToken)
				.ContinueWith(OnLoadClubCompleted, cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}


		/// <summary>
		/// Callback method to handle the Load Club result.
		/// </summary>
		/// <param name="loadTask">Result of the task.</param>
		void OnLoadClubCompleted(Task<Club> loadTask)
		{
			if (loadTask.IsFaulted) {
				Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
				return;
			}
			var club = loadTask.Result;
			// A null club is ignored silently, with neither an event nor an error.
			if (club != null) {
				var args = new LoadClubCompletedEventArgs() { Club = club };
				LoadClubCompleted?.Invoke(this, args);
			}
		}

		/// <summary>
		/// Prepare the list of grouped clubs as data model for display.
		/// </summary>
		/// <param name="clubs">Clubs to be grouped.</param>
		void SetGroupedClubs(IReadOnlyCollection<Club> clubs)
		{
			// Groups is replaced, not mutated, so PropertyChanged is needed. Count is set first so
			// handlers see the matching total.
			Groups = ClubsGroup.CreateGroups(clubs, _sorting);
			Count = clubs.Count;
			OnPropertyChanged(nameof(Groups));
		}





		#region Event Argument types

		/// <summary>
		/// Arguments for the LoadClubCompleted event.
		/// </summary>
		public class LoadClubCompletedEventArgs : EventArgs {
			public Club Club { get; set; }
		}

		#endregion


	}
}
