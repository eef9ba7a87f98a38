/*
 * Shows a list of clubs in groups, with a search panel that can be toggled, a sort selector, a
 * country popup and navigation to a club's details. The constructor connects the view model's
 * events to the page, so searches, club loads and country loads reach the UI through those
 * handlers. The initialFilter flag is shared by FilterClubs and SearchCompleted and is cleared
 * after the first search completes. On that first completion, a positive multi-district number is
 * written into the search box instead of the results being shown.
 */
using System;
using System.Collections.Generic;
using RenveVan.Data;
using RenveVan.ViewModels.CZRDM;
using Localization;
using Microsoft.AppCenter.Crashes;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GarbeRex.Controls;

namespace GarbeRex.Views.CZRDM
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	[QueryProperty("Filter", "filter")]
    public partial class ClubsPage : IPhoneXAwareContentPage
	{
        ClubsViewModel viewModel;
        /// <summary>
        /// Cleared by any explicit filter or the first completed search, so the multi-district text
        /// is set into the search box at most once.
        /// </summary>
        bool initialFilter = true;

        public string Filter {
            set {
                // A null value becomes an empty filter, and percent-encoding is undone, so "%20"
                // becomes a space.
                FilterClubs(Uri.UnescapeDataString(value ?? string.Empty));
            }
        }

        public ClubsPage()
		{
			InitializeComponent();
            Container = UxPage;

            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("", "Toolbar_Filter", OnFilter));

            viewModel = new ClubsViewModel(App.PhoneFeatureService, App.Service, new SearchClubs());
            uxSorting.ItemsSource = new List<string>{
                Localize.Translate("Clubs.Sort.Name"),
                Localize.Translate("Clubs.Sort.CharterNight")
            };

            ListView.GroupHeaderTemplate = new DataTemplate(typeof(HeaderCell));
            ListView.GroupShortNameBinding = new Binding("ShortTitle");

            // Errors are reported to crash tracking and also shown to the user, using the
            // exception message as the dialog text.
            viewModel.Error += (sender, e) => {
                Crashes.TrackError(e.Exception);
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            viewModel.SearchCompleted += SearchCompleted;

            // A null club from the load is ignored, so the page stays where it is.
            viewModel.LoadClubCompleted += (object sender, ClubsViewModel.LoadClubCompletedEventArgs e) =>
            {
                if (e.Club != null)
                {
                    ShowClubDetails(e.Club);
                }
            };

            viewModel.LoadCountriesCompleted += (object sender, EventArgs e) =>
            {
                // The selector is rebuilt with a single world image that opens the multi-district
                // popup where it was tapped.
                uxCountrySelector.Children.Clear();
                var flag = new Image{
                    Source = "Misc_World"
                };
                flag.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => {
                        uxMultiDistrictPopup.ShowAtTouchPoint();
                    })
                })   ;
                uxCountrySelector.Children.Add(flag);
            };

            MessagingCenter.Subscribe<AppShell, string>(this, "FEATURES_UNLOCKED", (sender, username) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the search waits 100 ms. Returning false makes the timer run only
                    // once.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        viewModel.Search();
                        return false;
                    });
                }
                else
                {
                    viewModel.Search();
                }
            });        

            BindingContext = viewModel;
        }

        public void OnFilter()
        {
            UxFilters.IsVisible = !UxFilters.IsVisible;
            if (UxFilters.IsVisible)
            {
                UxSearchText.Focus();
            }
        }

        void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.Filter();
        }

        void OnSortingChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // The index follows the order of the source list above: 0 sorts by name and 1 sorts by
            // charter night.
            viewModel.SortClubs(uxSorting.SelectedIndex);
        }

        void OnItemTapped(object sender, EventArgs e)
        {
            var club = (sender as SfEffectsView)?.BindingContext as Club;
            if (club == null)
            {
                return;
            }

            ShowClubDetails(club);
            // The selection is cleared so the same row can be tapped again.
            ListView.ClearValue(Xamarin.Forms.ListView.SelectedItemProperty);
        }
        public void FilterClubs(string filter) 
        {
            // An explicit filter prevents SearchCompleted from later replacing the search text
            // with the multi-district number.
            initialFilter = false;
            UxFilters.IsVisible = true;
            UxSearchText.Text = filter;
        }

        void OnCountryTapped(object sender, ItemTappedEventArgs e)
        {
            var country = e.Item as MDCountry;
            if (country == null) {
                return;
            }
            FilterClubs(country.Id);
            (sender as Xamarin.Forms.ListView).ClearValue(Xamarin.Forms.ListView.SelectedItemProperty);
            uxMultiDistrictPopup.Dismiss();
        }

        public void ShowClubDetails(Club club)
        {
            // A club with a Zone opens its details page directly. A club without one but with a
            // Uuid is loaded first, and LoadClubCompleted calls this method again with the loaded
            // club.
            if (club.Zone != null)
            {
                var clubPage = new ClubPage
                {
                    BindingContext = new ClubViewModel(App.PhoneFeatureService, App.Service, club)
                };
                Navigation.PushAsync(clubPage);
            }
            else if (!string.IsNullOrEmpty(club.Uuid))
            {
                viewModel.LoadClub(club.Uuid);
            }
        }

        void SearchCompleted(object sender, RenveVan.ViewModels.Persons.SearchCompletedEventArgs e)
        {
            if (viewModel.Groups == null)
            {
                // When there are no groups, the list gets a source with one empty entry.
                ListView.ItemsSource = new string[1];
            }
            else
            {
                // For example, with MultiDistrict 12 on the first completion, the search box
                // becomes "12", and the list and title are left unchanged on this pass.
                if (initialFilter && App.PhoneFeatureService.MultiDistrict > 0)
                {
                    initialFilter = false;
                    UxSearchText.Text = App.PhoneFeatureService.MultiDistrict.ToString();
                }
                else {
                    ListView.ItemsSource = viewModel.Groups;
                    // The title shows the result count, for example "Clubs (34)" if the
                    // translation is "Clubs".
                    Title = Localize.Translate("Clubs.Title") + " (" + viewModel.Count.ToString() + ")";
                }
            }
            initialFilter = false;
        }
	}
}
