/*
 * Rebuilds the participants page when the view model replaces its member list: both list views are
 * rebound to the new collection, and the title is set from the selected attendance filter with a
 * member count appended.
 */
using RenveVan.Helpers;
using RenveVan.ViewModels.Events;
using Localization;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    public partial class ParticipantsPage : ContentPage
    {

        void OnViewModelPropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Members":

                    // The flat and grouped lists are both bound to the same new collection.
                    ListView.ItemsSource = viewModel.Members;
                    GroupedListView.ItemsSource = viewModel.Members;

                    // Any other filter value, including null, falls through to the Present title.
                    switch (selectedFilter)
                    {
                        case "ABSENT":
                            Title = Localize.Translate("Participants.Filter.Attendance.Absent");
                            break;
                        case "UNKNOWN":
                            Title = Localize.Translate("Participants.Filter.Attendance.Unknown");
                            break;
                        case "PRESENT":
                        default:
                            Title = Localize.Translate("Participants.Filter.Attendance.Present");
                            break;
                    }

                    int memberCount = viewModel.Members.Count;
                    // A count equal to MaxUnknownMembers gets a leading '>'. For example, if that
                    // limit were 50, the title would end "(>50)", while 12 members give "(12)".
                    Title += " (" + (memberCount == ParticipantsViewModel.MaxUnknownMembers ? ">" + memberCount.ToString() : memberCount.ToString()) + ")";

                    break;
            }
        }

    }
}
