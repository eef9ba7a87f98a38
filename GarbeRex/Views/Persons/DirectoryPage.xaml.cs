using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Persons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Query), "query")]
    [QueryProperty(nameof(Member), "o")]
    public partial class DirectoryPage : IPhoneXAwareContentPage
    {
        private RenveVan.Data.SearchMembers search;
        private RenveVan.ViewModels.Persons.DirectoryViewModel viewModel;
        private ToolbarItem clearHistory;
        private bool returningBack;

        public string Query
        {
            // The query arrives URI-escaped; null becomes an empty string, and setting the text
            // triggers OnValueChanged and thus a search. Shell sets it again when Back returns
            // here; it is applied only when the page is navigated to.
            set
            {
                if (!returningBack) uxQuery.Text = Uri.UnescapeDataString(value ?? string.Empty);
            }
        }

        public string Member
        {
            set
            {
                // The value of the query parameter is not used; the member is taken from the
                // dispatcher's pending parameter, so it must be set there before navigating here.
                // It is taken once, so Back and later navigations do not show it again.
                var member = LBDispatcher.GetParameter<RenveVan.Data.Member>();
                LBDispatcher.SetParameter(null);
                if (member != null) ShowMemberDetails(member);
            }
        }

        public DirectoryPage()
            : this(null)
        {
            Shell.Current.Navigating += (sender, e) => returningBack = e.Target.Location.OriginalString == "..";
        }

        public DirectoryPage(string title)
        {
            InitializeComponent();
            Container = UxPage;
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }

            search = new RenveVan.Data.SearchMembers();
            viewModel = new RenveVan.ViewModels.Persons.DirectoryViewModel(App.PhoneFeatureService, App.Service, search);

            clearHistory = new ToolbarItem(Localization.Localize.Translate("Directory.Action.ClearHistory"), "", OnClearHistory);

            // De la geschiedenis in de list view te tonen.
            HistoryListView.ItemsSource = viewModel.RecentMembers;

            // Verwerkt de zoekresultaten.
            viewModel.SearchCompleted += (sender, e) =>
            {
                // A null People collection is treated as an empty result: a one-element string
                // array is bound so the list renders empty instead of keeping stale results.
                if (viewModel.People == null)
                {
                    // Om een lege te tonen.
                    ListView.ItemsSource = new string[1];
                    ListView.IsVisible = true;
                }
                else
                {
                    if (viewModel.People.Count > 0)
                    {
                        // Om een stuiter effect te overbruggen.
                        ListView.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<RenveVan.Data.Member>() { viewModel.People[0] };
                            
                        // Binding a one-item collection first and then the full list is done to
                        // avoid a visible bounce when the source is replaced; the list is only
                        // rebound when there is at least one result.
                        ListView.ItemsSource = viewModel.People;
                    }

                    // With text but no results, the list stays visible while the trimmed query is
                    // shorter than 4 characters, so "no matches" only appears from 4 characters
                    // on; e.g. "Ja" with zero hits shows an empty list, "Jans" shows the message.
                    ListView.IsVisible = viewModel.People.Count > 0 || viewModel.SearchText.Trim().Length < 4;
                }

                uxNoMatches.IsVisible = !ListView.IsVisible;

                // The message takes the singular text when exactly one member is hidden and the
                // formatted plural text otherwise; it is only shown when the count is above zero.
                uxRestrictedMessage.Text = (viewModel.MembersRestricted == 1) ? Localization.Localize.Translate("Exchange.AccessRestricted.Search.1Locked") : string.Format(Localization.Localize.Translate("Exchange.AccessRestricted.Search.MoreLocked"), viewModel.MembersRestricted);
                uxRestricted.IsVisible = viewModel.MembersRestricted > 0;
            };

            // Toont de details van een lid.
            viewModel.LoadMemberCompleted += (sender, e) =>
            {
                ShowMemberDetails(e.Member);

                // Laat geen selecties achter, anders kan er niets opnieuw worden geselecteerd.
                HistoryListView.SelectedItems.Clear();
            };

            viewModel.Error += (sender, e) => DisplayAlert(Localization.Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");

            // Staat één selectie modus toe.
            ListView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single;

            // Zorgt dat de data bindings worden verbonden.
            BindingContext = viewModel;
        }

        /// <summary>
        /// When a handler is attached, tapping a member only raises this event and no details page
        /// is opened.
        /// </summary>
        public event EventHandler<RenveVan.EventArguments.MemberEventArgs> OnMemberSelected;

        protected override void OnAppearing()
        {
            // The toolbar is rebuilt only while history is shown, with the clear action present
            // only when there are recent members.
            if (HistoryListView.IsVisible)
            {
                // De pagina wordt weer actief.
                ToolbarItems.Clear();
                if (viewModel.RecentMembers.Count > 0)
                {
                    ToolbarItems.Add(clearHistory);
                }
            }
        }

        /// <summary>
        /// Empty text switches back to the history view; any other text hides history and starts a
        /// search whose result is applied in SearchCompleted.
        /// </summary>
        private void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            ToolbarItems.Clear();
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                HistoryListView.IsVisible = false;
                ListView.IsVisible = true;
                uxNoMatches.IsVisible = false;
                viewModel.Search();
            }
            else
            {
                if (viewModel.RecentMembers.Count > 0)
                {
                    ToolbarItems.Add(clearHistory);
                }
                ListView.IsVisible = false;
                uxNoMatches.IsVisible = false;
                HistoryListView.IsVisible = true;
            }
        }

        private void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Get item from list.
            var member = e.ItemData as RenveVan.Data.Member;

            // Ensure we found one.
            if (member == null)
            {
                return;
            }

            // Respond to the event.
            if (OnMemberSelected != null)
            {
                OnMemberSelected(this, new RenveVan.EventArguments.MemberEventArgs(member));
            }
            else
            {
                ShowMemberDetails(member);
            }

            // Laat geen selecties achter, anders kan er niet meer worden geselecteerd!
            ListView.SelectedItems.Clear();
        }

        private void ShowMemberDetails(RenveVan.Data.Member member)
        {
            // Gender is used as the marker that detail data is loaded; a member without it is
            // first fetched by Uuid, and LoadMemberCompleted calls this method again with the
            // loaded member.
            if (member.Gender != null)
            {
                // Detail info is geladen; toon dit.
                var vm = new RenveVan.ViewModels.Persons.PersonViewModel(App.PhoneFeatureService, App.Service, member, false);

                // Toon resultaat als detail view.
                var page = new PersonPage()
                {
                    HasClubNavigation = true,
                    BindingContext = vm
                };

                Navigation.PushAsync(page);
            }
            else
            {
                // Nog geen details; deze worden nu geladen.
                viewModel.LoadMember(member.Uuid);
            }
        }

        private void OnHistoryItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Get item from list.
            var member = e.ItemData as RenveVan.Data.SearchHistoryMember;

            // Ensure we found one.
            if (member == null)
            {
                return;
            }

            // Respond to the event.
            if (OnMemberSelected != null)
            {
                OnMemberSelected(this, new RenveVan.EventArguments.MemberEventArgs(member));
            }
            else
            {
                // History entries always go through LoadMember, so their details are fetched
                // before the page opens.
                viewModel.LoadMember(member.Uuid);
            }

            // Laat geen selecties achter, anders kan er niet meer worden geselecteerd!
            HistoryListView.SelectedItems.Clear();
        }

        private void OnClearHistory()
        {
            RenveVan.Helpers.History.ClearRecentMembers();
            ToolbarItems.Clear();
        }

        void RemoveFromHistory(object sender, EventArgs eventArgs)
        {
            // The sender is the tapped grid inside the swipe template; its binding context is the
            // history entry being swiped.
            var member = (sender as Grid).BindingContext as RenveVan.Data.SearchHistoryMember;
            if (member != null)
            {
                RenveVan.Helpers.History.RemoveRecentMember(member);
            }

            // The swipe is closed and the selection cleared so the row can be swiped or selected
            // again.
            HistoryListView.ResetSwipe(false);
            HistoryListView.SelectedItems.Clear();

            // Once the last entry is removed the clear action no longer applies.
            if (viewModel.RecentMembers.Count == 0)
            {
                ToolbarItems.Clear();
            }
        }
        
        private async void OnAccessRestricted(object sender, EventArgs e)
        {
            // Only the "Yes" answer opens the exchange settings; "Later" just closes the dialog.
            bool yes = await DisplayAlert(Localization.Localize.Translate("Exchange.AccessRestricted.Title"), Localization.Localize.Translate("Exchange.AccessRestricted.Explanation"), Localization.Localize.Translate("Action.Yes"), Localization.Localize.Translate("Action.Later"));
            if (yes)
            {
                LBDispatcher.GetInstance().ShowExchangeSettings();
            }
        }
    }

}
