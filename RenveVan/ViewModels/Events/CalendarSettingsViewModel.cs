using System;
using RenveVan.Data;
using RenveVan.Services;
using Xamarin.Forms.Internals;

namespace RenveVan.ViewModels.Events
{
    /// <summary>
    ///     View model for the calendar settings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CalendarSettingsViewModel : AbstractViewModel
    {
        #region View Model Management

        /// <summary>
        ///     Reference to model/service instance.
        /// </summary>
        private readonly IDirectoryService _service;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="phoneService">
        ///     Service for using features and infrastructure of the phone.
        /// </param>
        /// <param name="service"></param>
        public CalendarSettingsViewModel(IPhoneFeatureService phoneService, IDirectoryService service) : base(
            phoneService)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }
        #endregion

        /// <summary>
        /// Returns the service's link synchronously; no request or cancellation is involved.
        /// </summary>
        public string GetSubscriptionUri() {
            return _service.GetCalendarSubscriptionUri();
        }
    }
}
