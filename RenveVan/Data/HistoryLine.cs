/*
 * One entry in a person's function history, with display helpers. Date renders a range or a
 * "since" label, GroupName sorts entries into active or inactive groups, and ExtendedTitle adds a
 * charter-member note.
 */
using System;
using Localization;

namespace RenveVan.Data
{
    public class HistoryLine
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Scope { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Active { get; set; }
        public bool? CharterMember { get; set; }

        /// <summary>
        /// With an EndDate, a start of 01.07.2020 and an end of 30.06.2021 give "01.07.2020 -
        /// 30.06.2021". Without one, the result is the translated "since" word plus the start date.
        /// The dd.MM.yyyy pattern is fixed rather than localized.
        /// </summary>
        public string Date
        {
            get
            {
                string since = string.Format("{0:dd.MM.yyyy}", StartDate);
                string until = EndDate.HasValue ? string.Format("{0:dd.MM.yyyy}", EndDate.Value) : "";

                return !string.IsNullOrEmpty(until) ? since + " - " + until : Localize.Translate("HistoryLine.Since") + " " + since;
            }
        }
        
        public Member Person { get; set; }

        public string GroupName
        {
            get
            {
                if (!this.Active)
                {
                    return Localize.Translate("HistoryLine.Groups.Inactive");
                }
                return Localize.Translate("HistoryLine.Groups.Active");
            }
        }

        public string ExtendedTitle
        {
            get
            {
                string resultTitle = this.Title;
                // Only an explicit true adds the note; null and false keep the plain title. Gender
                // "W" selects the F translation key and any other value selects M. Person must be
                // set whenever CharterMember is true.
                if (this.CharterMember == true)
                {
                    resultTitle = this.Title + " (" + Localize.Translate("Person.CharterMember." + (Person.Gender.Equals("W") ? "F" : "M")) + ")";
                }
                return resultTitle;
            }
        }
    }
}
