/*
 * A person profile page that fills a table from the bound view model's property groups, turns taps
 * on cells into phone actions (mail, browse, call, SMS, WhatsApp link, map), and offers adding to
 * the address book, changing the background image, editing the profile and viewing history. When
 * the binding context becomes a PersonViewModel, the page subscribes to its history and error
 * events, builds the table and records the person as a recent member. History opens in two steps:
 * OnFetchHistory pushes a busy, empty HistoryPage and starts the fetch, and
 * OnFetchHistoryCompleted later fills or pops that page. The scroll handler drives a parallax
 * header, moving, fading and scaling header views from the scroll offset.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls.TableView;
using GarbeRex.ValueConverters;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Localization;
using GarbeRex.Styles;
using RenveVan.Helpers;

namespace GarbeRex.Views.Persons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonPage : ContentPage
    {
        /// <summary>
        /// Set in OnBindingContextChanged; the handlers below use it without a null check, so they
        /// rely on the binding context having been a PersonViewModel.
        /// </summary>
        private PersonViewModel viewModel;

        /// <summary>
        /// Holds the page pushed by OnFetchHistory so the completion handler can reach its
        /// HistoryViewModel.
        /// </summary>
        private HistoryPage historyPage;

        /// <summary>
        /// Read only in OnBindingContextChanged, so it must be set before the binding context is
        /// assigned to make the club label tappable.
        /// </summary>
        public bool HasClubNavigation { get; set; }

        public PersonPage()
        {
            InitializeComponent();

            // Clearing first leaves the share item as the only toolbar item, whatever the XAML
            // declared.
            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem("", "Toolbar_Share", OnShare, ToolbarItemOrder.Default));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context, including null, skips all setup below.
            viewModel = BindingContext as PersonViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (HasClubNavigation)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The handler reads viewModel when tapped, not when attached, so it opens the club
                // of whichever person is bound at that moment.
                tapGestureRecognizer.Tapped += (sender, e) =>
                {
                    LBDispatcher.GetInstance().ShowClub(viewModel.Person.Club);
                };

                uxClub.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // Pairs with OnFetchHistory, which starts the fetch this event reports back on.
            viewModel.FetchHistoryCompleted += OnFetchHistoryCompleted;
            viewModel.Error += (object sender, RenveVan.ViewModels.ErrorEventArgs e) =>
            {
                // The exception goes to App Center crash tracking first, then its message is
                // shown; the alert is not awaited.
                Crashes.TrackError(e.Exception, null);

                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            this.InitializeTableView();

            // Recorded after the table is built, so a person shown on this page lands in the
            // recent list.
            RenveVan.Helpers.History.AddRecentMember(viewModel.Person);
        }

        private void InitializeTableView()
        {
            AccessibilitySizeConverter accessibilityConverter = new AccessibilitySizeConverter();
            // The converter takes the style's detail font size as a string parameter and returns
            // an accessibility-scaled double, later added as extra table height for each long text
            // value.
            double detailFontSize = (double)accessibilityConverter.Convert(null, typeof(double), FormStyles.DetailFontSize.ToString(), null);

            foreach (var group in viewModel.PropertyGroups)
            {
                // Each group becomes one section; the title placeholders below pick a special
                // layout instead of plain text rows.
                var tableSection = new TVTableSection(true);
                tableSection.Title = group.Title;

                if (tableSection.Title.Equals("__SOCIAL__"))
                {
                    tableSection.Title = Localize.Translate("Person.Group.Social");

                    TVSocialNetworksCell socialNetworksCell = new TVSocialNetworksCell();
                    // Read-only profiles show the group's properties by name; editable ones show
                    // the person's SocialNetworks collection plus an edit button.
                    if (viewModel.CanEdit == false)
                    {
                        foreach (Property property in group.Properties)
                        {
                            socialNetworksCell.SetSocialNetwork(property.Name, property.Value);
                        }
                    }
                    else
                    {
                        socialNetworksCell.SetSocialNetworks(viewModel.Person.SocialNetworks);
                        socialNetworksCell.ShowEdit = true;
                        socialNetworksCell.EditTapped += (sender, e) =>
                        {
                            // The editor gets the same Person object and opens modally inside its
                            // own NavigationPage so it has a navigation bar.
                            SocialNetworksViewModel socialNetworksViewModel = new SocialNetworksViewModel(
                                App.PhoneFeatureService, App.Service, this.viewModel.Person);
                            var editSocialNetworksPage = new EditSocialNetworksPage();
                            editSocialNetworksPage.BindingContext = socialNetworksViewModel;
                            this.Navigation.PushModalAsync(new NavigationPage(editSocialNetworksPage));
                        };

                    }

                    tableSection.Add(socialNetworksCell);
                }
                else if (tableSection.Title.Equals("__SKILLS_INTERESTS__"))
                {
                    // The section is replaced by an accordion, so the title must be set again on
                    // the new object.
                    tableSection = new TVTableAccordionSection(true);
                    tableSection.Title = Localize.Translate("Person.Group.SkillsInterests");

                    TVBubblesCell bubblesCell = new TVBubblesCell();
                    // Editing skills is offered only when the profile is editable and belongs to
                    // the current user.
                    bubblesCell.ShowEdit = viewModel.CanEdit && viewModel.Person.Self == true;
                    bubblesCell.EditTapped += (s, e) =>
                    {
                        LBDispatcher.GetInstance().ShowSkillBase();
                    };

                    foreach (Property property in group.Properties)
                    {
                        // Each bubble runs a directory search for its skill; the value is escaped
                        // so characters such as spaces or '#' survive in the query, e.g. "C# dev"
                        // becomes "C%23%20dev".
                        bubblesCell.AddBubble(property.Value, new Command(async () =>
                        {
                            // Popping to the root without animation first clears this page's stack
                            // before switching the shell route.
                            await Shell.Current.Navigation.PopToRootAsync(false);

                            await Shell.Current.GoToAsync("//directory?query=skill:" + Uri.EscapeDataString(property.Value));
                        }));
                    }
                    tableSection.Add(bubblesCell);
                }
                else if (tableSection.Title.Equals("__HISTORY__"))
                {
                    // The history group shows no heading, only one disclosure cell that starts the
                    // history fetch.
                    tableSection.Title = "";

                    tableSection.Add(new TVImageCell()
                    {
                        ImageSource = "Cells_Book",
                        Text = Localize.Translate("Person.History"),
                        ShowDisclosure = true,
                        Command = new Command(this.OnFetchHistory)
                    });
                }
                else
                {
                    foreach (Property property in group.Properties)
                    {
                        TVCell cell;
                        // Member properties get a member cell; the 'as' cast yields null if the
                        // object is not a Member.
                        if (property.Type == Property.PropertyType.Member)
                        {
                            cell = new TVMemberCell(property.Object as Member);
                        }
                        else
                        {
                            // Tag keeps the property type so OnCellTapped can choose the action
                            // for this row.
                            cell = new TVTextCell(false)
                            {
                                Text = property.Name,
                                Detail = property.Value,
                                Tag = property.Type
                            };

                            // Values over 30 characters likely wrap, so each adds one detail-font
                            // line of height; three such values add 3 × detailFontSize.
                            if (property.Value.Length > 30)
                            {
                                tableView.AdditionalHeightNeeded += detailFontSize;
                            }
                        }

                        cell.Command = new Command((c) =>
                        {
                            OnCellTapped(c as TVCell);
                        });
                        // The cell passes itself as the parameter, so the command above receives
                        // the tapped cell.
                        cell.CommandParameter = cell;
                        tableSection.Add(cell);
                    }
                }

                tableView.Add(tableSection);
            }
        }

        public async void OnShare()
        {
            string actionAddToAddressBook = Localize.Translate("Person.Action.AddToAddressBook");

            string actionSelected = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null,
                actionAddToAddressBook);

            // The choice is matched by comparing against the translated text; cancel or dismissal
            // matches nothing.
            if (actionSelected == actionAddToAddressBook)
            {
                // Adding to the address book is dispatched to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.PhoneFeatureService.AddToAddressBook(viewModel.Person);
                });
            }
        }

        public async void OnCellTapped(TVCell cell)
        {
            if (cell == null)
            {
                return;
            }
            if (cell is TVMemberCell memberCell)
            {
                // Taps on inactive members do nothing.
                if (memberCell.Member.Active == true)
                {
                    LBDispatcher.GetInstance().ShowMember(memberCell.Member);
                }
            }
            else if (cell is TVTextCell textCell)
            {

                // Tag holds the property type set when the cell was built; types with no case
                // below do nothing.
                Property.PropertyType type = (Property.PropertyType)textCell.Tag;
                switch (type)
                {
                    case Property.PropertyType.Email:
                        App.PhoneFeatureService.Email(textCell.Detail);
                        break;

                    case Property.PropertyType.Url:
                        App.PhoneFeatureService.Browse(textCell.Detail);
                        break;

                    case Property.PropertyType.Phone:
                        // On iOS a call is confirmed through an action sheet first; other
                        // platforms dial straight away.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            string actionCall = Localize.Translate("Person.Action.Call") + " " + textCell.Detail;

                            string actionSelected = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null,
                                actionCall);

                            if (actionSelected == actionCall)
                            {
                                App.PhoneFeatureService.Call(textCell.Detail);
                            }
                        }
                        else
                        {
                            App.PhoneFeatureService.Call(textCell.Detail);
                        }
                        break;

                    case Property.PropertyType.MobilePhone:
                        string actionCallMobile = Localize.Translate("Person.Action.Call") + " " + textCell.Detail;
                        string actionSendMessage = Localize.Translate("Person.Action.SendMessage");
                        string actionWhatsApp = "WhatsApp";

                        // Three choices are offered; cancel or dismissal matches none of the
                        // branches.
                        string actionSelectedMobile = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null,
                            actionCallMobile, actionWhatsApp, actionSendMessage);

                        if (actionSelectedMobile == actionCallMobile)
                        {
                            App.PhoneFeatureService.Call(textCell.Detail);
                        }
                        else if(actionSelectedMobile == actionSendMessage)
                        {
                            // Everything but digits and '+' is stripped, e.g. "+41 (79) 123-45"
                            // becomes "+417912345".
                            string mobile = Regex.Replace(textCell.Detail, @"[^0-9+]", "");
                            App.PhoneFeatureService.SendSms(mobile);
                        }
                        else if(actionSelectedMobile == actionWhatsApp)
                        {
                            string mobile = Regex.Replace(textCell.Detail, @"[^0-9+]", "");
                            // The same stripped number is appended to the wa.me link, which is
                            // opened in the browser.
                            App.PhoneFeatureService.Browse("https://wa.me/" + mobile);
                        }
                        break;

                    case Property.PropertyType.Address:
                        App.PhoneFeatureService.Map(textCell.Detail);
                        break;
                }
            }
        }

        private async void OnChangeBackgroundImage(object sender, EventArgs e)
        {
            string actionChangeBackgroundImage = Localize.Translate("Person.Action.ChangeBackgroundImage");

            string actionSelected = await DisplayActionSheet(null, Localize.Translate("Action.Cancel"), null,
                actionChangeBackgroundImage);

            if (actionSelected == actionChangeBackgroundImage)
            {
                // The button stays disabled while the picker is open, blocking a second pick.
                this.pickPictureButton.IsEnabled = false;

                Stream imageStream = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                if (imageStream != null)
                {
                    // The picked stream is copied into a byte array so the image source factory
                    // can build a fresh stream each time it is read, and the same bytes go to the
                    // view model.
                    byte[] bytes = null;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        imageStream.CopyTo(memoryStream);
                        imageStream.Dispose();
                        bytes = memoryStream.ToArray();
                    }

                    this.viewModel.Person.BackgroundProfileSource = ImageSource.FromStream(() => { return new MemoryStream(bytes); });

                    this.viewModel.UpdateBackgroundImage(bytes);
                }

                // Re-enabled whether or not an image was picked.
                this.pickPictureButton.IsEnabled = true;
            }
        }

        private void OnFetchHistory()
        {
            // The history page is created busy and empty and shown at once, before any data
            // arrives.
            this.historyPage = new HistoryPage()
            {
                Title = this.viewModel.Person.FullName,
                BindingContext = new HistoryViewModel(App.PhoneFeatureService)
                {
                    IsBusy = true
                }
            };

            //Open view now, entries will be empty (list will be refreshed when fetching history ended)
            this.Navigation.PushAsync(this.historyPage);

            // Started after the push, so OnFetchHistoryCompleted finds historyPage already set.
            this.viewModel.FetchHistory();
        }

        /// <summary>
        /// This assumes historyPage was set by OnFetchHistory before FetchHistoryCompleted fires.
        /// </summary>
        private void OnFetchHistoryCompleted(object sender, EventArgs e)
        {
            HistoryViewModel historyViewModel = this.historyPage.BindingContext as HistoryViewModel;
            historyViewModel.IsBusy = false;

            // A null HistoryLines closes the history page again instead of leaving it empty.
            if (this.viewModel.HistoryLines != null)
            {
                historyViewModel.Entries = this.viewModel.HistoryLines;
            }
            else
            {
                this.Navigation.PopAsync();
            }
        }

        private void OnEditClicked(object sender, EventArgs e)
        {
            // CanEdit is nullable; null counts as not editable.
            if (!viewModel.Person.CanEdit.GetValueOrDefault())
            {
                return;
            }

            EditProfilePage editProfilePage = new EditProfilePage();
            editProfilePage.BindingContext = new PersonEditProfileViewModel(
                App.PhoneFeatureService, App.Service, viewModel.Person);

            Navigation.PushModalAsync(new NavigationPage(editProfilePage));
        }

        private void RootScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            double relativeScrollY = RootScrollView.ScrollY;
            // Distance from the current scroll position to the bottom of the empty header area;
            // with EmptyLayout.Height 200 and ScrollY 170 it is 30.
            double distanceEmptyPicture = EmptyLayout.Height - relativeScrollY;

            // While the header area is less than one sticky-header height from leaving view, the
            // header is drawn above its slot; with StickyHeader.Height 50 the example gives 170 -
            // 30 = 140.
            if (distanceEmptyPicture > 0 && distanceEmptyPicture < StickyHeader.Height)
            {
                relativeScrollY = RootScrollView.ScrollY - distanceEmptyPicture;
            }
            else if (RootScrollView.ScrollY < EmptyLayout.Height)
            {
                // Earlier in the scroll the sticky header is parked above view at
                // -EmptyLayout.Height; past the header area it follows ScrollY unchanged.
                relativeScrollY = -EmptyLayout.Height;
            }

            AbsoluteLayout.SetLayoutBounds(StickyHeader, new Rectangle(0, relativeScrollY, 1, StickyHeader.Height));


            const double overlayFactor = 0.05;
            // The scroll offset is clamped to the header height, turned into a 0–1 fraction and
            // lowered by 0.05; with height 200 and ScrollY 100 this gives 0.45.
            double coverImageOverlayOpacity = Math.Max(0, Math.Min(RootScrollView.ScrollY, EmptyLayout.Height)) / EmptyLayout.Height - overlayFactor;
            ImageOverlay.Opacity = Math.Min(1, Math.Max(0, coverImageOverlayOpacity));
            // The empty area fades as the overlay appears; at 0.45 its opacity is 0.55.
            EmptyLayout.Opacity = 1 - ImageOverlay.Opacity;

            // The photo fades 1.3 times faster, reaching 0 once the overlay passes about 0.77; at
            // 0.45 it is 0.415.
            CircledPhoto.Opacity = Math.Max(0, 1 - 1.3 * ImageOverlay.Opacity);

            // Only pull-down overscroll (negative ScrollY) enlarges the area; ScrollY -20 with
            // height 200 gives 1.1.
            EmptyLayout.Scale = RootScrollView.ScrollY < 0 ? 1 - RootScrollView.ScrollY / EmptyLayout.Height : 1;

            // At overlay 0.45 the background moves up 45 units and the photo 202.5, so the photo
            // slides out faster.
            ProfileBackgroundPicture.TranslationY = -ImageOverlay.Opacity * 100;
            CurvedMask.TranslationY = ProfileBackgroundPicture.TranslationY;
            CircledPhoto.TranslationY = -ImageOverlay.Opacity * 450;

            // The background scales twice as fast as the empty area; ScrollY -20 with height 200
            // gives 1.2, shared by the mask and photo.
            ProfileBackgroundPicture.Scale = RootScrollView.ScrollY < 0 ? 1 - RootScrollView.ScrollY / EmptyLayout.Height * 2 : 1;
            CurvedMask.Scale = ProfileBackgroundPicture.Scale;
            CircledPhoto.Scale = ProfileBackgroundPicture.Scale;

            double curveHeight = 20 * CurvedMask.Scale;
            // The curve height scales with the mask, and the mask is placed so its bottom meets
            // the bottom of the scaled background picture.
            double translationY = ProfileBackgroundPicture.Height * ProfileBackgroundPicture.Scale - curveHeight;

            AbsoluteLayout.SetLayoutBounds(CurvedMask, new Rectangle(0, translationY, 1, curveHeight));

            // On Android, more than 200 units past the header area the overlay is hidden,
            // overriding the opacity set above.
            if ((Device.RuntimePlatform == Device.Android) && (RootScrollView.ScrollY > EmptyLayout.Height + 200))
            {
                ImageOverlay.Opacity = 0;
            }
        }
    }
}
