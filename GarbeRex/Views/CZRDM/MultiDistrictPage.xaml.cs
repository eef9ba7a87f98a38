/*
 * Shows one multi-district as a grouped table of tappable rows: an optional website link, an
 * organization group with an optional committee row and a conventions row, and one row per
 * district. Tapping the committee row pushes an empty, busy list page and asks the view model to
 * load; the view model's completion event then fills that page, or pops it when no result came
 * back. Choosing a committee member that has a function offers a history action that follows the
 * same push-then-fill pattern with a second page. The page also stores itself on the current
 * AppShell.
 */
using RenveVan;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls;
using GarbeRex.Controls.TableView;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using GarbeRex.Views.Persons;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.CZRDM
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiDistrictPage : OrientationAwareContentPage
	{
		/// <summary>
		/// Set once in the constructor and read by every handler and by the table rows.
		/// </summary>
		MultiDistrictViewModel viewModel;
		/// <summary>
		/// Committee page awaiting results; OnFetchCommitteeCompleted reads its binding context, so
		/// it is assigned before FetchCommittee is called.
		/// </summary>
		MemberGroupsPage memberGroupsView;
		/// <summary>
		/// Function history page awaiting results, filled by OnFetchFunctionHistoryCompleted.
		/// </summary>
		MemberGroupsPage functionHistoryView;

		public MultiDistrictPage()
		{
			InitializeComponent();

			// Assigned before BindingContext so that OnBindingContextChanged, raised by the next
			// line, already finds the view model.
			viewModel = MultiDistrictViewModel.GetInstance(App.PhoneFeatureService, App.Service);
			BindingContext = viewModel;
			((AppShell)Xamarin.Forms.Shell.Current).multiDistrictPage = this;
		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Without a loaded MultiDistrict, no handlers are attached and no rows are built.
			if (viewModel == null || viewModel.MultiDistrict == null)
				return;

			viewModel.FetchCommitteeCompleted += OnFetchCommitteeCompleted;
			viewModel.FetchFunctionHistoryCompleted += OnFetchFunctionHistoryCompleted;
			// Errors are sent to App Center and shown as an alert with the exception message.
			viewModel.Error += (sender, e) =>
			{
				Crashes.TrackError(e.Exception);
				DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
			};

			InitializeTableView();
		}

		protected override void OnOrientationChange(DeviceOrientation orientation)
		{
			UxHeader.Padding = FormStyles.HeaderPadding(orientation);
		}

		private void InitializeTableView()
		{
			// Cleared first so that a rebuild replaces the rows instead of appending to them.
			tableView.Clear();

			var internetSection = new TVTableSection(true)
			{
				Title = Localize.Translate("MultiDistrict.Group.Internet"),
			};
			var organizationSection = new TVTableSection(true)
			{
				Title = Localize.Translate("MultiDistrict.Group.Organisation"),
			};
			var districtsSection = new TVTableSection(true)
			{
				Title = Localize.Translate("MultiDistrict.Group.Districts"),
			};

			// The website row exists only for a non-empty Website.
			if (!string.IsNullOrEmpty(viewModel.MultiDistrict.Website))
			{
				var cell = new TVTextCell(false)
				{
					Text = Localize.Translate("MultiDistrict.Website"),
					Detail = viewModel.MultiDistrict.Website,
					Command = new Command(() =>
					{
						App.PhoneFeatureService.Browse(viewModel.MultiDistrict.Website);
					})
				};
				internetSection.Add(cell);
			}

			if (viewModel.MultiDistrict.HasCommittee)
			{
				var cell = new TVImageCell
				{
					ImageSource = "Committee",
					Text = Localize.Translate("MultiDistrict.Committee"),
					ShowDisclosure = true,
					Command = new Command(OnFetchCommittee),
				};
				organizationSection.Add(cell);
			}

			var conventionCell = new TVImageCell
			{
				ImageSource = "Teaching",
				Text = Localize.Translate("MultiDistrict.Conventions"),
				ShowDisclosure = true,
				Command = new Command(() =>
				{
					Navigation.PushAsync(new ConventionsPage());
				}),
			};
			organizationSection.Add(conventionCell);

			var converter = new EntityTypeToImageConverter();
			// With null Districts, the district section stays empty and is left out below.
			if (viewModel.MultiDistrict.Districts != null)
			{
				foreach (var district in viewModel.MultiDistrict.Districts)
				{
					var cell = new TVImageCell
					{
						Text = district.FullName,

						Command = new Command(() =>
						{
							// The district object goes through LBDispatcher, while the route
							// carries only the query o=1.
							LBDispatcher.SetParameter(district);
							Xamarin.Forms.Shell.Current.GoToAsync("/district?o=1");
						}),
					};
					// The icon is bound to the district's Type through the converter, with the
					// district as the binding source.
					cell.SetBinding(TVImageCell.ImageSourceProperty, new Binding("Type", converter: converter,
																				 source: district));
					districtsSection.Add(cell);
				}
			}

			// Empty sections are skipped; the organization section always holds at least the
			// conventions row.
			if(internetSection.Count > 0)
				tableView.Add(internetSection);

			tableView.Add(organizationSection);

			if (districtsSection.Count > 0)
				tableView.Add(districtsSection);
		}

		private void OnFetchCommittee()
		{
			// Pushed as an empty, busy page; the completion handler fills it later.
			memberGroupsView = new MemberGroupsPage
			{
				Title = Localize.Translate("MultiDistrict.Committee"),
				BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
				{
					IsBusy = true,
				},
			};
			memberGroupsView.OnSelectMember += OnMemberSelected;
			Navigation.PushAsync(memberGroupsView);
			viewModel.FetchCommittee();
		}

		void OnFetchCommitteeCompleted(object sender, EventArgs e)
		{
			var vm = memberGroupsView.BindingContext as MemberGroupsViewModel;
			vm.IsBusy = false;

			if (viewModel.Committee != null)
			{
				vm.Members = viewModel.Committee;
			}
			else
			{
				// A null Committee removes the placeholder page that was pushed earlier.
				Navigation.PopAsync();
			}
		}

		async void OnMemberSelected(object sender, MemberEventArgs e)
		{
			// Members without a FunctionId get no action sheet.
			if (!e.Member.FunctionId.HasValue)
				return;

			var actions = new List<string>();

			var functionHistory = string.Format(Localize.Translate("Committee.Action.FunctionHistory"),
											   e.Member.InfoLine);
			actions.Add(functionHistory);

			var action = await DisplayActionSheet(Localize.Translate("Person.History"),
												  Localize.Translate("Action.Cancel"),
												  null, actions.ToArray());
			// Cancel or dismissing the sheet yields a different value, so nothing is opened.
			if (action == functionHistory)
			{
				functionHistoryView = new MemberGroupsPage
				{
					Title = Localize.Translate("Person.History"),
					BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
					{
						IsBusy = true,
					},
				};
				Navigation.PushAsync(functionHistoryView);
				viewModel.FetchFunctionHistory(e.Member.FunctionId.Value);
			}
		}

		void OnFetchFunctionHistoryCompleted(object sender, EventArgs e)
		{
			var vm = functionHistoryView.BindingContext as MemberGroupsViewModel;
			vm.IsBusy = false;

			if (viewModel.FunctionMembers != null)
			{
				vm.Members = viewModel.FunctionMembers;
			}
			else
			{
				// A null result removes the history placeholder page.
				Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Zeigen des Zonendialoges
		/// </summary>
		public void ShowZone(Zone zone)
		{
			// The zone page is titled with the zone name and gets its own ZoneViewModel built from
			// the zone.
			var page = new ZonePage
			{
				Title = zone.Name,
				BindingContext = new ZoneViewModel(App.PhoneFeatureService, App.Service, zone)
			};

			Navigation.PushAsync(page);
		}
	}
}
