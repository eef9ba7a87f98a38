/*
 * Holds one calendar event for data binding. Only Attending, AttendingComment and
 * HasUnansweredQuestions raise PropertyChanged, and two of them also raise it for Self so bindings
 * to the whole event refresh. The date label properties route through GetHumanReadableDate and the
 * custom date providers. CheckHasUnansweredQuestions recomputes the unanswered flag from
 * Questions, and GetProperty/SetProperty give string-name access to AttendingComment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RenveVan.Formatters;
using Localization;

namespace RenveVan.Data
{
    public class CalendarEvent : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public int MetaId { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool AllDay { get; set; }
        public string Description { get; set; }
        public Link[] Links { get; set; }
        public Location Location { get; set; }
        public string Attachment { get; set; }
        public string Banner { get; set; }

        private string _attending;
        public bool RegistrationEnabled { get; set; }
        public DateTime? RegistrationDueDate { get; set; }
        public string RegistrationUrl { get; set; }
        public string ReviewBarcode { get; set; }
        public bool HasTicket { get; set; }
        public bool IsReviewer { get; set; }
        public bool CanReview { get; set; }
        public bool CanInviteMember { get; set; }
        public bool CanInviteGuest { get; set; }
        public bool CanInvitePartner { get; set; }

        /// <summary>
        /// Setting the same value again does nothing. A change raises PropertyChanged for Attending
        /// and for Self.
        /// </summary>
        public string Attending
        {
            get { return _attending; }
            set
            {
                if (value == _attending)
                    return;
                _attending = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Self));
            }
        }

        public string Organizer { get; set; }

        /// <summary>
        /// Prefixes the organizer with a translated label. With Organizer null, the result is still
        /// the label followed by a space.
        /// </summary>
        public string OrganizerAccessible
        {
            get
            {
                return Localize.Translate("Event.Organizer") + " " + Organizer;
            }
        }

        public List<AnswerStatistics> AnswersStatistics { get; set; }

        /// <summary>
        /// Returns the instance itself. PropertyChanged is raised under this name when Attending or
        /// HasUnansweredQuestions changes, which lets a binding to Self re-evaluate against the
        /// whole event.
        /// </summary>
        public CalendarEvent Self
        {
            get { return this;  }
        }

        public bool CompletelyLoaded { get; set; }
        
        private string _attendingComment;

        public string AttendingComment
        {
            get { return _attendingComment; }
            set
            {
                if (value == _attendingComment)
                    return;
                _attendingComment = value;
                OnPropertyChanged();
            }
        }

        public bool HasRegistration { get; set; }

        /// <summary>
        /// True when the internal registration flag is set or an external URL is present; an empty
        /// URL counts as none.
        /// </summary>
        public bool HasInternalOrExternalRegistration => HasRegistration || !string.IsNullOrEmpty(RegistrationUrl);

        public bool HasQuestions { get; set; }
        
        public QuestionAnswer[] Questions { get; set; }
        
        public List<Question> AllQuestions { get; set; }

        private bool _hasUnansweredQuestions;
        
        /// <summary>
        /// Like Attending, a change notifies both this property and Self.
        /// </summary>
        public bool HasUnansweredQuestions
        {
            get { return _hasUnansweredQuestions; }
            set
            {
                if (value == _hasUnansweredQuestions)
                    return;
                _hasUnansweredQuestions = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Self));
            }
        }

        public Member[] GuestPersons { get; set; }

        public Club[] Guests { get; set; }

        /// <summary>
        /// Only AttendingComment is reachable by name; any other name, including null, throws
        /// NotImplementedException.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            if (propertyName == "AttendingComment")
                return AttendingComment;
            throw new NotImplementedException("Cannot dynamically access property \"" + propertyName + "\"");
        }
        
        /// <summary>
        /// Same single-name rule as GetProperty; the setter of AttendingComment then raises its
        /// change notification.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            if (propertyName == "AttendingComment")
            {
                AttendingComment = value;
                return;
            }
            throw new NotImplementedException("Cannot dynamically access property \"" + propertyName + "\"");
        }

        /// <summary>
        /// Can only clear the flag, never set it. It returns early when the flag is already false
        /// or Questions is null. Otherwise it sets the flag to whether any QuestionAnswer reports
        /// IsUnanswered, stopping at the first one, so an empty Questions array turns the flag off.
        /// </summary>
        public void CheckHasUnansweredQuestions()
        {
            if (!HasUnansweredQuestions || this.Questions == null)
                return;
            
            bool newHasUnansweredQuestions = false;

            foreach (QuestionAnswer questionAnswer in this.Questions)
            {
                if (questionAnswer.IsUnanswered())
                {
                    newHasUnansweredQuestions = true;
                    break;
                }
            }
            HasUnansweredQuestions = newHasUnansweredQuestions;
        }
        
        /// <summary>
        /// Same day and not all-day, with start 14:00 and end 16:00 tomorrow, gives
        /// "&lt;Tomorrow&gt; 14:00 - 16:00". A missing or equal end time shows only "14:00". Across
        /// days, all-day gives "&lt;start day&gt; - &lt;end day&gt;", and otherwise "&lt;start
        /// day&gt; 14:00 - &lt;end day&gt; 16:00". A one-day all-day event shows just the day.
        /// </summary>
        public string Date
        {
            get
            {
                string resultDate = GetHumanReadableDate(StartDate.Date, false);
                string from = string.Format("{0:HH:mm}", StartDate);
                string to = EndDate.HasValue ? string.Format("{0:HH:mm}", EndDate) : from;

                // Without EndDate the end day falls back to the start day, so the same-day branch
                // is taken.
                string toDate = GetHumanReadableDate(EndDate?.Date ?? StartDate.Date, false);

                // Compares the rendered day labels, not the DateTime values.
                if (resultDate == toDate)
                {
                    if (!AllDay)
                    {
                        resultDate += " " + from;

                        // Avoid 22:00 - 22:00
                        if (to != from)
                        {
                            resultDate += " - " + to;
                        }
                    }
                }
                else
                {
                    if (AllDay)
                    {
                        resultDate += " - " + toDate;
                    }
                    else
                    {
                        resultDate += " " + from + " - " + toDate + " " + to;
                    }
                }
                return resultDate;
            }
        }

        /// <summary>
        /// Uses the short custom format, or Today/Tomorrow/Yesterday, and appends the translated
        /// "at" word plus the start time unless all-day. EndDate is ignored.
        /// </summary>
        public string DateShort
        {
            get
            {
                string resultDate = GetHumanReadableDate(StartDate.Date, true);
                string from = string.Format("{0:HH:mm}", StartDate);

                if (!AllDay)
                {
                    resultDate += " " + Localize.Translate("Event.Date.At") + " " + from;
                }
                return resultDate;
            }
        }

        /// <summary>
        /// A date exactly equal to today, today plus one or today minus one becomes the translated
        /// word whatever shortDate says. The comparison is exact, so callers pass .Date; a value
        /// with a time part never matches. Otherwise shortDate picks CustomShortDateProvider, else
        /// a translated DateTime pattern.
        /// </summary>
        private static string GetHumanReadableDate(DateTime date, bool shortDate)
        {

            string resultDate;
            if (date == DateTime.Today)
            {
                resultDate = Localize.Translate("Event.Date.Today");
            }
            else if (date == DateTime.Today.AddDays(1))
            {
                resultDate = Localize.Translate("Event.Date.Tomorrow");
            }
            else if (date == DateTime.Today.AddDays(-1))
            {
                resultDate = Localize.Translate("Event.Date.Yesterday");
            }
            else if (shortDate)
            {
                resultDate = string.Format(new CustomShortDateProvider(), "{0}", date);
            }
            else
            {
                resultDate = date.ToString(Localize.Translate("Format.Date.Day_ddMMyyyy"));
            }
            return resultDate;
        }

        /// <summary>
        /// Renders start and end with the full custom format. When they render differently, the
        /// start switches to the short format followed by " - " and the full end. With no EndDate,
        /// or identical output, only the full start is shown.
        /// </summary>
        public string FullDateHuman
        {
            get
            {
                string fromDate = string.Format(new CustomFullDateProvider(), "{0}", StartDate);
                string toDate = EndDate.HasValue ? string.Format(new CustomFullDateProvider(), "{0}", EndDate) : fromDate;

                string resultDate = fromDate;
                if (fromDate != toDate)
                {
                    resultDate = string.Format(new CustomShortDateProvider(), "{0}", StartDate) + " - " + toDate;
                }
                return resultDate;
            }
        }

        /// <summary>
        /// Falls back to a fixed image name when Banner is null or empty.
        /// </summary>
        public string BannerOrDefault
        {
            get
            {
                if (string.IsNullOrEmpty(Banner))
                {
                    return "EventPlaceholder";
                }
                return Banner;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. The null-conditional invoke skips
        /// raising when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
