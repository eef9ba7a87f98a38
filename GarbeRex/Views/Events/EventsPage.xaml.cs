/*
 * Lists calendar events in groups, taken from the page's view model, and opens a detail page when
 * an event is tapped. The list and the warning are only updated when the binding context is a
 * CalendarEventsViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels.Events;

namespace GarbeRex.Views.Events
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : IPhoneXAwareContentPage
    {
        CalendarEventsViewModel viewModel;

        public EventsPage()
        {
            InitializeComponent();

            Container = uxPage;

            // header template
            listView.GroupHeaderTemplate = new DataTemplate(typeof(Controls.HeaderCell));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            viewModel = this.BindingContext as CalendarEventsViewModel;

            // With any other context the field becomes null and the previous list source and
            // warning state stay in place.
            if (viewModel == null) return;

            listView.ItemsSource = viewModel.GroupedEntries;

            uxWarning.IsVisible = viewModel.IsOwnClubCalendar;
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Tapped items that are not CalendarEvent objects are ignored.
            if (!(e.Item is CalendarEvent calendarEvent))
                return;

            // This local hides the field, and each tap builds a fresh view model for the chosen
            // event.
            var viewModel = new CalendarEventViewModel(App.PhoneFeatureService, App.Service, calendarEvent);

            var page = new EventPage { BindingContext = viewModel };
            // The push is not awaited, so the selection is cleared right away.
            Navigation.PushAsync(page);

            // Clear the selection after tap
            listView.ClearValue(ListView.SelectedItemProperty);
        }
    }
}
