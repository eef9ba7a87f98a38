/*
 * Code-behind for a participants page that shows members in a flat or club-grouped list, filtered
 * by attendance tab and by search text through the bound ParticipantsViewModel. The constructor
 * builds the templates, sizes, toolbar items and tab gestures. The view model is captured only
 * when the binding context changes, so tab and group taps need it to be set first. Selecting a row
 * raises OnSelectMember tagged with the current tab. Tapping a member may open a PersonPage, and
 * on Android a short timer lets a more-info tap cancel that navigation.
 */
using System;
using System.Windows.Input;
using Localization;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.ViewModels.Events;
using RenveVan.ViewModels.Persons;
using GarbeRex.ValueConverters;
using GarbeRex.Views.Persons;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
	[XamlCompilation(XamlCompilationOptions.Compile)]


	public partial class ParticipantsPage : ContentPage
	{
		private ParticipantsViewModel viewModel;

		/// <summary>
		/// Time of the last more-info tap, read by the Android timer in OnItemTapped to skip
		/// navigation after a comment tap.
		/// </summary>
		private DateTime lastTap=DateTime.MinValue;
		/// <summary>
		/// Current tab key; GroupTapped reapplies it, and it is sent as the Tag of OnSelectMember.
		/// </summary>
		private string selectedFilter="PRESENT";

		public ParticipantsPage(bool showAddPerson, bool isReviewer, bool showStatistics)
		{
			InitializeComponent();
			// Both lists share one item template because either may be the one on screen.
			ListView.ItemTemplate=GroupedListView.ItemTemplate=CreateParticipantTemplate();
			GroupedListView.GroupHeaderTemplate=CreateGroupHeaderTemplate();

			ToolbarItems.Clear();
			if (showAddPerson)
			{
				ToolbarItems.Add(new ToolbarItem("","Toolbar_Invite",() =>
				{
					// add one more person
					OnAddMember?.Invoke(this,new EventArgs());
				},ToolbarItemOrder.Primary));
			}

			if (showStatistics)
			{
				ToolbarItems.Add(new ToolbarItem("","Toolbar_Statistics",() =>
				{
					// goto statistics
					OnTapStatistics?.Invoke(this,new EventArgs());
				},ToolbarItemOrder.Primary));
			}

			MoreInfoTapCommand=new Command(OnMoreInfoTapped);

			AccessibilitySizeConverter sizeConverter=new AccessibilitySizeConverter();
			ListView.ItemSize=(double)sizeConverter.Convert(null,typeof(double),"50,55",null);
			GroupedListView.ItemSize=(double)sizeConverter.Convert(null,typeof(double),"50,55",null);
			GroupedListView.GroupHeaderSize=(double)sizeConverter.Convert(null,typeof(double),"63",null);

			// Selection on tap feeds OnMemberSelected, which clears the selection again so the
			// same row can fire a new selection later.
			ListView.SelectionGesture=TouchGesture.Tap;
			ListView.SelectionChanged+=OnMemberSelected;
			GroupedListView.SelectionGesture=TouchGesture.Tap;
			GroupedListView.SelectionChanged+=OnMemberSelected;


			uxButtonPresent.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command=new Command(() =>
				{
					TabChanged("PRESENT");
				}),
			});

			uxButtonAbsent.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command=new Command(() =>
				{
					TabChanged("ABSENT");
				}),
			});

			uxButtonUnknown.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command=new Command(() =>
				{
					TabChanged("UNKNOWN");
				}),
			});

			uxButtonGroup.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command=new Command(() =>
				{
					GroupTapped();
				}),
			});
		}

		public event EventHandler<EventArgs> OnAddMember;
		public event EventHandler<EventArgs> OnTapStatistics;
		public event EventHandler<MemberEventArgs> OnSelectMember;

		public ICommand MoreInfoTapCommand { get; }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// viewModel is assigned even when the cast fails, so a different context leaves it
			// null; the property handler is attached only for a matching model.
			if ((viewModel=BindingContext as ParticipantsViewModel)==null)
				return;

			viewModel.PropertyChanged+=OnViewModelPropertyChanged;
		}

		private void TabChanged(string source)
		{
			// With no members loaded, tab taps are ignored and both the tab visuals and
			// selectedFilter stay as they were.
			if (viewModel.Members==null)
				return;

			// Every tab is reset to its inactive image and grey label before the chosen tab is
			// highlighted.
			uxImagePresent.Source="Participants_PresentInactive";
			uxImageAbsent.Source="Participants_AbsentInactive";
			uxImageUnknown.Source="Participants_UnknownInactive";

			foreach (Label tabLabel in new[] { uxLabelPresent,uxLabelAbsent,uxLabelUnknown })
				tabLabel.TextColor=Color.FromHex("#a1a1a1");

			selectedFilter=source;
			Label currentTabLabel;
			// ABSENT maps to filter 1 and UNKNOWN to 2; any other key, PRESENT included, maps to 0
			// and highlights the present tab.
			switch (selectedFilter)
			{
				case "ABSENT":
				uxImageAbsent.Source="Participants_AbsentActive";
				currentTabLabel=uxLabelAbsent;
				viewModel.FilterMembers(1);
				break;
				
				case "UNKNOWN":
				uxImageUnknown.Source="Participants_UnknownActive";
				currentTabLabel=uxLabelUnknown;
				viewModel.FilterMembers(2);
				break;
				
				default:
				uxImagePresent.Source="Participants_PresentActive";
				currentTabLabel=uxLabelPresent;
				viewModel.FilterMembers(0);
				break;
			}
			currentTabLabel.TextColor=Color.FromHex("#3478f5");
		}

		private void GroupTapped()
		{
			// After toggling, the current filter is reapplied so the members are refiltered in the
			// new mode; the icon and help text then reflect the new state.
			viewModel.IsGroupedByClub=!viewModel.IsGroupedByClub;
			TabChanged(selectedFilter);

			if (viewModel.IsGroupedByClub)
			{
				uxImageGroup.Source="Participants_GroupActive";
				AutomationProperties.SetHelpText(uxImageGroup,Localize.Translate("Participants.Accessibility.GroupingActive"));
			}
			else
			{
				uxImageGroup.Source="Participants_GroupInactive";
				AutomationProperties.SetHelpText(uxImageGroup,Localize.Translate("Participants.Accessibility.GroupingInactive"));
			}
		}

		private void OnFilterChanged(object sender,TextChangedEventArgs e)
		{
			viewModel.SetFilter(e.NewTextValue);
		}

		private void OnItemTapped(object sender,Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			object item=e.ItemData;

			// only act if a valid member was tapped
			if (!(item is Member member) || member.Type==null)
				return;

			// Only MEMBER and FOREIGN_MEMBER open a person page; a restricted foreign member gets
			// the exchange prompt instead.
			bool showPerson=(member.Type!=null) && member.Type.Equals("MEMBER");
			if (member.Type.Equals("FOREIGN_MEMBER"))
			{
				if (member.AccessRestricted)
				{
					OnAccessRestricted();
					return;
				}
				else
					showPerson=true;
			}

			if (!showPerson)
				return;

			// Example: a tap at t starts a one-shot timer (returning false) that fires at t+200
			// ms; if a more-info tap set lastTap at t+50, only 150 ms have passed, under 500, so
			// the page is not shown.
			if (Device.RuntimePlatform=="Android" && member.HasAdditionalInformation)
			{
				// starte Timer, um evtl. hinterher die Comment-Anzeige zu unterdrücken
				Device.StartTimer(TimeSpan.FromMilliseconds(200),() =>
				{
					if ((DateTime.Now-lastTap).TotalMilliseconds>500)
					{
						ShowPersonPage(member);
					}
					return false;
				});
			}
			else
				ShowPersonPage(member);
		}

		private void ShowPersonPage(Member member)
		{
			PersonPage personPage=new PersonPage
			{
				HasClubNavigation=true,
				BindingContext=new PersonViewModel(App.PhoneFeatureService,App.Service,member,false)
			};

			// Kommt man zurück zur Liste, muß die Selektion verloren gehen.
			ListView.SelectedItems.Clear();
			// Both lists are cleared because either may hold the selection.
			GroupedListView.SelectedItems.Clear();
			Navigation.PushAsync(personPage);
		}

		private void OnMoreInfoTapped(object parameter)
		{
			if (!(parameter is Member member))
				return;

			// The time is stored before the comment is shown so that a pending item-tap timer sees
			// it.
			lastTap=DateTime.Now;
			App.PhoneFeatureService.Notify(member.AdditionalInformation["comment"]);
		}

		private void OnMemberSelected(object sender,ItemSelectionChangedEventArgs e)
		{
			SfListView changedList=sender as SfListView;

			// only act if a valid member was selected
			if (!(changedList.SelectedItem is Member member))
				return;

			// Tag tells listeners which tab the member was chosen from.
			OnSelectMember?.Invoke(this,new MemberEventArgs(member) { Tag=selectedFilter });
			changedList.SelectedItems.Clear();
		}

		private async void OnAccessRestricted()
		{
			// Yes opens the exchange settings; Later just closes the alert.
			if (await DisplayAlert(Localize.Translate("Exchange.AccessRestricted.Title"),Localize.Translate("Exchange.AccessRestricted.Explanation"),Localize.Translate("Action.Yes"),Localize.Translate("Action.Later")))
			{
				LBDispatcher.GetInstance().ShowExchangeSettings();
			}
		}
	}
}
