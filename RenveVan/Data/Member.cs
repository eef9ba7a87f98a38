/*
 * Holds one person's profile: contact, club, award, certification and partner data, plus read-only
 * properties that turn it into display text and images. GetProperty and SetProperty read and write
 * a fixed set of editable fields as strings by name, and writing a partner field creates a partner
 * when none exists. Call InitializePhotos before reading the photo properties when Photo holds a
 * relative path, because it stores the base URL that path is appended to and passes it to the
 * partner and sponsors. Only BackgroundProfileSource raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RenveVan.Data
{
    public class Member : System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Uuid { get; set; }
        public string Type { get; set; }
        public string Function { get; set; }
        /// <summary>
        /// Picks what InfoLine shows: "ConsolidatedEntry", "Function", "Club" or "InvitedBy"; any
        /// other value makes InfoLine null.
        /// </summary>
        public string InfoLineField { get; set; } = "Function";
        public string Motto { get; set; }

        public int? FunctionId { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Gender { get; set; }
        public string Title { get; set; }
        public string TitleSuffix { get; set; }
        public Member Partner { get; set; }
        private string _privateAddress;
        /// <summary>
        /// On set, each two-character sequence of a backslash and an n becomes a real line break,
        /// so a one-line value from the data source shows on several lines; null stays null.
        /// </summary>
        public string PrivateAddress { get => _privateAddress; set => _privateAddress = value?.Replace("\\n", "\n"); }
        public Address PrivateAddressComponents { get; set; }
        public string PrivatePhone { get; set; }
        public string PrivateMobile { get; set; }
        public string PrivateEmail { get; set; }
        public string PrivateWww { get; set; }
        public string Company { get; set; }
        public string ProfessionTitle { get; set; }
        public string ProfessionFunction { get; set; }
        private string _businessAddress;
        /// <summary>
        /// Converted the same way as PrivateAddress.
        /// </summary>
        public string BusinessAddress { get => _businessAddress; set => _businessAddress = value?.Replace("\\n", "\n"); }
        public Address BusinessAddressComponents { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessMobile { get; set; }
        public string BusinessEmail { get; set; }
        public string BusinessWww { get; set; }
        public string Email { get; set; }
        public string Photo { get; set; }
        public string BackgroundImage { get; set; }
        public Club Club { get; set; }
        public string LionsFunctionCode { get; set; }
        public Award[] Awards { get; set; }
        public Certification[] Certifications { get; set; }
        public int Lci { get; set; }
        public System.DateTime FirstEntry { get; set; }
        public System.DateTime? ClubEntry { get; set; }
        /// <summary>
        /// Uses ClubEntry only when it is set and its year is above 1, so a default 0001-01-01
        /// value is ignored; otherwise FirstEntry. Example: ClubEntry null and FirstEntry
        /// 2010-03-01 give 2010-03-01.
        /// </summary>
        public System.DateTime ConsolidatedEntry { get => ClubEntry != null && ((DateTime)ClubEntry).Year > 1 ? (DateTime)ClubEntry : FirstEntry; }
        public System.DateTime? Birthday { get; set; }
        public SocialNetworks SocialNetworks { get; set; }
        public Member[] Sponsors { get; set; }
        public Member[] ReverseSponsors { get; set; }
        public bool Active { get; set; }
        public string InvitedBy { get; set; }
        public bool? IsVip { get; set; }
        public bool? IsSpecialGuest { get; set; }
        public string ShowUrl { get; set; }
        public int Registration { get; set; }
        public bool AccessRestricted { get; set; }
        public string[] Skills { get; set; }
        public bool? Self { get; set; }
        public bool? CanEdit { get; set; }
        public bool? CanCreateEvents { get; set; }

        /// <summary>
        /// Reads a field by name for dynamic editing; a known field that is unset gives "", an
        /// unknown name throws.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            // The case names match those SetProperty accepts, so a value read here can be written
            // back under the same name.
            string propertyValue = null;
            switch (propertyName)
            {
                case "Email":
                    propertyValue = Email;
                    break;
                case "Title":
                    propertyValue = Title;
                    break;
                case "TitleSuffix":
                    propertyValue = TitleSuffix;
                    break;
                case "Company":
                    propertyValue = Company;
                    break;
                case "ProfessionTitle":
                    propertyValue = ProfessionTitle;
                    break;
                case "ProfessionFunction":
                    propertyValue = ProfessionFunction;
                    break;
                case "BusinessMobile":
                    propertyValue = BusinessMobile;
                    break;
                case "BusinessPhone":
                    propertyValue = BusinessPhone;
                    break;
                case "BusinessEmail":
                    propertyValue = BusinessEmail;
                    break;
                case "BusinessWww":
                    propertyValue = BusinessWww;
                    break;
                case "PrivateMobile":
                    propertyValue = PrivateMobile;
                    break;
                case "PrivatePhone":
                    propertyValue = PrivatePhone;
                    break;
                case "PrivateEmail":
                    propertyValue = PrivateEmail;
                    break;
                case "PrivateWww":
                    propertyValue = PrivateWww;
                    break;
                case "PartnerFirstName":
                    // Returns "" when there is no partner.
                    propertyValue = Partner?.FirstName ?? "";
                    break;
                case "PartnerLastName":
                    propertyValue = Partner?.LastName ?? "";
                    break;
                case "PartnerEmail":
                    propertyValue = Partner?.Email ?? "";
                    break;
                case "PartnerBirthday":
                    // The birthday is formatted as yyyy-MM-dd, the form SetProperty parses back
                    // with DateTime.Parse.
                    propertyValue = Partner?.Birthday?.ToString("yyyy-MM-dd") ?? "";
                    break;
                default:
                    throw new System.NotImplementedException($"Cannot dynamically access property \"{propertyName}\"");
            }
            // A known field that is null comes back as "", so callers never get null.
            return propertyValue ?? "";
        }

        /// <summary>
        /// Writes a field by the names GetProperty reads, and throws NotImplementedException for
        /// any other name. Writing any partner field first creates a Partner with Type "GUEST" if
        /// there is none, so even writing null or "" leaves a partner object behind.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            switch (propertyName)
            {
                case "Email":
                    Email = value;
                    break;
                case "Title":
                    Title = value;
                    break;
                case "TitleSuffix":
                    TitleSuffix = value;
                    break;
                case "Company":
                    Company = value;
                    break;
                case "ProfessionTitle":
                    ProfessionTitle = value;
                    break;
                case "ProfessionFunction":
                    ProfessionFunction = value;
                    break;
                case "BusinessMobile":
                    BusinessMobile = value;
                    break;
                case "BusinessPhone":
                    BusinessPhone = value;
                    break;
                case "BusinessEmail":
                    BusinessEmail = value;
                    break;
                case "BusinessWww":
                    BusinessWww = value;
                    break;
                case "PrivateMobile":
                    PrivateMobile = value;
                    break;
                case "PrivatePhone":
                    PrivatePhone = value;
                    break;
                case "PrivateEmail":
                    PrivateEmail = value;
                    break;
                case "PrivateWww":
                    PrivateWww = value;
                    break;
                case "PartnerFirstName":
                    if (Partner == null)
                        Partner = new Member { Type = "GUEST" };
                    Partner.FirstName = value;
                    // Rebuilds FullName from the two name parts. A null last name counts as "" and
                    // Trim drops the space, so FirstName "Ann" with no last name gives "Ann".
                    Partner.FullName = (Partner.FirstName + ' ' + (Partner.LastName ?? "")).Trim();
                    break;
                case "PartnerLastName":
                    if (Partner == null)
                        Partner = new Member { Type = "GUEST" };
                    Partner.LastName = value;
                    Partner.FullName = (Partner.FirstName + ' ' + (Partner.LastName ?? "")).Trim();
                    break;
                case "PartnerEmail":
                    if (Partner == null)
                        Partner = new Member { Type = "GUEST" };
                    Partner.Email = value;
                    break;
                case "PartnerBirthday":
                    if (Partner == null)
                        Partner = new Member { Type = "GUEST" };
                    // Null or "" clears the birthday. Other text goes through DateTime.Parse in
                    // the current culture, which throws FormatException for text it can't read.
                    if (!string.IsNullOrEmpty(value))
                        Partner.Birthday = System.DateTime.Parse(value);
                    else
                        Partner.Birthday = null;
                    break;
                default:
                    throw new System.NotImplementedException($"Cannot dynamically access property \"{propertyName}\"");
            }
        }


        /// <summary>
        /// The club's full name followed by ", " and the function code when there is one; null when
        /// there is no club.
        /// </summary>
        public string ClubAndFunctionCode
        {
            get =>
                Club == null
                    ? null
                : !string.IsNullOrEmpty(LionsFunctionCode)
                    ? $"{Club.FullName}, {LionsFunctionCode}"
                    : Club.FullName;
        }

        public string NameAndFunctionCode
        {
            // Puts the function code and a space in front of Name when the code is not empty.
            get => string.IsNullOrEmpty(LionsFunctionCode) ? Name : LionsFunctionCode + " " + Name;
        }

        private string PhotoBaseUrl { get; set; }
        /// <summary>
        /// Stores the base URL that PhotoUri uses for relative Photo values, then passes it on to
        /// the partner, every sponsor and every reverse sponsor, so their photos resolve too.
        /// </summary>
        public void InitializePhotos(string photoBaseUrl)
        {
            PhotoBaseUrl = photoBaseUrl;
            Partner?.InitializePhotos(photoBaseUrl);
            if (Sponsors != null)
            {
                foreach (var sponsor in Sponsors)
                    sponsor.InitializePhotos(photoBaseUrl);
            }
            if (ReverseSponsors != null)
            {
                foreach (var reverseSponsor in ReverseSponsors)
                    reverseSponsor.InitializePhotos(photoBaseUrl);
            }
        }

        public string MainPhone
        {
            // Takes the first non-null number in this order. An empty string counts as a value,
            // because ?? only skips null.
            get => PrivateMobile ?? BusinessMobile ?? BusinessPhone ?? PrivatePhone;
        }

        public string GroupName { get; set; }

        public string InfoLine
        {
            get
            {
                // ConsolidatedEntry shows only the year, for example "2010". InvitedBy shows a
                // translated label before the name, or "" when no inviter is set.
                switch (InfoLineField)
                {
                    case "ConsolidatedEntry": return ConsolidatedEntry.ToString("yyyy");
                    case "Function": return Function;
                    case "Club": return Club?.FullName;
                    case "InvitedBy": return string.IsNullOrEmpty(InvitedBy) ? "" : Localization.Localize.Translate("Person.InvitedBy") + ' ' + InvitedBy;
                }
                return null;
            }
        }

        public string Name
        {
            // Last name first, then the first name and the middle name if there is one. For
            // example "Smith John" or "Smith John Paul". Without a last name, FullName is used.
            get =>
                string.IsNullOrEmpty(LastName)
                    ? FullName
                : string.IsNullOrEmpty(MiddleName)
                    ? $"{LastName} {FirstName}"
                    : $"{LastName} {FirstName} {MiddleName}";
        }

        public bool HasAward
        {
            // Also true for a VIP or a special guest who has no awards.
            get => (Awards != null && Awards.Length > 0) || (IsVip == true) || (IsSpecialGuest == true);
        }
        public string AwardYears
        {
            get
            {
                // Takes the distinct award years in the order they first appear. More than four
                // years shows the first three and then "...": 2001, 2003, 2005, 2007 and 2009 give
                // "2001\n2003\n2005\n...", while exactly four years are all shown. Awards must not
                // be null here.
                var years = new List<int>(System.Linq.Enumerable.Distinct(Awards.Select(award => award.Year)));
                var awardYears = string.Join("\n", years.Count > 4 ? years.Take(3) : years);
                if (years.Count > 4)
                    awardYears += "\n...";
                return awardYears.Trim();
            }
        }

        public bool HasCertification
        {
            get => Certifications != null && Certifications.Length > 0;
        }
        /// <summary>
        /// One year per line in array order; Trim removes the last line break. Certifications must
        /// not be null.
        /// </summary>
        public string CertificationYears
        {
            get
            {
                var certifications = string.Empty;
                foreach(var certification in Certifications)
                {
                    certifications += certification.Year + "\n";
                }
                return certifications.Trim();
            }
        }
        
        /// <summary>
        /// Returns an empty array instead of null, so HasGuidingLion and the loops below need no
        /// null check. It keeps only certifications whose Type is "GUIDING_LION".
        /// </summary>
        private Certification[] GuidingLionCertifications
        {
            get
            {
                if (Certifications == null)
                    return new Certification[0];

                return Certifications?.Where(c => c.Type == "GUIDING_LION")?.ToArray();
            }
        }

        public bool HasGuidingLion
        {
            get => GuidingLionCertifications.Length > 0;
        }

        /// <summary>
        /// A certification counts when the current year has reached its Year and today is no later
        /// than 30 June of Year plus ValidityYears. Example: Year 2020 with ValidityYears 3 is
        /// valid through 2023-06-30. The loop stops at the first match.
        /// </summary>
        public bool IsGuidingLion
        {
            get 
            {
                var result = false;

                foreach (var guidingLionCertification in GuidingLionCertifications)
                {
                    var validityDate = new DateTime(guidingLionCertification.Year + guidingLionCertification.ValidityYears, 6, 30);
                    if (DateTime.Today.Year >= guidingLionCertification.Year && DateTime.Today <= validityDate)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        public string GuidingLionYears
        {
            get
            {
                var guidingLionCertifications = string.Empty;
                foreach (var guidingLionCertification in GuidingLionCertifications)
                {
                    guidingLionCertifications += guidingLionCertification.Year + "\n";
                }
                return guidingLionCertifications.Trim();
            }
        }
        
        public System.Uri PhotoUri
        {
            // A Photo starting with "http" is used as an absolute URI; any other value is appended
            // to the base URL set by InitializePhotos. With no photo the result is null.
            get => HasPhoto ? (Photo.StartsWith("http", System.StringComparison.InvariantCulture) ? new System.Uri(Photo) : new System.Uri(PhotoBaseUrl + Photo)) : null;
        }

        public bool HasPhoto
        {
            get => !string.IsNullOrWhiteSpace(Photo);
        }

        public bool HasEmail
        {
            get => !string.IsNullOrWhiteSpace(Email);
        }

        public Xamarin.Forms.ImageSource PhotoSource
        {
            // Without a photo URI this falls back to a bundled local image file, so views always
            // get a source.
            get => PhotoUri != null ? 
                    Xamarin.Forms.ImageSource.FromUri(PhotoUri)
                    : Xamarin.Forms.ImageSource.FromFile("MysteryMan.jpg");
        }

        public Xamarin.Forms.ImageSource ProfilePhotoSource
        {
            get => GetPhoto(240);
        }

        public Xamarin.Forms.ImageSource LargePhotoSource
        {
            get => GetPhoto(1536);
        }

        /// <summary>
        /// Adds an s=size query parameter, joined with '?' or with '&amp;' if the URI already has a
        /// query. "…/a.jpg" at size 240 becomes "…/a.jpg?s=240", and "…/a.jpg?v=2" becomes
        /// "…/a.jpg?v=2&amp;s=240". Unlike PhotoSource, this returns null when there is no photo.
        /// </summary>
        public Xamarin.Forms.ImageSource GetPhoto(int size)
        {
            if (!HasPhoto)
                return null;
            var uri = PhotoUri.AbsoluteUri;
            return Xamarin.Forms.ImageSource.FromUri(new System.Uri(uri +
                     (uri.IndexOf('?') == -1 ? '?' : '&') + "s=" + size));
        }

        private Xamarin.Forms.ImageSource _backgroundImageSource;
        public Xamarin.Forms.ImageSource BackgroundProfileSource
        {
            get
            {
                // Built once from BackgroundImage and then cached. If Uri construction throws, the
                // error is swallowed and the cache stays null, so a later read tries again. The
                // setter replaces the cache and notifies bound views.
                if (_backgroundImageSource == null && !string.IsNullOrEmpty(BackgroundImage))
                {
                    // see https://github.com/xamarin/Xamarin.Forms/issues/9351
                    try
                    {
                        _backgroundImageSource = Xamarin.Forms.ImageSource.FromUri(new System.Uri(BackgroundImage));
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

        public bool IsInBirthdayPeriod
        {
            get
            {
                if (Birthday == null)
                    return false;
                // A 29 February birthday falls on 28 February in a non-leap year.
                var birthday = (((DateTime)Birthday).Month == 2 && ((DateTime)Birthday).Day == 29 && !System.DateTime.IsLeapYear(System.DateTime.Today.Year)
                    ? new DateTime(System.DateTime.Now.Year, 2, 28) 
                    : new DateTime(System.DateTime.Today.Year, ((DateTime)Birthday).Month, ((DateTime)Birthday).Day));
                // Now includes the time of day, so the window edges depend on the current hour.
                // Across the year end the birthday of the next or the last year counts.
                var diff = (System.DateTime.Now - birthday).TotalDays;
                if (diff < -180) diff = (System.DateTime.Now - birthday.AddYears(-1)).TotalDays;
                // Example: birthday 2 January, now 28 December. This year's date gives about +360
                // days, so next year's birthday is used, giving about -5.
                if (diff > 180) diff = (System.DateTime.Now - birthday.AddYears(1)).TotalDays;
                // The window runs from 10 days before the birthday to 2 days after it.
                return diff >= -10 && diff <= 2;
            }
        }

        public string ShortBirthday
        {
            get => Birthday?.ToString(Localization.Localize.Translate("Format.Date.ShortBirthday"));
        }
        
        public int LionsYears
        {
            // Days since FirstEntry divided by 365 and rounded with Math.Round's default rounding
            // to even; 3650 days give 10. An unset FirstEntry (DateTime.MinValue) gives 0.
            get => FirstEntry > DateTime.MinValue ? (int)System.Math.Round((DateTime.Today - FirstEntry).TotalDays / 365) : 0;
        }

        public string FirstCharacterInLastName
        {
            // LastName must be non-empty, or Substring throws.
            get => LastName.Substring(0, 1).ToUpperInvariant();
        }

        public Dictionary<string, string> AdditionalInformation;

        /// <summary>
        /// The dictionary is created on first use. Adding a key that already exists throws
        /// ArgumentException from Dictionary.Add.
        /// </summary>
        public void AddAdditionalInformation(string key, string value)
        {
            AdditionalInformation ??= new Dictionary<string, string>();
            AdditionalInformation.Add(key, value);
        }

        public bool HasAdditionalInformation
        {
            // The null-conditional comparison is false when the dictionary was never created.
            get => (AdditionalInformation?.Count > 0);
        }

        public QuestionAnswer[] Answers { get; set; }

        public string FormattedMotto
        {
            // Converted like the address properties, but on read, and trimmed.
            get => Motto?.Replace("\\n", "\n").Trim();
        }

        public override string ToString()
        {
            return FullName;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
