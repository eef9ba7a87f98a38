using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenveVan.Data;
using RenveVan.Services;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    ///     View model for a list of calendar events.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CalendarEventsViewModel : AbstractViewModel
    {
        #region View Model Management

        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        protected readonly IDirectoryService Service;

        /// <summary>
        /// A public field, not a property, so changing it raises no notification.
        /// </summary>
        public bool IsOwnClubCalendar;
        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="phoneService">
        ///     Service for using features and infrastructure of the phone.
        /// </param>
        /// <param name="service"></param>
        public CalendarEventsViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(
            phoneService)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
        }

        #endregion

        #region Interface Binding

        public ObservableCollection<CalendarEvent> Entries { get; private set; }

        public ObservableCollection<CalendarEventGroup> GroupedEntries { get; private set; }

        /// <summary>
        /// Both collections are replaced; bound views need to be refreshed because no property
        /// change is raised here.
        /// </summary>
        public void SetEntries(IList<CalendarEvent> entries)
        {
            Entries = new ObservableCollection<CalendarEvent>(entries);
            // Grouping follows the order of the given list, so callers should pass events sorted
            // by start date.
            GroupedEntries = CalendarEventGroup.CreateGroups(Entries);
        }

        #endregion
    }
}
