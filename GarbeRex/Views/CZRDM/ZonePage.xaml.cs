/*
 * Shows a zone's details as a grouped table and, on request, opens member-list pages for its
 * committee and for one member's function history. When a ZoneViewModel arrives as binding
 * context, the page subscribes to its completion and error events and builds the table. Tapping
 * the committee cell pushes a busy list page and asks the view model to fetch. The completion
 * handler then fills that page, or pops it when nothing came back. Selecting a committee member
 * follows the same push, fetch, then fill-or-pop pattern for the function history.
 */
using RenveVan.EventArguments;
using RenveVan.Services;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls.TableView;
using GarbeRex.Extensions;
using GarbeRex.Styles;
using GarbeRex.Views.Persons;
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Localization;
using Xamarin.Forms;
using ErrorEventArgs = RenveVan.ViewModels.ErrorEventArgs;

namespace GarbeRex.Views.CZRDM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZonePage : OrientationAwareContentPage
    {
        ////////////////////////////////////////////////////////////////////////

        private ZoneViewModel viewModel;
        /// <summary>
        /// Holds the committee page from its push in OnFetchCommittee until
        /// OnFetchCommitteeCompleted reads its binding context.
        /// </summary>
        private MemberGroupsPage memberGroupsView;
        /// <summary>
        /// Holds the history page from its push in OnMemberSelected until
        /// OnFetchFunctionHistoryCompleted reads its binding context.
        /// </summary>
        private MemberGroupsPage functionHistoryView;

        ////////////////////////////////////////////////////////////////////////

        public ZonePage()
        {
            InitializeComponent();
        }

        ////////////////////////////////////////////////////////////////////////

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            viewModel = BindingContext as ZoneViewModel;
            // Any other binding context leaves viewModel null, so no events are subscribed and no
            // table is built.
            if (viewModel == null) return;

            // These completion events finish the flows that OnFetchCommittee and OnMemberSelected
            // start.
            viewModel.FetchCommitteeCompleted += OnFetchCommitteeCompleted;
            viewModel.FetchFunctionHistoryCompleted += OnFetchFunctionHistoryCompleted;
            viewModel.Error += (sender, e) =>
            {
                // Errors are reported to App Center and also shown to the user with the exception
                // message.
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
            // The table is cleared first so a rebuild on a new binding context replaces the
            // sections rather than adding to them.
            tableView.Clear();

            // The Internet section only ever gets the website cell, and the Organisation section
            // always gets the Clubs cell.
            TVTableSection groupInternet = new TVTableSection(true) { Title = Localize.Translate("Zone.Group.Internet") };
            TVTableSection groupOrganisation = new TVTableSection(true) { Title = Localize.Translate("Zone.Group.Organisation") };

            //#Cell: Website
            if (!String.IsNullOrEmpty(viewModel.Zone.Website))
            {
                TVTextCell cellWebsite = new TVTextCell(false) { Text = Localize.Translate("Zone.Website"), Detail = viewModel.Zone.Website, Command = new Command(() => { App.PhoneFeatureService.Browse(viewModel.Zone.Website); }) };
                groupInternet.Add(cellWebsite);
            }

            //#Cell: Committee
            if (viewModel.Zone.HasCommittee)
            {
                // The committee row appears only when the zone reports a committee, and tapping it
                // starts the committee flow.
                TVImageCell cellCommittee = new TVImageCell() { ImageSource = "Committee", Text = Localize.Translate("Zone.Committee"), ShowDisclosure = true, Command = new Command(OnFetchCommittee) };
                groupOrganisation.Add(cellCommittee);
            }

            //#Cell: Clubs
            {
                // The Clubs row is always shown; it navigates to the clubs route filtered by the
                // zone's short name, escaped.
                TVImageCell cellClubs = new TVImageCell() { ImageSource = "Clubs", Text = Localize.Translate("Clubs.Title"), Command = new Command(() => { Shell.Current.GoToAsync("//clubs?filter=" + Uri.EscapeDataString(viewModel.Zone.Name)); }) };
                groupOrganisation.Add(cellClubs);
            }
            
            // The Internet section is skipped when the zone has no website, which would leave it
            // empty.
            if (groupInternet.Count > 0) tableView.Add(groupInternet);
            tableView.Add(groupOrganisation);
        }

        
        private void OnFetchCommittee()
        {
            // The page starts busy so it shows a loading state until the fetch completes, and its
            // member selection opens the history flow.
            memberGroupsView = new MemberGroupsPage() { Title = Localize.Translate("Zone.Committee"), BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService) { IsBusy = true } };
            memberGroupsView.OnSelectMember += OnMemberSelected;
            Navigation.PushAsync(memberGroupsView);
            // The fetch is started after the push, and its result comes back through
            // FetchCommitteeCompleted.
            viewModel.FetchCommittee();
        }

        private void OnFetchCommitteeCompleted(object sender, EventArgs e)
        {
            // The local viewModel is the list page's view model; this.viewModel is the zone's view
            // model.
            MemberGroupsViewModel viewModel = memberGroupsView.BindingContext as MemberGroupsViewModel;
            viewModel.IsBusy = false;

            // A null committee means the fetch returned nothing, so the empty page that was pushed
            // is popped again.
            if (this.viewModel.Committee != null)
            {
                viewModel.Members = this.viewModel.Committee;
            }
            else Navigation.PopAsync();
        }

        /// <summary>
        /// Handle member selection from committee list. Show functions history if possible and requested. 
        /// </summary>
        private async void OnMemberSelected(object sender, MemberEventArgs e)
        {
            //Function history only if function id is set.
            if (!e.Member.FunctionId.HasValue) return;

            //Show details?
            List<String> choices = new List<String>();
            // This single formatted option is also the value compared against the action sheet
            // result, so Cancel matches nothing and ends the handler.
            String functionHistory = String.Format(Localize.Translate("Committee.Action.FunctionHistory"), e.Member.InfoLine);
            choices.Add(functionHistory);
            

            //Any action selected?
            String selected = await DisplayActionSheet(Localize.Translate("Person.History"), Localize.Translate("Action.Cancel"), null, choices.ToArray());
            
            //#Fetch function history for selected member
            if (selected == functionHistory)
            {
                // The history page is pushed busy, just like the committee page, and
                // FetchFunctionHistoryCompleted fills it later.
                functionHistoryView = new MemberGroupsPage() { Title = Localize.Translate("Person.History"), BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService) { IsBusy = true } };
                Navigation.PushAsync(functionHistoryView);
                // The HasValue check above guarantees a value here.
                viewModel.FetchFunctionHistory(e.Member.FunctionId.Value);
            }
        }

        private void OnFetchFunctionHistoryCompleted(object sender, EventArgs e)
        {
            MemberGroupsViewModel viewModel = functionHistoryView.BindingContext as MemberGroupsViewModel;
            viewModel.IsBusy = false;
 
            // A null result pops the pushed history page instead of leaving an empty list.
            if (this.viewModel.FunctionMembers != null)
            {
                viewModel.Members = this.viewModel.FunctionMembers;
            }
            else Navigation.PopAsync();
        }
    }
}
