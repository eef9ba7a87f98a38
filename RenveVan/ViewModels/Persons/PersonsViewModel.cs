/*
 * Holds a list of members and the ordered or filtered collection that the screen binds to. Setting
 * Members or FilteredMembers replaces SortedMembers. Setting Members also records the first
 * member's InfoLineField, so SortMembers can restore it later. SortMembers reorders Members and
 * writes an info-line field into every member, while FilterMembers switches SortedMembers to one
 * of the filtered lists by index. Each setter ignores an unchanged value and raises
 * PropertyChanged under its own name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
    public class PersonsViewModel : AbstractViewModel
    {
	    public PersonsViewModel(IPhoneFeatureService phoneService) : base(phoneService)
		{
		}        
        
        private ObservableCollection<Member> _members;
        public ObservableCollection<Member> Members
        {
            get { return _members; }
            set
            {
                if (value == _members)
                    return;

                _members = value;
			    // SortedMembers receives the same collection instance, not a copy. The backup
			    // field is null when the list is null or empty.
			    SortedMembers = _members;
                _backupInfoLineField = _members?.FirstOrDefault()?.InfoLineField;
                OnPropertyChanged("Members");
            }
        }

		private Dictionary<string, List<Member>> _filteredMembers;
        public Dictionary<string, List<Member>> FilteredMembers
        {
            get { return _filteredMembers; }
            set
            {
                if (value == _filteredMembers)
                    return;

                _filteredMembers = value;
                // The dictionary must contain a "members" key, otherwise the indexer throws
                // KeyNotFoundException. That list is copied into a new collection for display.
                SortedMembers = new ObservableCollection<Member>(_filteredMembers[("members")]);
                OnPropertyChanged("FilteredMembers");
            }
        }

        private ObservableCollection<Member> _sortedMembers;
        public ObservableCollection<Member> SortedMembers
        {
            get { return _sortedMembers; }
            private set
            {
                if (value == _sortedMembers)
                    return;

                _sortedMembers = value;
                OnPropertyChanged("SortedMembers");
            }
        }

        private bool _showSortingOptions;
        public bool ShowSortingOptions
        {
            get { return _showSortingOptions; }
            set
            {
                if (value == _showSortingOptions) return;
                _showSortingOptions = value;
                OnPropertyChanged("ShowSortingOptions");
            }
        }

        private bool _showAttendances;
        public bool ShowAttendances
        {
            get { return _showAttendances; }
            set
            {
                if (value == _showAttendances) return;
                _showAttendances = value;
                OnPropertyChanged("ShowAttendances");
            }
        }

        public bool HasClubNavigation { get; set; }

        private string _backupInfoLineField;

        public void SortMembers(int type)
        {
            if (Members == null)
                return;
            var infoLineField = _backupInfoLineField;
            // The current SortedMembers is the starting point, so a type other than 0, 1 or 2
            // leaves the order unchanged but still resets every member's info-line field to the
            // backup.
            ObservableCollection<Member> sorted = SortedMembers;
            switch (type)
            {
                // 0 restores the original Members order. 1 sorts the newest ConsolidatedEntry
                // first and shows that field in the info line. 2 sorts the latest birthday first.
                // In cases 1 and 2, ties are broken by last name and then first name.
                case 0:
                    sorted = Members;
                    break;
                case 1:
                    sorted = new ObservableCollection<Member>(Members.OrderByDescending(m => m.ConsolidatedEntry).ThenBy(m => m.LastName).ThenBy(m => m.FirstName));
                    infoLineField = "ConsolidatedEntry";
                    break;
                case 2:
                    sorted = new ObservableCollection<Member>(Members.OrderByDescending(m => m.Birthday).ThenBy(m => m.LastName).ThenBy(m => m.FirstName));
                    break;
            }
            // These are the same Member objects that Members holds, so their info-line field
            // changes there too.
            foreach (var member in sorted)
                member.InfoLineField = infoLineField;
            SortedMembers = sorted;
        }

        public void FilterMembers(int type)
        {
            // type indexes the keys in the dictionary's enumeration order, and FilteredMembers
            // must already be set. An index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException. Unlike SortMembers, this leaves the info-line fields
            // untouched.
            List<string> keys = FilteredMembers.Keys.ToList();
            SortedMembers = new ObservableCollection<Member>(_filteredMembers[(keys[type])]);
        }
    }
}
