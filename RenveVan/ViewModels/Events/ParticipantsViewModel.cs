/*
 * Holds the participants of an event, split into named lists such as members, and shows one list
 * at a time, optionally filtered by text and ordered by club. Setting FilteredMembers labels every
 * member with their club and club count, then shows the "members" list. FilterMembers and
 * SetFilter then rebuild Members from the chosen list, and each remembers the list index or filter
 * for the next call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.Events
{
    public class ParticipantsViewModel : AbstractViewModel
    {
        private string _filter = string.Empty;
        private int _type;
        private bool _isGroupedByClub;
        private Dictionary<string, List<Member>> _filteredMembers;
        private ObservableCollection<Member> _members;

        public const int MaxUnknownMembers = 80;

        #region Constructor

        public ParticipantsViewModel(IPhoneFeatureService phoneService) : base(phoneService)
        {

        }

        #endregion

        #region Properties
        /// <summary>
        /// Changing this only notifies; the order changes on the next FilterMembers call.
        /// </summary>
        public bool IsGroupedByClub
        {
            get { return _isGroupedByClub; }
            set
            {
                if (value == _isGroupedByClub) return;
                _isGroupedByClub = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<string, List<Member>> FilteredMembers
        {
            get { return _filteredMembers; }
            set
            {
                if (value == _filteredMembers) return;
                _filteredMembers = value;
                // Members are counted per club within each list, with 0 standing for no club;
                // three members of one club in a list are each labelled with that club's full name
                // and "(3)". A member object found in more than one list keeps the label from the
                // list processed last.
                foreach (var groupName in _filteredMembers.Keys)
                {
                    var counts = new Dictionary<int, int>();
                    int clubId;
                    foreach (var m in _filteredMembers[groupName])
                    {
                        clubId = m.Club?.Id ?? 0;
                        if (!counts.ContainsKey(clubId)) counts.Add(clubId, 0);
                        counts[clubId]++;
                    }
                    foreach (var m in _filteredMembers[groupName])
                    {
                        m.GroupName = $"{m.Club?.FullName} ({counts[m.Club?.Id ?? 0]})";
                    }
                }
                // The dictionary needs a "members" key, or this throws KeyNotFoundException; that
                // list is shown unfiltered.
                Members = new ObservableCollection<Member>(_filteredMembers["members"]);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Member> Members
        {
            get { return _members; }
            private set
            {
                if (value == _members) return;
                _members = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        #region Methods

        public void FilterMembers(int type)
        {
            _type = type;
            // type is an index into the keys in the dictionary's enumeration order, so with the
            // keys members and guests, 1 picks guests; FilteredMembers must be set first.
            var keys = FilteredMembers.Keys.ToList();
            var source = _filteredMembers[keys[type]];

            // A member stays when the filter occurs in the first, last or full name, the
            // invited-by text, the club name or the function code, all compared in lower case.
            if (!string.IsNullOrEmpty(_filter)) source = source.Where((m) =>
            {
                if (
                    !m.FirstName.ToLowerInvariant().Contains(_filter) &&
                    !m.LastName.ToLowerInvariant().Contains(_filter) &&
                    !m.FullName.ToLowerInvariant().Contains(_filter) &&
                    !(m.InvitedBy?.ToLowerInvariant().Contains(_filter) ?? false) &&
                    !(m.Club?.Name.ToLowerInvariant().Contains(_filter) ?? false) &&
                    !(m.LionsFunctionCode?.ToLowerInvariant().Contains(_filter) ?? false)) return false;
                return true;
            }).ToList();

            // Without club grouping the list keeps its original order.
            if (IsGroupedByClub)
            {
                source = source.OrderBy((m) => m.Club?.SortingName).ThenBy((m) => m.LastName).ThenBy((m) => m.FirstName).ToList();
            }

            Members = new ObservableCollection<Member>(source);
        }

        public void SetFilter(string filter)
        {
            // The filter is stored lowercased and trimmed, so a null or blank filter shows the
            // whole list; the current list index is kept.
            _filter = filter?.ToLowerInvariant().Trim();
            FilterMembers(_type);
        }

        #endregion Methods
    }
}
