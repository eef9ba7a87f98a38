using System;
using RenveVan;
using RenveVan.CommonClasses;
using RenveVan.CommonClasses.Helpers;
using RenveVan.Data;
using RenveVan.Services;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls.TableView;
using GarbeRex.ViewModels;
using GarbeRex.ViewModels.Persons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Persons
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonPage : ContentPage
    {
        public PersonPage ()
		{
			InitializeComponent ();

            BindingContextChanged += PersonPage_BindingContextChanged;
		}

        private void CircledPhoto_BindingContextChanged(object sender, EventArgs e)
        {
            // The page's BindingContext is read, not the sender's. A missing view model or person
            // leaves the control unchanged.
            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            if (withValue != null)
                CircledPhoto.Source = ((Member)withValue).ProfilePhotoSource;
        }

        private void FullHeaderLayout_BindingContextChanged(object sender, EventArgs e)
        {
            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            if (withValue != null)
                FullHeaderLayout.BackgroundColor = ((Member)withValue).BackgroundProfileColour;
        }

        private void ProfileBackgroundPicture_BindingContextChanged(object sender, EventArgs e)
        {
            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            if (withValue != null)
                ProfileBackgroundPicture.Source = ((Member)withValue).BackgroundProfileSource;
        }

        private void uxClub_BindingContextChanged(object sender, EventArgs e)
        {
            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            if (withValue != null)
                uxClub.IsVisible = ((Member)withValue).Club != null;
        }

        private void PersonPage_BindingContextChanged(object sender, EventArgs e)
        {
            // The exact type is compared, so a subclass of CustomMainPage is not matched.
            // Registering this page here lets the own-profile branch below reach
            // PersonPage.PersonViewModel through the main page.
            if (Application.Current.MainPage.GetType() == typeof(CustomMainPage))
            {
                CustomMainPage weirdPage = (CustomMainPage)Application.Current.MainPage;
                weirdPage.PersonPage = this;
            }

            // The header is refreshed with its current height before the person is read, so this
            // also runs when the context is cleared.
            RefreshFullHeaderLayout(FullHeaderLayout.Height);
            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            // Without a person nothing can be edited, so the picture tap is removed.
            if (withValue == null)
            {
                pickPictureButton.GestureRecognizers.Clear();
            }
            else
            {
                if (((Member)withValue).CanEdit == true)
                {
                    var pickerTapGestureRecognizer = new TapGestureRecognizer();
                    pickerTapGestureRecognizer.Tapped += TakePictureAsync;
                    // The recognizers are cleared before adding, so repeated binding changes never
                    // stack handlers. Stacked handlers would open several action sheets for one
                    // tap.
                    pickPictureButton.GestureRecognizers.Clear();
                    pickPictureButton.GestureRecognizers.Add(pickerTapGestureRecognizer);
                }
                else
                {
                    pickPictureButton.GestureRecognizers.Clear();
                }
                uxClub.IsVisible = ((Member)withValue).Club != null;
                tableView.AdditionalHeightNeeded = 100.6699999999999999999999999999999d;

                double screenHeight;
                // In landscape the width is the long side, so screenHeight always holds the longer
                // display dimension, in pixels. For a 1080x2340 display it is 2340 in either
                // orientation.
                switch (DeviceDisplay.MainDisplayInfo.Orientation)
                {
                    case DisplayOrientation.Landscape:
                        screenHeight = DeviceDisplay.MainDisplayInfo.Width;
                        break;
                    default:
                        screenHeight = DeviceDisplay.MainDisplayInfo.Height;
                        break;
                }

                // iOS always gets the 88 header. Other platforms get it only above UiHeightMax and
                // otherwise keep the height they already have.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    StickyHeader.HeightRequest = 88;
                }
                else if (screenHeight > GenericDefinitions.UiHeightMax)
                {
                    StickyHeader.HeightRequest = 88;
                }
            }

            // On the member's own profile this page shows only an empty layout and hands off to
            // PersonHomePage. It selects the existing tab if there is one, and otherwise pushes a
            // new page without awaiting it.
            if (withValue != null && ((Member)withValue).Self == true)
            {
                // These guards make a repeated binding change leave the layout as it is rather
                // than toggle it again.
                if (RootScrollView.Content != null)
                {
                    RootScrollView.Content = null;
                    RootScrollView.IsEnabled = false;
                }

                if (EmptyLayout.IsEnabled == false)
                {
                    EmptyLayout.IsEnabled = true;
                    EmptyLayout.IsVisible = true;
                }

                if (Application.Current.MainPage.GetType() == typeof(CustomMainPage))
                {
                    CustomMainPage weirdPage = (CustomMainPage)Application.Current.MainPage;

                    if (weirdPage != null)
                    {
                        if (weirdPage.PersonHomePage != null)
                        {
                            weirdPage.CurrentPage = weirdPage.PersonHomePage;
                        }
                        else
                        {
                            if (weirdPage.PersonPage != null)
                            {
                                weirdPage.CurrentPage.Navigation.PushAsync(
                                    new PersonHomePage(new PersonHomePageParams(weirdPage.PersonPage.PersonViewModel)));
                            }
                        }
                    }
                }
            }
            else
            {
                RootScrollView.IsVisible = true;
                EmptyLayout.IsEnabled = false;
                EmptyLayout.IsVisible = false;
            }
        }

        private async void TakePictureAsync(Object sender, EventArgs e)
        {
            var pickPictureAction = await DisplayActionSheet(Definitions.LocalizedText("Kies een afbeelding"), Definitions.LocalizedText(UICommon.mButtonCancel), null, Definitions.LocalizedText("Neem een foto"), Definitions.LocalizedText("Bekijk de foto's"));

            // DisplayActionSheet returns null when the sheet is dismissed without a choice.
            if (pickPictureAction == null || pickPictureAction == Definitions.LocalizedText(UICommon.mButtonCancel))
                return;

            object withValue = BindingContext as PersonViewModel;
            if (withValue != null)
                withValue = ((PersonViewModel)withValue).Person;
            if (withValue == null)
                return;

            // The choice is matched against the same localized strings passed to the action sheet,
            // so both must use identical keys.
            if (pickPictureAction == Definitions.LocalizedText("Bekijk de foto's"))
            {
                PickImage((Member)withValue);
            }
            else if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
            {
                // Choosing the camera on Android or iOS only shows the no-camera notice. Other
                // platforms do nothing.
                Open(ImageSource.FromResource("GarbeRex.Media.NoCameraAccess.png"));

                // The event is sent only when a country is known, for example
                // "PersonProfile-Takepicture-<District>-<CountryCode>".
                if (((Member)withValue).MyOrganisation.Country == null)
                    return;

                ServiceInstances.Analytics.TrackEvent("PersonProfile-Takepicture-" + ((Member)withValue).MyOrganisation.Country.District + "-" + ((Member)withValue).MyOrganisation.Country.CountryCode);
            }
        }

        /// <summary>
        /// As async void, its exceptions cannot be caught by the caller. Nothing happens when
        /// CheckPermissions returns false.
        /// </summary>
        static async void PickImage(Member member)
        {
            if (await DependencyService.Get<ICommonTools>().CheckPermissions())
            {
                var constructorParam = new AlbumViewModel();
                constructorParam.Action = AlbumViewModel.ActionCase.SelectProfileImage;
                // The album's owner is the member's Owner, and it is null when that Owner is not a
                // Member.
                constructorParam.Owner = member.Owner as Member;
                constructorParam.GalleryType = AlbumViewModel.GalleryTypeEnum.NonDefault;

                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if ((status != PermissionStatus.Granted))
                {
                    PermissionStatus tempPermissionStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                AlbumPage albumPage = new AlbumPage(constructorParam);
                await Application.Current.MainPage.Navigation.PushAsync(albumPage);
            }
        }
    }
}
