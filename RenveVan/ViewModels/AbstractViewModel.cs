using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenveVan.Services;

namespace RenveVan.ViewModels
{
    /// <summary>
    /// Base of the view models: holds the phone service and raises PropertyChanged, also for
    /// IsBusy, which the views bind to.
    /// </summary>
    public abstract class AbstractViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        protected IPhoneFeatureService PhoneService { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected AbstractViewModel(IPhoneFeatureService phoneService)
        {
            PhoneService = phoneService;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
