/*
 * Drives an event-creation form bound to a CreateEventViewModel. When the binding context arrives,
 * it preselects the calendar and restores a saved location after short timer delays. Picker
 * changes write the chosen calendar or location back to viewModel.Event. Choosing the location
 * with Id -1 prompts for free text, which becomes a custom entry with Id 0.
 */
using static RenveVan.Data.NewEventData;
using RenveVan.ViewModels.Events;
using Localization;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/Events/CreateEventPage.xaml")]
    public partial class CreateEventPage : IPhoneXAwareContentPage
    {
        CreateEventViewModel viewModel;

        public CreateEventPage()
        {
            InitializeComponent();

            Container = uxPage;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // viewModel is null when the context isn't a CreateEventViewModel; the click and
            // picker handlers use it without a null check.
            viewModel = BindingContext as CreateEventViewModel;
            if (viewModel == null) return;

            var calendar = viewModel.Event.Calendar;
            var location = viewModel.Event.Location;
            if(viewModel.Calendars.Count == 1 || calendar != null)
            {
                // The callback returns false, so it runs once, 200 ms later; a single calendar is
                // selected and the picker locked.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    if (viewModel.Calendars.Count == 1)
                    {
                        uxCalendar.SelectedIndex = 0;
                        uxCalendar.IsEnabled = false;
                    }
                    else
                    {
                        uxCalendar.SelectedItem = calendar;
                    }

                    if (location != null && location.Id != -1)
                    {
                        // Location selection waits a further 200 ms after the calendar is set and
                        // applies only if Locations contains that instance.
                        Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                        {
                            if (viewModel.Locations.Contains(location)) uxLocation.SelectedItem = location;
                            return(false);
                        });
                    }
                    return false;
                });
            }
        }

        private void Calendar_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!((sender as Picker).SelectedItem is Calendar c)) return;
            viewModel.Event.Calendar = c;
        }

        private async void Location_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            if (!(picker.SelectedItem is CalendarLocation c)) return;
            if (c.Id == -1)
            {
                var result = await DisplayPromptAsync(Localize.Translate("CreateEvent.Field.Location.Other"), Localize.Translate("CreateEvent.Field.Location.Enter"), "OK", "Cancel", null, -1, null, "");
                // Any earlier custom entry (Id 0) is removed first, so at most one exists.
                var oldLoc = viewModel.Locations.Where(l => l.Id == 0).FirstOrDefault();
                if(oldLoc != null)
                {
                    viewModel.Locations.Remove(oldLoc);
                }

                // A cancelled prompt (null) or blank text clears the selection instead of adding
                // an entry.
                if (string.IsNullOrEmpty(result?.Trim()))
                {
                    picker.SelectedItem = null;
                }
                else
                {
                    viewModel.Locations.Insert(1, new CalendarLocation { Id = 0, Name = result.Trim() });
                    // Selecting index 1 fires this handler again with Id 0, which takes the else
                    // branch and stores the new entry on Event.Location.
                    picker.SelectedIndex =  1;
                }
            }
            else
            {
                viewModel.Event.Location = c;
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void Add_Clicked(object sender, EventArgs e)
        {
            viewModel.CreateEvent();
        }
    }
}
