/*
 * Exposes a member collection for binding and raises a property change only when a different
 * collection instance is assigned.
 */
using System.Collections.ObjectModel;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
    public class MemberGroupsViewModel : AbstractViewModel
    {
        private ObservableCollection<Member> _members;

        public MemberGroupsViewModel(IPhoneFeatureService phoneService) : base(phoneService)
        {
        }

        public ObservableCollection<Member> Members
        {
            get { return _members;  }
            set
            {
                // The comparison is by reference, so edits inside the same collection rely on its
                // own notifications.
                if (value == _members)
                {
                    return;
                }
                _members = value;
                OnPropertyChanged("Members");
            }
        }
    }
}
