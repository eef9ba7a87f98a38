/*
 * Turns one directory member into labelled, editable property groups for a profile edit screen.
 * All the work happens in the constructor. It builds the general, office, home and partner groups
 * in that order. Each entry pairs a translated label with a field name and the member's current
 * value. A group joins PropertyGroups only when it ends up holding at least one property. When the
 * member has no partner, a placeholder partner is written into the given member object, so the
 * caller sees that change on its own instance.
 */
using System;
using System.Collections.ObjectModel;
using RenveVan.Services;

namespace RenveVan.ViewModels.Persons
{
	public class PersonEditProfileViewModel : AbstractViewModel
	{
		private readonly IDirectoryService _service;
		public Data.Member Person { get; private set; }
		public ObservableCollection<PropertyGroup> PropertyGroups { get; private set; }

		public PersonEditProfileViewModel(IPhoneFeatureService phoneService, IDirectoryService service, Data.Member person) : base(phoneService)
		{
			_service = service ?? throw new ArgumentNullException("service");
			Person = person ?? throw new ArgumentNullException("person");
			
			PropertyGroups = new ObservableCollection<PropertyGroup>();	// empty list, suppresses UI errors when the view model is initially loaded
			
			// general information
			var generalGroup = new PropertyGroup(Localization.Localize.Translate("Person.Group.General")) {
				{ Localization.Localize.Translate("Person.EmailPrimary"), "Email", person.Email, Property.PropertyType.Email, true },
				{ Localization.Localize.Translate("Person.TitlePrefix"), "Title", person.Title, Property.PropertyType.Generic, true },
				{ Localization.Localize.Translate("Person.TitleSuffix"), "TitleSuffix", person.TitleSuffix, Property.PropertyType.Generic, true }
			};
		    
            // birthday
            if (person.Birthday != null)
            {
                // determine feb 29st in leap year edge case
                var birthdayThisYear = person.Birthday?.Month == 2 && person.Birthday?.Day == 29 && !DateTime.IsLeapYear(DateTime.Today.Year)
                    ? new DateTime(DateTime.Now.Year, 2, 28)
                    : new DateTime(DateTime.Today.Year, person.Birthday?.Month ?? 1, person.Birthday?.Day ?? 1);

                // Age is counted in whole years: the year difference, minus one while this year's
                // birthday is still ahead. Someone born on 29.02.2000, seen on 28.02.2023: the
                // non-leap year moves the birthday to 28.02, which is not after today, so the age
                // is 23. One day earlier, the age would be 22. Because Birthday?.Year is nullable,
                // the result is a nullable int.
                var currentAge = DateTime.Today.Year - person.Birthday?.Year - (birthdayThisYear > DateTime.Today ? 1 : 0);
                // The date is shown day-first with dots, followed by the translated age text with
                // currentAge as its format argument.
                var birthday = $"{person.Birthday?.ToString("dd.MM.yyyy")} {string.Format(Localization.Localize.Translate("Person.Birthday.Age"), currentAge)}";
                // Unlike the entries above, the birthday goes through the three-argument overload,
                // with no field name or editable flag. Its value is the finished display text, not
                // a DateTime.
                generalGroup.Add(Localization.Localize.Translate("Person.Birthday"), birthday, Property.PropertyType.Generic);
            }

			// Groups without properties are dropped so the screen shows no bare headings; the same
			// check follows each group below.
			if (generalGroup.Properties.Count > 0)
				PropertyGroups.Add(generalGroup);
			
			// business information
			var officeGroup = new PropertyGroup(Localization.Localize.Translate("Person.Group.Office")) {
				{ Localization.Localize.Translate("Person.Company"), "Company", person.Company, Property.PropertyType.Generic, true },
				{ Localization.Localize.Translate("Person.ProfessionTitle"), "ProfessionTitle", person.ProfessionTitle, Property.PropertyType.Generic, true },
				{ Localization.Localize.Translate("Person.ProfessionFunction"), "ProfessionFunction", person.ProfessionFunction, Property.PropertyType.Generic, true },
				{ Localization.Localize.Translate("Person.BusinessMobile"), "BusinessMobile", person.BusinessMobile, Property.PropertyType.MobilePhone, true },
				{ Localization.Localize.Translate("Person.BusinessPhone"), "BusinessPhone", person.BusinessPhone, Property.PropertyType.Phone, true },
				{ Localization.Localize.Translate("Person.BusinessEmail"), "BusinessEmail", person.BusinessEmail, Property.PropertyType.Email, true },
				{ Localization.Localize.Translate("Person.Address"), "BusinessAddress", person.BusinessAddress, Property.PropertyType.Address, true },
				{ Localization.Localize.Translate("Person.WebPage"), "BusinessWww", person.BusinessWww, Property.PropertyType.Url, true }
			};
			
			if (officeGroup.Properties.Count > 0)
				PropertyGroups.Add(officeGroup);
			
			// private information
			var homeGroup = new PropertyGroup(Localization.Localize.Translate("Person.Group.Home")) {
				{ Localization.Localize.Translate("Person.PrivateMobile"), "PrivateMobile", person.PrivateMobile, Property.PropertyType.MobilePhone, true },
				{ Localization.Localize.Translate("Person.PrivatePhone"), "PrivatePhone", person.PrivatePhone, Property.PropertyType.Phone, true },
				{ Localization.Localize.Translate("Person.PrivateEmail"), "PrivateEmail", person.PrivateEmail, Property.PropertyType.Email, true },
				{ Localization.Localize.Translate("Person.Address"), "PrivateAddress", person.PrivateAddress, Property.PropertyType.Address, true },
				{ Localization.Localize.Translate("Person.WebPage"), "PrivateWww", person.PrivateWww, Property.PropertyType.Url, true }
			};
			
			if (homeGroup.Properties.Count > 0)
				PropertyGroups.Add(homeGroup);
			
			var partnerGroup = new PropertyGroup(Localization.Localize.Translate("Person.Group.Partner"));
			// A missing partner is replaced by an empty GUEST member on the person object itself,
			// so the partner fields below always have an object to read.
			if (person.Partner == null)
				person.Partner = new Data.Member { Type = "GUEST" };
			// A partner whose Type is anything other than GUEST is shown as a single member entry.
			// Only a guest partner gets the editable first name, last name, email and birthday
			// fields.
			if (!person.Partner.Type.Equals("GUEST")) {
			    partnerGroup.Add(person.Partner, Property.PropertyType.Member);
			}
			else {
                partnerGroup.Add(Localization.Localize.Translate("Person.Partner.FirstName"), "PartnerFirstName", person.Partner.FirstName, Property.PropertyType.Generic, isEditable: true);
                partnerGroup.Add(Localization.Localize.Translate("Person.Partner.LastName"), "PartnerLastName", person.Partner.LastName, Property.PropertyType.Generic, isEditable: true);
                partnerGroup.Add(Localization.Localize.Translate("Person.Partner.Email"), "PartnerEmail", person.Partner.Email, Property.PropertyType.Email, isEditable: true);
                var birthday = string.Empty;
                if (person.Partner.Birthday != null)
                {
                    // A birthday in year 1000 is shown as day and month only, e.g. 05.03. Any
                    // other year is shown in full, e.g. 05.03.1980.
                    if (person.Partner.Birthday?.Year == 1000)
                        birthday = person.Partner.Birthday?.ToString("dd.MM");
                    else
                        birthday = person.Partner.Birthday?.ToString("dd.MM.yyyy");
                }

                // With no partner birthday the value stays an empty string, but the field is still
                // added so it can be filled in.
                partnerGroup.Add(Localization.Localize.Translate("Person.Partner.Birthday"), "PartnerBirthday", birthday, Property.PropertyType.NullableYearDate, isEditable: true);
			}
			
			if (partnerGroup.Properties.Count > 0)
				PropertyGroups.Add(partnerGroup);			
		}
	}
}
