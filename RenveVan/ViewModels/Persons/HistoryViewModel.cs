/*
 * Holds a member's history lines and derives PastAndPresent, the entries whose start date is not
 * later than now. Only the Entries setter rebuilds PastAndPresent, so items added to or removed
 * from the Entries collection afterwards are not filtered again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
    public class HistoryViewModel : AbstractViewModel
    {
        private ObservableCollection<HistoryLine> _entries;
        private ObservableCollection<HistoryLine> _pastAndPresent;

        public HistoryViewModel(IPhoneFeatureService phoneService) : base(phoneService)
        {
        }

        public ObservableCollection<HistoryLine> Entries
        {
            get { return _entries; }
            set
            {
                // The comparison is by reference, so assigning the same collection again does not
                // refresh PastAndPresent.
                if (value == _entries)
                {
                    return;
                }
                _entries = value;
                // The filter uses the clock at assignment time, so an entry starting tomorrow
                // stays hidden until Entries is assigned again.
                PastAndPresent = new ObservableCollection<HistoryLine>(
                    Entries.Where<HistoryLine>(
                        e => e.StartDate <= DateTime.Now
                    )
                );
                OnPropertyChanged("Entries");
            }
        }

        public ObservableCollection<HistoryLine> PastAndPresent
        {
            get { return _pastAndPresent; }
            private set {
                if (value == _pastAndPresent) {
                    return;
                }
                _pastAndPresent = value;
                OnPropertyChanged("PastAndPresent");
            }
        }
    }
}
