/*
 * Lets the user invite a guest to a calendar event through an InviteGuestViewModel that the page
 * creates, binds to and drives. The constructor gives the view model the event, adds a header cell
 * for the event and hooks error alerts. Each send attempt subscribes OnInviteGuestCompleted, and
 * that handler or the error handler removes it again. On success the page pops itself, then raises
 * OnMemberInvited.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RenveVan;
using RenveVan.EventArguments;
using RenveVan.ViewModels.Events;
using GarbeRex.Controls;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InviteGuestPage : ContentPage
	{
        #region Properties

        public InviteGuestViewModel ViewModel { get; private set; }

        #endregion

        #region Events
        /// <summary>
        /// Raised only after a successful invite, once the page has been popped, with the guest's
        /// first and last name.
        /// </summary>
        public event EventHandler<MemberEventArgs> OnMemberInvited;
        #endregion

        #region Constructors

        public InviteGuestPage (RenveVan.Data.CalendarEvent calendarEvent)
		{
			InitializeComponent ();

			ViewModel = new InviteGuestViewModel(App.PhoneFeatureService, App.Service);
			ViewModel.CalendarEvent = calendarEvent;
			ViewModel.Error += (sender, e) =>
			{
				// Dropping the completion handler here stops a failed attempt's subscription from
				// adding to the next send's subscription.
				ViewModel.InviteGuestCompleted -= OnInviteGuestCompleted;

				var message = e.Exception.Message;
				DisplayAlert(Localize.Translate("Dialog.Error.Title"), message, "OK");
			};

			var calendarEventHeaderCell = new EventDetailHeaderCell(calendarEvent);
			// Index 0 puts the event header above the children declared in XAML.
			Container.Children.Insert(0, calendarEventHeaderCell.View);

            BindingContext = ViewModel;

		}

        #endregion

        #region EventHandlers

        private void PickFromAddressBook(object sender, EventArgs eventArgs)
        {
            ViewModel.PickFromAddressBook();
        }

        private void SendInvitation(object sender, EventArgs eventArgs)
        {
            if (ViewModel.CanInvite == true)
            {
                // Subscribed per attempt, and the handler detaches itself, so one completion runs
                // it once.
                ViewModel.InviteGuestCompleted += OnInviteGuestCompleted;
                ViewModel.InviteGuest();
            }
            else
            {
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), ViewModel.ValidationErrors, "OK");
            }
        }
        private async void OnInviteGuestCompleted(object sender, InviteGuestViewModel.InviteGuestCompletedEventArgs e)
        {
            // Joins first and last name with a single space.
            var guestName = ViewModel.FirstName + " " + ViewModel.LastName;

            ViewModel.InviteGuestCompleted -= OnInviteGuestCompleted;

            if (e.Success == true)
            {
                await Navigation.PopAsync();
                // Listeners are told only after the page has left the navigation stack.
                OnMemberInvited?.Invoke(this, new MemberEventArgs() { Name = guestName });
            }
            else
            {
               var message = string.Format(Localize.Translate("Event.Action.Invitation.Failure"), guestName);
               App.PhoneFeatureService.Notify(message);
        }
        }

        #endregion
    }
}
