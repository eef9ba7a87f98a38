/*
 * A flyout item with badge text that raises a property-change notification only when the text
 * actually changes.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class FlyoutItemBadge : FlyoutItem, INotifyPropertyChanged
    {
        string _badgeText = string.Empty;
        public string BadgeText
        {
            get => _badgeText;
            set
            {
                // An equal value returns early, so bindings see no redundant change.
                if (value == _badgeText)
                    return;

                _badgeText = value;
                OnPropertyChanged(nameof(BadgeText));
            }
        }
    }
}
