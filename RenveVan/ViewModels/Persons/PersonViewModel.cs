/*
 * Builds the grouped view of one member's profile, and loads the member's history and uploads a
 * background image asynchronously. The constructor fills PropertyGroups once, in display order:
 * social networks, phone and email, skills, office, home, birthday, club data, awards, sponsors,
 * reverse sponsors and a trailing history placeholder. Titles wrapped in double underscores are
 * markers rather than translated headings. FetchHistory and UpdateBackgroundImage each keep their
 * own cancellation source and start a service call. Each finishes on the caller's synchronization
 * context and reports through events, IsBusy or phone notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Localization;
using RenveVan.Data;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
	public class PersonViewModel : AbstractViewModel
	{
	    public Member Person { get; }
		public ObservableCollection<PropertyGroup> PropertyGroups { get; }
		public ObservableCollection<HistoryLine> HistoryLines { get; private set; }
		public event EventHandler<ErrorEventArgs> Error;
		public event EventHandler<EventArgs> FetchHistoryCompleted;
		private readonly IDirectoryService _service;
		
		public PersonViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Member person, bool canEdit = false) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException("service");
		    Person = person ?? throw new ArgumentNullException("person");
		    CanEdit = canEdit;

		    PropertyGroups = new ObservableCollection<PropertyGroup>();

			// social networks
			var socialGroup = new PropertyGroup("__SOCIAL__");
		    // Outside edit mode, the social group appears only when it has entries. In edit mode,
		    // SocialNetworks is created if missing and the group is always added, even when empty.
		    if (!canEdit)
		    {
		        if (person.SocialNetworks != null)
		        {
                    socialGroup.Add("Slack", person.SocialNetworks.Slack, Property.PropertyType.Url);
                    socialGroup.Add("Skype", person.SocialNetworks.Skype, Property.PropertyType.Url);
                    socialGroup.Add("Facebook", person.SocialNetworks.Facebook, Property.PropertyType.Url);
                    socialGroup.Add("Twitter", person.SocialNetworks.Twitter, Property.PropertyType.Url);
                    socialGroup.Add("LinkedIn", person.SocialNetworks.LinkedIn, Property.PropertyType.Url);
                    socialGroup.Add("Xing", person.SocialNetworks.Xing, Property.PropertyType.Url);
                    socialGroup.Add("Instagram", person.SocialNetworks.Instagram, Property.PropertyType.Url);
                    socialGroup.Add("Flickr", person.SocialNetworks.Flickr, Property.PropertyType.Url);
                    socialGroup.Add("YouTube", person.SocialNetworks.YouTube, Property.PropertyType.Url);
                    socialGroup.Add("Pinterest", person.SocialNetworks.Pinterest, Property.PropertyType.Url);
                }

		        if (socialGroup.Properties.Count > 0)
		        {
		            PropertyGroups.Add(socialGroup);
		        }
            }
		    else
		    {
                if (person.SocialNetworks == null) person.SocialNetworks = new SocialNetworks();
                PropertyGroups.Add(socialGroup);
            }


            // telephone numbers and email
            var phoneGroup = new PropertyGroup(Localize.Translate("Person.Group.PhoneEmail")) {
				{ Localize.Translate("Person.PrivateMobile"), person.PrivateMobile, Property.PropertyType.MobilePhone },
				{ Localize.Translate("Person.BusinessMobile"), person.BusinessMobile, Property.PropertyType.MobilePhone },
			    { Localize.Translate("Person.BusinessPhone"), person.BusinessPhone, Property.PropertyType.Phone },
			    { Localize.Translate("Person.PrivatePhone"), person.PrivatePhone, Property.PropertyType.Phone },
			    { Localize.Translate("Person.Email"), person.Email, Property.PropertyType.Email, canEdit }
			};

			if (phoneGroup.Properties.Count > 0)
				PropertyGroups.Add(phoneGroup);
			
			if (person.Skills != null)
			{
                // This tests the member's own CanEdit flag, not the canEdit argument. A member who
                // may edit gets the skills group even with no skills, but each skill is editable
                // only when canEdit was passed. A null Skills array means no group at all.
                if (person.Skills.Length > 0 || person.CanEdit == true)
                {
                    var skillsGroup = new PropertyGroup("__SKILLS_INTERESTS__");
                    foreach (var skill in person.Skills)
                        skillsGroup.Add("skill", skill, isEditable:canEdit);
                    PropertyGroups.Add(skillsGroup);
                }
			}
			
			// business information
			var officeGroup = new PropertyGroup(Localize.Translate("Person.Group.Office")) {
				{ Localize.Translate("Person.Company"), person.Company },
				{ Localize.Translate("Person.ProfessionTitle"), person.ProfessionTitle },
				{ Localize.Translate("Person.ProfessionFunction"), person.ProfessionFunction },
				{ Localize.Translate("Person.Address"), person.BusinessAddress, Property.PropertyType.Address },
				{ Localize.Translate("Person.WebPage"), person.BusinessWww, Property.PropertyType.Url }
			};
			
			if (officeGroup.Properties.Count > 0)
				PropertyGroups.Add(officeGroup);
			
			// private information
			var homeGroup = new PropertyGroup(Localize.Translate("Person.Group.Home")) {
				{ Localize.Translate("Person.Address"), person.PrivateAddress, Property.PropertyType.Address },
				{ Localize.Translate("Person.WebPage"), person.PrivateWww, Property.PropertyType.Url }
			};
			
			if (homeGroup.Properties.Count > 0)
				PropertyGroups.Add(homeGroup);
			
			// misc
			var miscGroup = new PropertyGroup(Localize.Translate("Person.Group.Misc"));
			if (person.Birthday != null)
			{
			    // determine feb 29st in leap year edge case
			    var birthdayThisYear = person.Birthday?.Month == 2 && person.Birthday?.Day == 29 && !DateTime.IsLeapYear(DateTime.Today.Year)
			        ? new DateTime(DateTime.Now.Year, 2, 28)
			        : new DateTime(DateTime.Today.Year, person.Birthday?.Month ?? 1, person.Birthday?.Day ?? 1);

			    // The date is always shown. birthdayThisYear above only feeds the age below, using
			    // the same 28 February rule for a 29 February birthday in a non-leap year.
			    var birthday = person.Birthday?.ToString("dd.MM.yyyy");

                // don't display the age if phoneService.MultiDistrict is set to 114
			    if (phoneService.MultiDistrict != 114)
			    {
			        // Whole years again: born 10.12.1980 and seen on 01.06.2024 gives 2024 - 1980
			        // - 1 = 43, since 10.12.2024 is still ahead.
			        var currentAge = DateTime.Today.Year - person.Birthday?.Year - (birthdayThisYear > DateTime.Today ? 1 : 0);
			        birthday = $"{birthday} {string.Format(Localize.Translate("Person.Birthday.Age"), currentAge)}";
			    }

			    miscGroup.Add(Localize.Translate("Person.Birthday"), birthday);
			}

			if (miscGroup.Properties.Count > 0)
				PropertyGroups.Add(miscGroup);
			
			// Here any partner, guest or not, is shown as a single member entry.
			if (person.Partner != null)
			{
				var partnerGroup = new PropertyGroup(Localize.Translate("Person.Group.Partner"));
				partnerGroup.Add(person.Partner, Property.PropertyType.Member);
				PropertyGroups.Add(partnerGroup);
			}
			
			var lionsGroup = new PropertyGroup(Localize.Translate("Person.Group.Lions"));

			// InvariantCulture's NumberFormat is read-only, so it is cloned before the group
			// separator is changed. With "#,#" and a space separator, 1234567 prints as "1 234
			// 567". An Lci of zero or less gives an empty value.
			var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
		    nfi.NumberGroupSeparator = " ";
		    lionsGroup.Add(Localize.Translate("Person.Lci"), person.Lci > 0 ? person.Lci.ToString("#,#", nfi) : string.Empty);

            // DateTime.MinValue counts as no club entry, both here and in the first-entry test
            // below.
            if (Person.ClubEntry != null && Person.ClubEntry > DateTime.MinValue)
			{
				// Years are approximated as days divided by 365. A fractional part below one half
				// is dropped; otherwise a range is shown. So 3.2 years gives "3" and 3.7 gives
				// "3-4".
				var entry = (DateTime.Today - (DateTime)Person.ClubEntry ).TotalDays / 365;
                // no languages with right-to-left direction for now, therefore dash should be safe 
                var years = (entry - Math.Truncate(entry) < 0.5) ? ((int) Math.Truncate(entry)).ToString() : $"{(int) Math.Truncate(entry)}-{(int) Math.Truncate(entry) + 1}";
				lionsGroup.Add(Localize.Translate("Person.ClubEntry"), $"{((DateTime) Person.ClubEntry).ToString("dd.MM.yyyy")} {string.Format(Localize.Translate("Person.FirstEntry.YearsAgo"), years)}");
			}

		    // First entry is shown when there is no club entry or the club entry is later than the
		    // first entry, meaning the member joined another club earlier.
		    if (Person.ClubEntry == null || Person.ClubEntry == DateTime.MinValue || (Person.ClubEntry > person.FirstEntry))
		    {
		        // Same years rule as the club entry. With a club entry in 2015 and a first entry
		        // in 2005, both lines are listed; with equal dates, only the club entry is.
		        var entry = (DateTime.Today - person.FirstEntry).TotalDays / 365;
		        // no languages with right-to-left direction for now, therefore dash should be safe 
		        var years = (entry - Math.Truncate(entry) < 0.5) ? ((int) Math.Truncate(entry)).ToString() : $"{(int) Math.Truncate(entry)}-{(int) Math.Truncate(entry) + 1}";
		        lionsGroup.Add(Localize.Translate("Person.FirstEntry"), $"{person.FirstEntry.ToString("dd.MM.yyyy")} {string.Format(Localize.Translate("Person.FirstEntry.YearsAgo"), years)}");
            } 

			if (lionsGroup.Properties.Count > 0)
				PropertyGroups.Add(lionsGroup);
			
			var awardsGroup = new PropertyGroup(Localize.Translate("Person.Group.Awards"));
			
			if (person.Awards != null)
			foreach (var award in person.Awards) 
			{
                // The translation of Award.{Type} wins when Translate succeeds. If it throws, the
                // award's own Label is kept, and with no Label the fixed error text is shown.
                var label = !string.IsNullOrEmpty(award.Label) ? award.Label : "ERROR! INVALID AWARD DETECTED.";
                try
                {
                    label = Localize.Translate($"Award.{award.Type}");
                }
                catch
                {
                    // ignore
                }
                // The award year becomes the entry's label and the award name its value.
                awardsGroup.Add(award.Year.ToString(), label);
			}
			
			if (awardsGroup.Properties.Count > 0)
				PropertyGroups.Add(awardsGroup);
			
			var sponsorsGroup = new PropertyGroup(Localize.Translate("Person.Group.Sponsors"));
			
			if (person.Sponsors != null)
			foreach (var sponsor in person.Sponsors)
			{
				// Sponsors, and reverse sponsors below, become one member entry each, in array
				// order.
				sponsorsGroup.Add(sponsor, Property.PropertyType.Member);
			}
			
			if (sponsorsGroup.Properties.Count > 0)
				PropertyGroups.Add(sponsorsGroup);
			
			var reverseSponsorsGroup = new PropertyGroup(Localize.Translate("Person.Group.ReverseSponsors"));
			
			if (person.ReverseSponsors != null)
			foreach (var sponsor in person.ReverseSponsors)
			{
				reverseSponsorsGroup.Add(sponsor, Property.PropertyType.Member);
			}
			
			if (reverseSponsorsGroup.Properties.Count > 0)
				PropertyGroups.Add(reverseSponsorsGroup);
			
			// everytime this member view is viewed, history is reloaded in asynchronous manner, see method FetchHistory() below
		    PropertyGroups.Add(new PropertyGroup("__HISTORY__"));
		}
		
		/// <summary>
		/// Source of the newest history request; FetchHistory cancels and replaces it on every
		/// call.
		/// </summary>
		private CancellationTokenSource _lastCancelSource;
		/// <summary>
		/// Kept apart from the history source so an upload only ever cancels an earlier upload.
		/// </summary>
		private CancellationTokenSource _backgroundImageCancelSource;

        /// <summary>
        /// Set once from the constructor's canEdit argument, which also decides whether the email
        /// and skill entries are editable.
        /// </summary>
        public bool CanEdit { get; }

        /// <summary>
        /// Any earlier history request is cancelled first, so only the latest one updates the view.
        /// </summary>
        public void FetchHistory()
		{
			IsBusy = true;
			
			_lastCancelSource?.Cancel();
			_lastCancelSource = new CancellationTokenSource();
			var token = _lastCancelSource.Token;
			
			// Passing the token to ContinueWith means a request superseded by a later call never
			// reaches OnFetchHistoryCompleted, so stale results cannot overwrite newer ones.
			// TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread has
			// no synchronization context, so this must be called from a thread that has one.
			_service.GetMemberHistoryAsync(Person.Uuid, token).ContinueWith(OnFetchHistoryCompleted, token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// On a fault, this raises Error with the task's AggregateException. Otherwise it replaces
		/// HistoryLines with a new collection and links every line back to Person. HistoryLines
		/// raises no change notification itself, so listeners learn of the new collection only
		/// through FetchHistoryCompleted.
		/// </summary>
		private void OnFetchHistoryCompleted(System.Threading.Tasks.Task<System.Collections.Generic.IList<HistoryLine>> fetchTask)
		{
			IsBusy = false;
			if (fetchTask.IsFaulted)
			{
				Error?.Invoke(this, new ErrorEventArgs(fetchTask.Exception));
				return;
			}
			
			HistoryLines = new ObservableCollection<HistoryLine>(System.Linq.Enumerable.ToList(fetchTask.Result));
			foreach (var line in HistoryLines)
				line.Person = Person;
			
			FetchHistoryCompleted?.Invoke(this, new EventArgs());
		}
		
		/// <summary>
		/// Has a cancellation source of its own, so an upload cancels only an earlier upload, not a
		/// history load.
		/// </summary>
		public void UpdateBackgroundImage(byte[] bytes)
		{
			IsBusy = true;
			
			_backgroundImageCancelSource?.Cancel();
			_backgroundImageCancelSource = new CancellationTokenSource();
			var token = _backgroundImageCancelSource.Token;
			
			// The upload is keyed by Person.Id, whereas the history request uses Person.Uuid.
			_service.UpdateMemberBackgroundImageAsync(Person.Id, bytes, token).ContinueWith(uploadTask =>
			{ 
				IsBusy = false;
				// IsFaulted must be tested first, because reading Result on a faulted task throws.
				// A failed or empty result clears BackgroundProfileSource; success stores the
				// returned string in BackgroundImage.
				if (uploadTask.IsFaulted || string.IsNullOrEmpty(uploadTask.Result)) {
					Person.BackgroundProfileSource = null;
					PhoneService.Notify(Localize.Translate("BackgroundImage.Update.Failure"));
					return;
				}
				
				Person.BackgroundImage = uploadTask.Result;
				PhoneService.Notify(Localize.Translate("BackgroundImage.Update.Success"));
			}, token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}
    }
}
