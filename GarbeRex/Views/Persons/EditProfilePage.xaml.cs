/*
 * Builds an editable table of a person's profile fields from the bound view model and drives a
 * collapsing, fading header as the page scrolls. When a PersonEditProfileViewModel arrives as
 * binding context, each property group becomes a table section and each editable text property
 * gets a cell wired to EditTapped. EditTapped opens a modal editor on a fresh PropertyViewModel
 * and, once the editor disappears, persists only when the value or address actually changed, then
 * writes the result back into the Person and the cell. The shared viewModel field's IsBusy flag is
 * raised before each Persist and cleared by the completion or error handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls.TableView;
using RenveVan.Data;
using RenveVan.ViewModels;
using Localization;

namespace GarbeRex.Views.Persons
{
    public partial class EditProfilePage : ContentPage
    {
        /* ----------------------------------------------------------------------------------- */
        /* instance variables                                                                  */
        /* ----------------------------------------------------------------------------------- */

        private PersonEditProfileViewModel viewModel = null;

        /* ----------------------------------------------------------------------------------- */
        /* constructor                                                                         */
        /* ----------------------------------------------------------------------------------- */

        /// <summary>
        /// Default Constructor
        /// </summary>
        public EditProfilePage()
        {
            InitializeComponent();

            // Add close toolbar button
            ToolbarItems.Clear();
            // The page is expected to be shown modally, so the close item pops the top modal page
            // rather than navigating back.
            ToolbarItems.Add(new ToolbarItem(Localization.Localize.Translate("Action.Close"), "", () =>
            {
                Navigation.PopModalAsync();
            }));             
        }

        /* ----------------------------------------------------------------------------------- */
        /* overridden command handlers                                                         */
        /* ----------------------------------------------------------------------------------- */

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other kind of binding context sets viewModel to null and leaves the table as it
            // is, so the table is built only for this view model type.
            viewModel = BindingContext as PersonEditProfileViewModel;
            if (viewModel == null)
            {
                return;
            }

            InitializeTableView();

        }

        /* ----------------------------------------------------------------------------------- */
        /* initialize table view                                                               */
        /* ----------------------------------------------------------------------------------- */

        private void InitializeTableView()
        {
            // Iterate through all groups
            foreach (var propertyGroup in viewModel.PropertyGroups)
            {
                // Member properties get a TVMemberCell; every other property gets a TVTextCell
                // whose Tag holds the Property, which is how EditTapped later finds the field
                // being edited.
                TVTableSection tableSection = new TVTableSection(true) { Title = propertyGroup.Title };

                // Iterate through all properties of current group
                foreach (Property property in propertyGroup.Properties)
                { 
                    // Check for member properties
                    if (property.Type == Property.PropertyType.Member)
                    {
                        // Create member cell
                        tableSection.Add(new TVMemberCell(property.Object as Member));
                    }
                    else
                    {
                        // Create normal cell                         
                        var cell = new TVTextCell(false) { Text = property.Name, Detail = property.Value, Tag = property, ShowEdit = property.CanEdit};
                        // Editing is wired only when the property names a backing Field and
                        // CanEdit is true; otherwise the cell is display-only even if ShowEdit
                        // were set.
                        if (!String.IsNullOrEmpty(property.Field) && property.CanEdit == true)
                        {
                            // Tapping the row and tapping its edit affordance both lead to
                            // EditTapped with the same cell, so the two gestures behave
                            // identically.
                            cell.Command = new Command(() => { EditTapped(cell); });
                            cell.EditTapped += (object sender, EventArgs e) => { EditTapped(sender as TVTextCell); };
                        }
                        tableSection.Add(cell);
                    }
                }

                // Add table section
                tableView.Add(tableSection);
            }
        }

        /// <summary>
        /// Each call builds its own PropertyViewModel for one field of viewModel.Person, opens
        /// EditPropertyPage on it, and defers saving to the page's Disappearing event, where the
        /// change is compared and persisted.
        /// </summary>
        private void EditTapped(TVTextCell cell)
        {
            // Find property
            Property property = cell.Tag as Property;

            // Create new view model
            var propertyViewModel = new PropertyViewModel(App.PhoneFeatureService, App.Service, viewModel.Person, property.Field);
            // Persist is instead called from the Disappearing handler below, after checking that
            // something changed.
            propertyViewModel.PersistAutomatically = false; // we have to handle timing ourselves here

            // Add error callback            
            propertyViewModel.Error += (object sender, ErrorEventArgs e)=>
            {
                // Clears the busy flag raised just before Persist, so a failed save does not leave
                // the page stuck busy.
                viewModel.IsBusy = false;
                DisplayAlert(Localize.Translate("Dialog.Error.Title"), e.Exception.Message, "OK");
            };

            // Only email, phone, address and nullable year-date properties get a specialised
            // editor type; every other property type falls back to plain text.
            switch (property.Type)
            {
                case Property.PropertyType.Email: 
                    propertyViewModel.Type = PropertyViewModel.PropertyType.Email;
                    break;
                case Property.PropertyType.Phone: 
                    propertyViewModel.Type = PropertyViewModel.PropertyType.Telephone;
                    break;
                case Property.PropertyType.Address: 
                    propertyViewModel.Type = PropertyViewModel.PropertyType.StructuredAddress;
                    break;
                case Property.PropertyType.NullableYearDate: 
                    propertyViewModel.Type = PropertyViewModel.PropertyType.NullableYearDate;
                    break;
                default:
                    propertyViewModel.Type = PropertyViewModel.PropertyType.Text;
                    break;
            }

            EditPropertyPage page = new EditPropertyPage() { Title = cell.Text, BindingContext = propertyViewModel };
            page.Disappearing+= (object sender, EventArgs e) =>
            {
                // Addresses are compared as structured components, all other types as trimmed
                // strings.
                if (property.Type != Property.PropertyType.Address)
                {
                    // Null is treated as empty and both sides are trimmed, so changing only
                    // surrounding whitespace, or clearing an already empty value, triggers no
                    // save.
                    var oldValue = property.Value != null ? property.Value.Trim() : String.Empty;
                    var newValue = propertyViewModel.Value != null ? propertyViewModel.Value.Trim() : String.Empty;
                    if (!newValue.Equals(oldValue))
                    {
                        // A new handler is attached on every changed save of this editor;
                        // propertyViewModel belongs to one opening only, so handlers do not pile
                        // up across edits.
                        propertyViewModel.PersistMemberPropertyCompleted += (object sender2, EventArgs e2) =>
                        {
                            string newPropertyValue = propertyViewModel.Value;
                            // PartnerBirthday is reformatted for display from dash-separated
                            // parts: "1985-07-23" becomes "23.07.1985", while a first part of
                            // exactly "1000" leaves only "23.07". An empty value skips this, but
                            // any non-empty value with fewer than three parts would not fit the
                            // indexing below.
                            if (!String.IsNullOrEmpty(newPropertyValue) && (property.Field == "PartnerBirthday"))
                            {
                                string[] parts = newPropertyValue.Split('-');
                                newPropertyValue = parts[2] + "." + parts[1];
                                if (parts[0] != "1000")
                                {
                                    newPropertyValue = newPropertyValue + "." + parts[0];
                                }
                            }

                            // Create new property
                            Property newProperty = property.CloneWithValue(newPropertyValue);

                            // Set property
                            viewModel.Person.SetProperty(property.Field, propertyViewModel.Value);

                            // Update cell
                            cell.Detail = newProperty.Value;
                            // Replacing the Tag keeps a later edit of the same cell comparing
                            // against this new value instead of the original one.
                            cell.Tag = newProperty;

                            viewModel.IsBusy = false;
                            // When the update needs email confirmation, the user is told which
                            // address to confirm and a REFRESH_INBOX message is broadcast with
                            // this page as sender.
                            if (propertyViewModel.UpdateNeedsEmailConfirmation)
                            {
                                DisplayAlert(Localize.Translate("Dialog.Information.Title"), String.Format(Localize.Translate("Person.Warning.VALIDATE_EMAIL"), newProperty.Value), "OK");
                                MessagingCenter.Send<Page>(this, "REFRESH_INBOX");
                            }
                        };
                        viewModel.IsBusy = true;
                        propertyViewModel.Persist();
                    }
                }
                else
                {
                    // Check if address differs from the old one's
                    Address address = (property.Field == "PrivateAddress") ? viewModel.Person.PrivateAddressComponents : viewModel.Person.BusinessAddressComponents;
                    // The stored components are taken from PrivateAddress when the field is
                    // exactly "PrivateAddress" and from the business address in every other case;
                    // equal components mean nothing is persisted.
                    if (!propertyViewModel.Address.Equals(address))
                    {
                        propertyViewModel.PersistMemberPropertyCompleted += (object sender2, EventArgs e2) => {

                            // Create new property
                            Property newProperty = property.CloneWithValue(propertyViewModel.Address.Formatted);

                            // Set property
                            if (property.Field == "PrivateAddress")
                            {
                                viewModel.Person.PrivateAddress = newProperty.Value;
                                // Both the formatted string and the structured components are
                                // stored so the next edit compares against the saved address.
                                viewModel.Person.PrivateAddressComponents = propertyViewModel.Address;
                            }
                            else
                            {
                                viewModel.Person.BusinessAddress = newProperty.Value;
                                viewModel.Person.BusinessAddressComponents = propertyViewModel.Address;
                            }

                            // Update cell
                            cell.Detail = newProperty.Value;
                            cell.Tag = newProperty;

                            viewModel.IsBusy = false;
                            
                        };
                        viewModel.IsBusy = true;
                        propertyViewModel.Persist();
                    }
                }
            };

            // Wrapping the editor in a NavigationPage gives it a navigation bar showing the cell's
            // title.
            Navigation.PushModalAsync(new NavigationPage(page));
        }

        /// <summary>
        /// Keeps the sticky header pinned and fades, moves and scales the header images from the
        /// current ScrollY, with EmptyLayout.Height as the collapse distance.
        /// </summary>
        private void RootScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Headerview, stays on top while scrolling up, scrolls down if come too far up.
            double newY = RootScrollView.ScrollY;
            // diff is how far the header area still extends below the top; with EmptyLayout height
            // 200 and StickyHeader height 50, ScrollY 170 gives diff 30 and newY 140, so the
            // header slides up with the content.
            double diff = EmptyLayout.Height - newY;
            if (diff > 0 && diff < StickyHeader.Height)
            {
                newY = RootScrollView.ScrollY - diff;
            }
            else if (RootScrollView.ScrollY < EmptyLayout.Height)
            {
                // While more than a header's height of the area is still visible (ScrollY 100 in
                // the example gives diff 100), the header is parked above view at -200; past the
                // area (ScrollY 250) newY stays equal to ScrollY, pinning it to the top.
                newY = -EmptyLayout.Height;
            }

            // Sets the header's layout bounds to x 0, y newY, width 1 and the header's own height.
            AbsoluteLayout.SetLayoutBounds(StickyHeader, new Rectangle(0, newY, 1, StickyHeader.Height));

            // Background color of header view layout.            
            double layoutOpacity = Math.Max(0, Math.Min(RootScrollView.ScrollY, EmptyLayout.Height)) / EmptyLayout.Height - 0.05;

            // Opacity of profile image overlay.
            ImageOverlay.Opacity = Math.Min(1, Math.Max(0, layoutOpacity));

            // Opacity of header background image.
            EmptyLayout.Opacity = 1 - ImageOverlay.Opacity;
                        
            // Opacity of profile picture.
            CircledPhoto.Opacity = Math.Max(0, 1 - 1.3 * ImageOverlay.Opacity);
                        
            // Scale of background header image (stretchoffer).
            EmptyLayout.Scale = RootScrollView.ScrollY < 0 ? 1 - RootScrollView.ScrollY / EmptyLayout.Height : 1;

            // Foreground image.
            ProfileBackgroundPicture.TranslationY = -ImageOverlay.Opacity * 100;
            CurvedMask.TranslationY = ProfileBackgroundPicture.TranslationY;
            // The photo moves up 4.5 times further than the background picture for the same
            // overlay opacity.
            CircledPhoto.TranslationY = -ImageOverlay.Opacity * 450;
            
            // The division happens before the doubling, so ScrollY -50 with height 200 gives 1.5,
            // twice the header's stretch, and the mask and photo share this scale.
            ProfileBackgroundPicture.Scale = RootScrollView.ScrollY < 0 ? 1 - RootScrollView.ScrollY / EmptyLayout.Height*2 : 1;
            CurvedMask.Scale = ProfileBackgroundPicture.Scale;
            CircledPhoto.Scale = ProfileBackgroundPicture.Scale;
                        
            // Curve image
            double hCurveMask = 20 * CurvedMask.Scale;
            // The curve mask is 20 units tall times its scale and sits at the bottom edge of the
            // scaled picture: picture height 300 at scale 1 puts it at y 280.
            double yCurveMask = ProfileBackgroundPicture.Height * ProfileBackgroundPicture.Scale - hCurveMask;
            AbsoluteLayout.SetLayoutBounds(CurvedMask, new Rectangle(0, yCurveMask, 1, hCurveMask));
        }
    }
}
