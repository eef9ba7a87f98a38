using System;

namespace RenveVan.Data
{
    /// <summary>
    /// Club profile model. A club read from a list or a reference has no Zone; only a fully loaded
    /// club has one. Only BackgroundProfileSource raises PropertyChanged.
    /// </summary>
    public class Club : System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Uuid { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string SortingName { get; set; }
        public int Lci { get; set; }
        public string GenderAccepted { get; set; }
        public DateTime? CharterNight { get; set; }
        public DateTime? DateFoundation { get; set; }
        public string Website { get; set; }
        public string Email { get; set; }
        public SocialNetworks SocialNetworks { get; set; }
        public string MultiDistrict { get; set; }
        public District District { get; set; }
        public Region Region { get; set; }
        public Zone Zone { get; set; }
        public GpsPosition Gps { get; set; }
        public Meeting[] Meetings { get; set; }
        public Club[] SponsorClubs { get; set; }
        public Club[] ReverseSponsorClubs { get; set; }
        public Club[] TwinningClubs { get; set; }
        public bool HasCommittee { get; set; }
        public bool HasCommitteeRestricted { get; set; }
        public bool HasMembers { get; set; }
        public bool HasMembersRestricted { get; set; }
        public bool HasEvents { get; set; }
        public bool HasActivities { get; set; }
        public bool Self { get; set; }
        public string BackgroundImage { get; set; }

        /// <summary>
        /// Tells whether the club is found by a search text: a part of its name or full name, the
        /// whole name of its zone, region or district, or its multi-district number (e.g. "102");
        /// case is ignored.
        /// </summary>
        public bool IsPartialName(string partialName)
        {
            return (Name != null && Name.IndexOf(partialName, StringComparison.OrdinalIgnoreCase) >= 0)
                || (FullName != null && FullName.IndexOf(partialName, StringComparison.OrdinalIgnoreCase) >= 0)
                || string.Equals(Zone?.Name, partialName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Region?.Name, partialName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(District?.Name, partialName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(MultiDistrict, partialName, StringComparison.OrdinalIgnoreCase);
        }

        private Xamarin.Forms.ImageSource _backgroundImageSource;
        public Xamarin.Forms.ImageSource BackgroundProfileSource
        {
            get
            {
                // Built lazily once, as in Member; an invalid URI leaves the value null.
                if (_backgroundImageSource == null && !string.IsNullOrEmpty(BackgroundImage))
                {
                    try
                    {
                        _backgroundImageSource = Xamarin.Forms.ImageSource.FromUri(new Uri(BackgroundImage));
                    }
                    catch { }
                }
                return _backgroundImageSource;
            }
            set
            {
                _backgroundImageSource = value;
                OnPropertyChanged("BackgroundProfileSource");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
