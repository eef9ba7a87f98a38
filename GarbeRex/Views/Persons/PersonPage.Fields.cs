/*
 * Pushes the bound person's profile photo, background image and club visibility onto page controls
 * whenever their binding context changes. Each handler reads the page's own BindingContext rather
 * than the sender's, and does nothing unless it is a PersonViewModel with a non-null Person.
 */
using System;
using RenveVan;
using RenveVan.Data;
using RenveVan.Services;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls.TableView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Persons
{
    public partial class PersonPage : ContentPage
    {
        /// <summary>
        /// The handlers below dereference these fields without null checks, so they must be
        /// assigned before any binding context change fires.
        /// </summary>
        private AbsoluteLayout FullHeaderLayout;
        private FFImageLoading.Forms.CachedImage ProfileBackgroundPicture;
        private Image CurvedMask;
        private FFImageLoading.Forms.CachedImage CircledPhoto;
        private BoxView ImageOverlay;
        private ScrollView RootScrollView;
        private StackLayout EmptyLayout;
        private Image pickPictureButton;
        private StackLayout uxClub;
        private TVTableView tableView;
        private StackLayout StickyHeader;

        private void CircledPhoto_BindingContextChanged(object sender, EventArgs e)
        {
            // If the context is not a PersonViewModel or Person is null, the previous Source is
            // kept.
            var person = (BindingContext as PersonViewModel)?.Person;
            if (person != null)
                CircledPhoto.Source = person.ProfilePhotoSource;
        }

        private void ProfileBackgroundPicture_BindingContextChanged(object sender, EventArgs e)
        {
            var person = (BindingContext as PersonViewModel)?.Person;
            if (person != null)
                ProfileBackgroundPicture.Source = person.BackgroundProfileSource;
        }

        private void uxClub_BindingContextChanged(object sender, EventArgs e)
        {
            var person = (BindingContext as PersonViewModel)?.Person;
            if (person != null)
                uxClub.IsVisible = person.Club != null;
        }
    }
}
