/*
 * Shows one district as a sectioned table with its website, committee, clubs and regions, and
 * opens member-list pages from it. Shell navigation assigns the District query property, whose
 * setter takes the district object from LBDispatcher and sets a new DistrictViewModel as
 * BindingContext. That change runs OnBindingContextChanged, which subscribes to the view model's
 * events and builds the table. If regions are missing, it fetches them and rebuilds the table when
 * they arrive. The committee and function-history pages are pushed at once in a busy state; the
 * matching completion handler then fills them or pops them.
 */
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.CZRDM;
using RenveVan.ViewModels.Persons;
using RenveVan.EventArguments;
using GarbeRex.Controls.TableView;
using GarbeRex.Styles;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarbeRex.Views.Persons;
using Localization;
using System;
using System.Linq;
using System.Collections.Generic;
using GarbeRex.ValueConverters;
using Microsoft.AppCenter.Crashes;

namespace GarbeRex.Views.CZRDM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("District", "o")]
    public partial class DistrictPage : OrientationAwareContentPage
    {
        DistrictViewModel viewModel;
        MemberGroupsPage memberGroupsView;
        MemberGroupsPage functionHistoryView;

        /// <summary>
        /// The query string value is ignored. The setter only uses the value as a trigger to load
        /// the parameter and build the view model.
        /// </summary>
        public string District
        {
            set
            {
                District district = LBDispatcher.GetParameter<District>();
                Title = district.Name;
                BindingContext = new DistrictViewModel(App.PhoneFeatureService, App.Service, district);
            }
        }

        public DistrictPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context, or null, returns before events are attached and before
            // the table is built.
            viewModel = BindingContext as DistrictViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.FetchCommitteeCompleted += OnFetchCommitteeCompleted;
            viewModel.FetchFunctionHistoryCompleted += OnFetchFunctionHistoryCompleted;
            // Errors from any view-model fetch are sent to App Center and shown to the user with
            // the exception message.
            viewModel.Error += (sender, e) =>
            {
                Crashes.TrackError(e.Exception);
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            // The table is built first with whatever data the district already holds. With Regions
            // null, the region section is skipped until FetchRegionsCompleted rebuilds the table.
            InitializeTableView();

            if (viewModel.District.Regions == null)
            {
                viewModel.FetchRegionsCompleted += (sender, e) => { InitializeTableView(); };
                viewModel.FetchRegions();
            }
        }

        protected override void OnOrientationChange(DeviceOrientation orientation)
        {
            UxHeader.Padding = FormStyles.HeaderPadding(orientation);
        }

        void InitializeTableView()
        {
            // Clearing is needed because this runs again after regions load. Without it, every
            // section would appear twice.
            tableView.Clear();

            var internetSection = new TVTableSection(true) { Title = Localize.Translate("District.Group.Internet") };

            var organisationSection = new TVTableSection(true) { Title = Localize.Translate("District.Group.Organisation") };

            var regionSection = new TVTableSection(true) { Title = Localize.Translate("District.Group.Regions") };

            // A null or empty website leaves this section empty, and empty sections are not added
            // to the table.
            if (!string.IsNullOrEmpty(viewModel.District.Website))
            {
                TVTextCell websiteCell = new TVTextCell(false)
                {
                    Text = Localize.Translate("District.Website"),
                    Detail = viewModel.District.Website,
                    Command = new Command(() => { App.PhoneFeatureService.Browse(viewModel.District.Website); })
                };

                internetSection.Add(websiteCell);
            }

            if (viewModel.District.HasCommittee)
            {
                organisationSection.Add(new TVImageCell()
                {
                    ImageSource = "Committee",
                    Text = Localize.Translate("District.Committee"),
                    ShowDisclosure = true,
                    Command = new Command(OnFetchCommittee)
                });
            }

            organisationSection.Add(new TVImageCell()
            {
                ImageSource = "Clubs",
                Text = Localize.Translate("Clubs.Title"),
                Command = new Command(() => 
                    { 
                        // The name is escaped so that spaces or '&' do not break the query. The
                        // '//' prefix makes this an absolute Shell route to the clubs page with a
                        // filter.
                        Shell.Current.GoToAsync($"//clubs?filter={Uri.EscapeDataString(viewModel.District.Name)}");
                    })
            });


            var imageConverter = new EntityTypeToImageConverter();

            if (viewModel.District.Regions != null)
            {
                // Each foreach iteration has its own region variable, so every cell's command
                // opens its own region.
                foreach (RenveVan.Data.Region region in viewModel.District.Regions)
                {
                    var regionCell = new TVImageCell()
                    {
                        Text = region.FullName,
                        Command = new Command(() =>
                            {
                                ShowRegion(region);
                            })
                    };
                    // The icon binds to the region itself, not to the page's binding context, and
                    // the converter maps the region's Type to an image.
                    regionCell.SetBinding(TVImageCell.ImageSourceProperty, new Binding(nameof(region.Type), converter: imageConverter, source: region));
                    regionSection.Add(regionCell);
                }
            }

            if (internetSection.Count > 0)
            {
                tableView.Add(internetSection);
            }
            // The organisation section is always added because it always holds the clubs cell.
            tableView.Add(organisationSection);
            if (regionSection.Count > 0)
            {
                tableView.Add(regionSection);
            }
        }

        void OnFetchCommittee()
        {
            // The page is pushed in the busy state before the fetch starts. It keeps its loading
            // indicator until OnFetchCommitteeCompleted clears it.
            memberGroupsView = new MemberGroupsPage
            {
                Title = Localize.Translate("District.Committee"),
                BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService) { IsBusy = true }
            };
            memberGroupsView.OnSelectMember += OnMemberSelected;
            Navigation.PushAsync(memberGroupsView);
            viewModel.FetchCommittee();
        }

        void OnFetchCommitteeCompleted(object sender, EventArgs e)
        {
            // This local shadows the field, so this.viewModel is the district view model. A null
            // Committee pops the page that was pushed.
            MemberGroupsViewModel viewModel = memberGroupsView.BindingContext as MemberGroupsViewModel;
            viewModel.IsBusy = false;
            if (this.viewModel.Committee != null)
            {
                viewModel.Members = this.viewModel.Committee;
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

            List<string> options = new List<string>();
            string functionHistory = string.Format(Localize.Translate("Committee.Action.FunctionHistory"), e.Member.InfoLine);
            options.Add(functionHistory);
            string action = await DisplayActionSheet(Localize.Translate("Person.History"), Localize.Translate("Action.Cancel"), null, options.ToArray());
            // DisplayActionSheet returns the text of the chosen button. Cancel or dismissal does
            // not match the formatted option, so nothing happens.
            if (action == functionHistory)
            {
                functionHistoryView = new MemberGroupsPage
                {
                    Title = Localize.Translate("Person.History"),
                    BindingContext = new MemberGroupsViewModel(App.PhoneFeatureService) { IsBusy = true }
                };
                Navigation.PushAsync(functionHistoryView);
                viewModel.FetchFunctionHistory(e.Member.FunctionId.Value);
            }
        }

        void OnFetchFunctionHistoryCompleted(object sender, EventArgs e)
        {
            // This depends on OnMemberSelected having set functionHistoryView before it started
            // the fetch. A null FunctionMembers pops that page again.
            MemberGroupsViewModel viewModel = functionHistoryView.BindingContext as MemberGroupsViewModel;
            viewModel.IsBusy = false;
            if (this.viewModel.FunctionMembers != null)
            {
                viewModel.Members = this.viewModel.FunctionMembers;
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        void ShowRegion(RenveVan.Data.Region region)
        {
            // The region page gets a new view model built directly from the region object that was
            // tapped.
            RegionPage view = new RegionPage
            {
                Title = region.Name,
                BindingContext = new RegionViewModel(App.PhoneFeatureService, App.Service, region)
            };
            Navigation.PushAsync(view);
        }
    }
}
