using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenveVan.Services;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Persons;

namespace GarbeRex.Views.CZRDM {
	/// <summary>
	/// Conventions page.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConventionsPage : IPhoneXAwareContentPage {

		#region fields

		// The view model
		ConventionsViewModel viewModel;

		#endregion


		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ConventionsPage"/> class.
		/// </summary>
		public ConventionsPage() {
			InitializeComponent();

			// Container must be set after InitializeComponent, because UxPage only exists once the
			// XAML has loaded.
			Container = UxPage; // from page (could be none on layout)

			viewModel = new ConventionsViewModel(App.PhoneFeatureService, App.Service);
			BindingContext = viewModel;

			// The handler is attached before Fetch so no completion is missed. Each completed load
			// pushes a new PersonPage, so repeated taps can stack several pages.
			viewModel.LoadMemberCompleted += (sender, e) => {

				PersonViewModel innerViewModel = new PersonViewModel(App.PhoneFeatureService, App.Service, e.Member, false );
				Persons.PersonPage personPage = new Persons.PersonPage() {
					// Internal page, [success/close] as back button
					HasClubNavigation = true,
					BindingContext = innerViewModel
				};
				Navigation.PushAsync(personPage);

			};

			viewModel.Fetch();

			ListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;

		}

		#endregion


		#region overrides

		/// <summary>
		/// Raises the orientation change event.
		/// </summary>
		/// <param name="orientation">Orientation.</param>
		protected override void OnOrientationChange(DeviceOrientation orientation) {
			base.OnOrientationChange(orientation);
			// Recompute the padding on each rotation so list items keep their layout in both
			// orientations.
			UxListViewContainer.Padding = Styles.FormStyles.ListViewPadding(orientation);
		}

		#endregion



		#region methods / event handlers

		/// <summary>
		/// Ons the item tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e) {
			if( e.ItemData is RenveVan.Data.Convention item ) {
				if( item.ChairpersonActive ) {
					// Only active chairpersons open a profile; the XAML shows inactive ones with a
					// sepia photo, and tapping them does nothing. The profile page opens later,
					// through LoadMemberCompleted.
					viewModel.LoadMember(item.CouncilChairperson.Uuid);
				}
			}
		}

		#endregion


	}
}
