/*
 * Runs member searches and single-member loads through IDirectoryService, keeps the latest results
 * in the shared SearchMembers object, and reports each outcome through events instead of return
 * values. Search and LoadMember each start an async call. The continuation runs on the
 * synchronization context that is current when the call starts, so handlers and collection swaps
 * happen there, and a thread with no such context makes
 * TaskScheduler.FromCurrentSynchronizationContext throw. A faulted call raises Error and leaves
 * People and MembersRestricted unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RenveVan.Data;
using RenveVan.Helpers;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
    /// <summary>
    /// Searches the directory and loads single members. Each has a cancel source of its own, so a
    /// new search drops a pending search's continuation, and a new load a pending load's.
    /// </summary>
    public class DirectoryViewModel : AbstractViewModel
    {
        private readonly IDirectoryService _service;
        private readonly SearchMembers _search;
        private CancellationTokenSource _lastCancelSource;
        private CancellationTokenSource _loadMemberCancelSource;

        public event EventHandler<ErrorEventArgs> Error;

        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

        public event EventHandler<LoadMemberCompletedEventArgs> LoadMemberCompleted;

        public DirectoryViewModel(IPhoneFeatureService phoneService, IDirectoryService service, SearchMembers search) : base(phoneService)
        {
            _service = service ?? throw new ArgumentNullException("service");
            _search = search ?? throw new ArgumentNullException("search");
        }

        public string Title
        {
            get
            {
                // With no search name the title is "Search". Otherwise only the last path segment
                // is shown, so a name "a/b" gives "b".
                return String.IsNullOrEmpty(_search.Name) ? "Search" : Path.GetFileName(_search.Name);
            }
        }

        /// <summary>
        /// Stays null until the first successful search, then is replaced by a new collection each
        /// time without a property-changed notification here. Listeners learn of the change through
        /// SearchCompleted.
        /// </summary>
        public ObservableCollection<Member> People { get; private set; }

        public ObservableCollection<SearchHistoryMember> RecentMembers
        {
            get { return History.RecentMembers; }
        }

        public string SearchText
        {
            get { return _search.Text; }
            set
            {
                // Null is stored as an empty string, so the Trim in Search never meets null set
                // through this property.
                _search.Text = value ?? String.Empty;
            }
        }

        public int MembersRestricted { get; private set; }

        public void Search()
        {
            // The old token was passed to the old continuation, so cancelling it stops that
            // continuation from running and its late results cannot replace newer ones.
            _lastCancelSource?.Cancel();
            _lastCancelSource = new CancellationTokenSource();
            var cancelToken = _lastCancelSource.Token;
            // At most 200 results are requested. SearchText is read when the request is sent, so
            // the results are reported with the text they were searched for.
            var searchText = SearchText;
            // The trimmed text is sent but the untrimmed text is reported, so " ann " is searched
            // as "ann" while SearchCompleted carries " ann ".
            _service.SearchAsync(_search.Text.Trim(), 200, cancelToken).ContinueWith(t => OnSearchCompleted(searchText, t),
                cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnSearchCompleted(string searchText, Task<MembersSearchResult> searchTask)
        {
            if (searchTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(searchTask.Exception));
                return;
            }
            _search.Results = new Collection<Member>(searchTask.Result.Members);
            MembersRestricted = searchTask.Result.MembersRestricted;
            // People is filled from _search.Results, so the view and the shared search state hold
            // the same members.
            People = new ObservableCollection<Member>(_search.Results);
            SearchCompleted?.Invoke(this, new SearchCompletedEventArgs { SearchText = searchText });
        }

        public void LoadMember(string uuid)
        {
            // Same replace-and-cancel pattern as Search, but with a separate source, so a load
            // never cancels a search.
            _loadMemberCancelSource?.Cancel();
            _loadMemberCancelSource = new CancellationTokenSource();
            var cancelToken = _loadMemberCancelSource.Token;
            _service.GetMemberAsync(uuid, cancelToken).ContinueWith(OnLoadMemberCompleted,
                cancelToken, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLoadMemberCompleted(Task<Member> loadTask)
        {
            if (loadTask.IsFaulted)
            {
                Error?.Invoke(this, new ErrorEventArgs(loadTask.Exception));
                return;
            }
            Member member = loadTask.Result;
            // A null member raises neither LoadMemberCompleted nor Error, so the caller hears
            // nothing.
            if (member != null)
            {
                LoadMemberCompleted?.Invoke(this, new LoadMemberCompletedEventArgs { Member = member });
            }
        }
    }

    public class SearchCompletedEventArgs : EventArgs
    {
        public string SearchText { get; set; }
    }

    public class LoadMemberCompletedEventArgs : EventArgs
    {
        public Member Member { get; set; }
    }
}
