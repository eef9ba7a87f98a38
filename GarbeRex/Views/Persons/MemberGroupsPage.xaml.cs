/*
 * Lists a view model's members in a Syncfusion list view and handles three gestures on them. A
 * short tap opens a person page, a hold raises OnSelectMember, and the more-info command shows the
 * member's stored comment. On Android, a tap on a member with extra information waits briefly so
 * that a more-info tap at about the same time can cancel the navigation. The list's ItemsSource is
 * re-read from the bound view model's Members whenever that view model raises PropertyChanged.
 */
namespace GarbeRex.Views.Persons {
	using System;
	using System.Windows.Input;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using GarbeRex.Styles;

	using RenveVan;
	using RenveVan.Data;
	using RenveVan.ViewModels.Persons;
	using RenveVan.EventArguments;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MemberGroupsPage : IPhoneXAwareContentPage {
		MemberGroupsViewModel viewModel;

		/// <summary>
		/// Starting at MinValue makes the elapsed-time check in OnItemTapped pass until a more-info
		/// tap records a real time.
		/// </summary>
		DateTime lastTap = DateTime.MinValue;

        public event EventHandler<MemberEventArgs> OnSelectMember;
		
		public MemberGroupsPage() {
			InitializeComponent();

			MoreInfoTapCommand = new Command(OnMoreInfoTapped);
			// Selection needs a hold, so a plain tap goes only to OnItemTapped.
			ListView.SelectionGesture = Syncfusion.ListView.XForms.TouchGesture.Hold;
			ListView.SelectionChanged += OnMemberSelected;
		}

		protected override void OnBindingContextChanged() {
			base.OnBindingContextChanged();
			Container = UxPage;

			// Unsubscribing first stops a previous view model from still replacing the list's
			// items.
			if(viewModel != null) viewModel.PropertyChanged -= OnViewModelPropertyChanged;
			viewModel = BindingContext as MemberGroupsViewModel;
			if(viewModel == null) return;

			// The handler moves to the new view model and reassigns ItemsSource on any property
			// change.
			viewModel.PropertyChanged += OnViewModelPropertyChanged;
		}

		void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			ListView.ItemsSource = viewModel.Members;
		}

		protected override void OnOrientationChange(DeviceOrientation orientation) {
			base.OnOrientationChange(orientation);
			UxListViewContainer.Padding = FormStyles.ListViewPadding(orientation);
		}

		public ICommand MoreInfoTapCommand { get; }
		
		void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e) {
			Member member = e.ItemData as Member;
			if(member is null) return;
			// A null Type always passes; any other type passes only if it is "MEMBER" and the
			// member is active.
			if(member.Type != null && !(member.Type.Equals("MEMBER") && member.Active)) {
				return;
			}

			if(Device.RuntimePlatform == Device.Android && member.HasAdditionalInformation) {
				// For example, a tap at 0 ms and a more-info tap at 50 ms leave 150 ms elapsed
				// when this fires at 200 ms, so no page opens. Returning false runs the timer
				// once.
				Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
					if((DateTime.Now - lastTap).TotalMilliseconds > 500) {
						ShowPersonPage(member);
					}
					return false;
				});
			} else {
				ShowPersonPage(member);
			}
		}

		void ShowPersonPage(Member member) {
			var personView = new PersonPage() {
				HasClubNavigation = true,
				BindingContext = new RenveVan.ViewModels.Persons.PersonViewModel(App.PhoneFeatureService, App.Service, member, false)
			};
			ListView.SelectedItems.Clear();
			Navigation.PushAsync(personView);
		}

		void OnMoreInfoTapped(object parameter) {
			Member member = parameter as Member;
			if(member is null) return;
			lastTap = DateTime.Now;
            App.PhoneFeatureService.Notify(member.AdditionalInformation["comment"]);
        }

		void OnMemberSelected(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e) {
            Syncfusion.ListView.XForms.SfListView listView = sender as Syncfusion.ListView.XForms.SfListView;
            Member member = listView.SelectedItem as Member;
			if(member is null) return;
            OnSelectMember?.Invoke(this, new MemberEventArgs(member){ Tag = "UNKNOWN" } );
			// Clearing raises SelectionChanged again with no selected item, which returns early at
			// the null check, and it lets the same member be held again.
			listView.SelectedItems.Clear();
        }
	}
}
