/*
 * Shows one region as a grouped table: a website section when the region has a website, an
 * organisation section with committee and clubs entries, and a zones section once zones are known.
 * The page attaches to a RegionViewModel when its binding context changes and builds the table at
 * once, then rebuilds it if zones still have to be fetched. Committee and function history follow
 * one pattern: push a busy MemberGroupsPage, ask the view model to fetch, then on the completed
 * event either fill that page's members or pop it when the result is null. The two page fields
 * carry the pushed page from the push step to the matching completion handler.
 */
using System;
using System.Collections.Generic;

using Microsoft.AppCenter.Crashes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RenveVan;
using RenveVan.Data;
using RenveVan.EventArguments;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Persons;

using GarbeRex.Controls.TableView;
using GarbeRex.Views.Persons;

using Localization;

namespace GarbeRex.Views.CZRDM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionPage : OrientationAwareContentPage
    {
        /// <summary>
        /// Set only when the binding context is a RegionViewModel; the table builder and every
        /// handler dereference it, so they assume that has happened.
        /// </summary>
        RegionViewModel viewModel;

        /// <summary>
        /// Page pushed for the committee; OnFetchCommitteeCompleted reads its BindingContext, so it
        /// must be assigned before FetchCommittee is called.
        /// </summary>
        MemberGroupsPage memberGroupsView;
        /// <summary>
        /// Page pushed for a member's function history, filled by OnFetchFunctionHistoryCompleted
        /// in the same way.
        /// </summary>
        MemberGroupsPage functionHistoryView;

        public RegionPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context of any other type yields null here, and the page is then left without
            // handlers or table content.
            viewModel = BindingContext as RegionViewModel;

            if (viewModel == null)
            {
                return;
            }

            // These subscriptions are made each time a RegionViewModel is bound.
            viewModel.FetchCommitteeCompleted += OnFetchCommitteeCompleted;
            viewModel.FetchFunctionHistoryCompleted += OnFetchFunctionHistoryCompleted;

            viewModel.Error += (sender, e) =>
                {
                    // Errors are reported to App Center and shown to the user with the exception
                    // message.
                    Crashes.TrackError(e.Exception);

                    DisplayAlert(
                        title: Localize.Translate("Dialog.Error.Title"),
                        message: e.Exception.Message,
                        cancel: "OK");
                };

            // Builds the table from what the region already holds; without zones the zones section
            // is simply left out.
            InitializeTableView();

            if (viewModel.Region.Zones == null)
            {
                // Subscribed before FetchZones is called, so completion is handled even if the
                // fetch raises the event right away.
                viewModel.FetchZonesCompleted += (sender, e) =>
                {
                    InitializeTableView();
                };
                viewModel.FetchZones();
            }
        }

        protected override void OnOrientationChange(DeviceOrientation orientation)
        {
            UxHeader.Padding = Styles.FormStyles.HeaderPadding(orientation);
        }

        void InitializeTableView()
        {
            // Cleared first because this method runs again after zones arrive, and the sections
            // would otherwise appear twice.
            tableView.Clear();

            var groupSite = new TVTableSection(true)
            {
                Title = Localize.Translate("Region.Group.Internet")
            };

            var groupOrganisation = new TVTableSection(true)
            {
                Title = Localize.Translate("Region.Group.Organisation")
            };

            var groupZones = new TVTableSection(true)
            {
                Title = Localize.Translate("Region.Group.Zones")
            };

            // A null or empty website leaves groupSite empty, and it is then not added to the
            // table.
            if (!string.IsNullOrEmpty(viewModel.Region.Website))
            {
                var site = new TVTextCell(false)
                {
                    Text = Localize.Translate("Region.Website"),
                    Detail = viewModel.Region.Website,
                    Command = new Command(() =>
                    {
                        App.PhoneFeatureService.Browse(viewModel.Region.Website);
                    })
                };

                groupSite.Add(site);
            }

            // The committee entry appears only for regions that report having a committee.
            if (viewModel.Region.HasCommittee)
            {
                groupOrganisation.Add(new TVImageCell
                {
                    ImageSource = "Committee",
                    Text = Localize.Translate("Region.Committee"),
                    ShowDisclosure = true,
                    Command = new Command(OnFetchCommittee)
                });
            }

            // The clubs entry is added unconditionally, so the organisation section is never empty
            // and is always added below.
            groupOrganisation.Add(new TVImageCell
            {
                ImageSource = "Clubs",
                Text = Localize.Translate("Clubs.Title"),
                Command = new Command(() =>
                {
                    // The region name is added to the route escaped.
                    Shell.Current.GoToAsync("//clubs?filter=" + Uri.EscapeDataString(viewModel.Region.Name));
                })
            });

            // One converter instance is shared by every zone cell.
            var converter = new ValueConverters.EntityTypeToImageConverter();

            if (viewModel.Region.Zones != null)
            {
                foreach (Zone zone in viewModel.Region.Zones)
                {
                    var cell = new TVImageCell
                    {
                        Text = zone.FullName,
                        Command = new Command(() =>
                        {
                            // Each cell's command captures its own zone, since a foreach variable
                            // is a fresh variable on every pass.
                            ShowZone(zone);
                        })
                    };

                    // The cell icon comes from converting the zone's Type through the converter,
                    // with the zone as the binding source.
                    cell.SetBinding(TVImageCell.ImageSourceProperty, new Binding(path: "Type", converter: converter, source: zone));
                    groupZones.Add(cell);
                }
            }

            // Add groups

            if (groupSite.Count > 0)
            {
                tableView.Add(groupSite);
            }

            tableView.Add(groupOrganisation);

            if (groupZones.Count > 0)
            {
                tableView.Add(groupZones);
            }
        }

        void OnFetchCommittee()
        {
            // The page is pushed in a busy state before any data exists; the completion handler
            // clears IsBusy later.
            memberGroupsView = new MemberGroupsPage
            {
                Title = Localize.Translate("Region.Committee"),
                BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
                {
                    IsBusy = true
                }
            };

            memberGroupsView.OnSelectMember += OnMemberSelected;

            Navigation.PushAsync(memberGroupsView);

            // Fetching starts only after memberGroupsView is assigned, because the completion
            // handler reads that field.
            viewModel.FetchCommittee();
        }

        void OnFetchCommitteeCompleted(object sender, EventArgs e)
        {
            var model = memberGroupsView.BindingContext as MemberGroupsViewModel;
            model.IsBusy = false;

            // A null committee means there is nothing to show, so the empty page is popped again.
            if (viewModel.Committee != null)
            {
                model.Members = viewModel.Committee;
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        async void OnMemberSelected(object sender, MemberEventArgs e)
        {
            // Members without a function id get no action sheet at all.
            if (!e.Member.FunctionId.HasValue)
            {
                return;
            }

            var buttons = new List<string>();

            var functionHistory = string.Format(
                Localize.Translate("Committee.Action.FunctionHistory"),
                e.Member.InfoLine);

            buttons.Add(functionHistory);

            string action = await DisplayActionSheet(
                    title: Localize.Translate("Person.History"),
                    cancel: Localize.Translate("Action.Cancel"),
                    destruction: null,
                    buttons: buttons.ToArray());

            // The chosen text is compared with the same formatted string; cancelling returns a
            // different value, so nothing happens.
            if (action == functionHistory)
            {
                functionHistoryView = new MemberGroupsPage
                {
                    Title = Localize.Translate("Person.History"),
                    BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService)
                    {
                        IsBusy = true
                    }
                };

                Navigation.PushAsync(functionHistoryView);

                // HasValue was checked above, so FunctionId.Value cannot throw.
                viewModel.FetchFunctionHistory(e.Member.FunctionId.Value);
            }
        }

        void OnFetchFunctionHistoryCompleted(object sender, EventArgs e)
        {
            // Mirrors the committee handler: stop the busy state, then show the members or pop the
            // empty page.
            var model = functionHistoryView.BindingContext as MemberGroupsViewModel;
            model.IsBusy = false;

            if (viewModel.FunctionMembers != null)
            {
                model.Members = viewModel.FunctionMembers;
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        private void ShowZone(RenveVan.Data.Zone zone)
        {
            // Each zone opens its own page with a view model built around that zone.
            var view = new ZonePage
            {
                Title = zone.Name,
                BindingContext = new ZoneViewModel(App.PhoneFeatureService, App.Service, zone)
            };

            Navigation.PushAsync(view);
        }

    }
}
