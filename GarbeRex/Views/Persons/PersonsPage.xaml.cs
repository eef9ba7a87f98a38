/*
 * Shows a sortable list of members and opens a detail page when a member row is tapped. The
 * binding context supplies the view model. The page then fills the sort picker and listens for
 * SortedMembers changes, which refresh the list and add the member count to the title. On Android,
 * a row tap on a member with extra information is delayed, so that a tap on the info control can
 * cancel the navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Localization;
using RenveVan.Data;
using RenveVan.ViewModels.Persons;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Persons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonsPage : IPhoneXAwareContentPage
    {
        PersonsViewModel viewModel;
        private string originalTitle;
        /// <summary>
        /// Set by OnMoreInfoTapped. MinValue means no info tap has happened yet, so a delayed row
        /// tap always goes on to open the page.
        /// </summary>
        private DateTime lastTap = DateTime.MinValue;

        public PersonsPage()
        {
            InitializeComponent();
            Container = UxPage;

            MoreInfoTapCommand = new Command(OnMoreInfoTapped);

            var sizeConverter = new AccessibilitySizeConverter();
            ListView.ItemSize = (double)sizeConverter.Convert(null, typeof(double), "50,55", null);
            ListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            viewModel = BindingContext as PersonsViewModel;
            if (viewModel == null) return;

            uxSorting.ItemsSource = new List<string>()
            {
                Localize.Translate("Persons.Sorting.Name"),
                Localize.Translate("Persons.Sorting.Entry"),
                Localize.Translate("Persons.Sorting.Age")
            };

            // Saved before any count is appended, so OnSortingChanged can restore it. Without that
            // reset, each refresh would append another count.
            originalTitle = Title;

            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(viewModel.SortedMembers))
                {
                    ListView.ItemsSource = viewModel.SortedMembers;

                    var memberCount = viewModel.SortedMembers.Count;
                    // For example, a title of "Persons" with 12 sorted members becomes "Persons
                    // (12)".
                    Title = Title + " (" + memberCount + ")";
                }
            };
        }

        public ICommand MoreInfoTapCommand { get; }

        protected override void OnOrientationChange(DeviceOrientation orientation)
        {
            base.OnOrientationChange(orientation);
            UxListViewContainer.Padding = FormStyles.ListViewPadding(orientation);
        }

        private void OnSortingChanged(object sender, EventArgs e)
        {
            // Restored before sorting, because the re-sort raises SortedMembers and appends the
            // new count to whatever title is current.
            Title = originalTitle;
            viewModel.SortMembers(uxSorting.SelectedIndex);
        }

        void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (!(e.ItemData is Member member)) return;

            // Only entries with no Type or with Type "MEMBER" open a detail page.
            if (member.Type != null && !member.Type.Equals("MEMBER")) return;

            if (Device.RuntimePlatform == Device.Android && member.HasAdditionalInformation)
            {
                // After 200 ms, navigation goes ahead only if no info tap was recorded in the last
                // 500 ms. A recent info tap means the touch was meant for the info control.
                // Returning false makes the timer run once.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    if ((DateTime.Now - lastTap).TotalMilliseconds > 500)
                    {
                        ShowPersonPage(member);
                    }

                    return false;
                });
            }
            else
            {
                ShowPersonPage(member);
            }
        }

        private void ShowPersonPage(Member member)
        {
            var personPage = new PersonPage
            {
                HasClubNavigation = viewModel.HasClubNavigation,
                BindingContext = new PersonViewModel(App.PhoneFeatureService, App.Service, member, false)
            };
            // Clears the selection before pushing, so the tapped row does not stay selected.
            ListView.SelectedItems.Clear();
            Navigation.PushAsync(personPage);
        }

        private void OnMoreInfoTapped(object parameter)
        {
            if (!(parameter is Member member)) return;
            // Recorded before showing the comment, so a pending row-tap timer sees it and skips
            // navigation.
            lastTap = DateTime.Now;
            App.PhoneFeatureService.Notify(member.AdditionalInformation["comment"]);
        }
    }
}
