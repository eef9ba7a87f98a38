/*
 * Keeps a flyout header bound to the current member: a FEATURES_LOCKED message from AppShell
 * clears its binding context, and a MEMBER_LOADED message from any sender sets it to
 * App.CurrentMember. Tapping the profile area opens that member's person page.
 */
using System;
using RenveVan.ViewModels.Persons;
using GarbeRex.Views;
using GarbeRex.Views.Persons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlyoutHeader : ContentView
	{
		public FlyoutHeader()
		{
			InitializeComponent();
			uxProfile.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(OnOpenProfile) });

			MessagingCenter.Subscribe<AppShell>(this, "FEATURES_LOCKED", (sender) =>
			{
				BindingContext = null;
			});

			MessagingCenter.Subscribe<object>(this, "MEMBER_LOADED", (sender) =>
			{
				BindingContext = App.CurrentMember;
			});
		}

		private void OnOpenProfile()
		{
			// Without a loaded member the tap does nothing and the flyout stays open.
			if (App.CurrentMember == null) return;
			Shell.Current.FlyoutIsPresented = false;
			var viewModel = new PersonViewModel(App.PhoneFeatureService, App.Service, App.CurrentMember, true);
			var personPage = new PersonPage
			{
				HasClubNavigation = true,
				BindingContext = viewModel,
			};
			Navigation.PushAsync(personPage);
		}
	}
}
