/*
 * Builds the person page's views in code: a fixed header sits behind a full-page scroll view
 * holding Person bindings, a details table, an edit footer and a sticky header.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Localization;
using RenveVan.ViewModels.Persons;
using GarbeRex.Controls;
using GarbeRex.Controls.TableView;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Persons
{
	public partial class PersonPage : ContentPage
	{
        #region Layout

        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// EmptyLayout matches the header's 345-unit height, so the scrolled content starts below
        /// the header; StickyHeader starts at y -40, just above the visible area.
        /// </summary>
        private void InitializeComponent()
        {
            var rootLayout = new AbsoluteLayout();

            // Header with background picture, curved mask and round profile photo
            FullHeaderLayout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutFlags(FullHeaderLayout, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(FullHeaderLayout, new Rectangle(0, 0, 1, 345));

            ProfileBackgroundPicture = new CachedImage
            {
                BackgroundColor = (Color)GetResource("appPrimary"),
                Aspect = Aspect.AspectFill,
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 3,
                RetryDelay = 500
            };
            AbsoluteLayout.SetLayoutFlags(ProfileBackgroundPicture, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(ProfileBackgroundPicture, new Rectangle(0, 0, 1, 120));
            ProfileBackgroundPicture.SetBinding(CachedImage.SourceProperty, "Person.BackgroundProfileSource");
            AutomationProperties.SetIsInAccessibleTree(ProfileBackgroundPicture, false);
            FullHeaderLayout.Children.Add(ProfileBackgroundPicture);

            CurvedMask = new Image
            {
                Source = "CurvedMask",
                Aspect = Aspect.Fill
            };
            AbsoluteLayout.SetLayoutFlags(CurvedMask, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(CurvedMask, new Rectangle(0, 100, 1, 20));
            AutomationProperties.SetIsInAccessibleTree(CurvedMask, false);
            FullHeaderLayout.Children.Add(CurvedMask);

            CircledPhoto = new CachedImage
            {
                LoadingPlaceholder = "MysteryMan",
                Aspect = Aspect.AspectFill,
                WidthRequest = 120,
                HeightRequest = 120,
                CacheDuration = TimeSpan.FromDays(90)
            };
            AbsoluteLayout.SetLayoutFlags(CircledPhoto, AbsoluteLayoutFlags.XProportional);
            AbsoluteLayout.SetLayoutBounds(CircledPhoto, new Rectangle(0.5, 60, 120, 120));
            CircledPhoto.SetBinding(CachedImage.SourceProperty, "Person.ProfilePhotoSource");
            AutomationProperties.SetIsInAccessibleTree(CircledPhoto, false);
            CircledPhoto.Transformations.Add(new CircleTransformation { BorderSize = 20, BorderHexColor = "#FFFFFF" });
            FullHeaderLayout.Children.Add(CircledPhoto);

            ImageOverlay = new BoxView
            {
                Opacity = 0,
                Color = (Color)GetResource("appPrimary")
            };
            AbsoluteLayout.SetLayoutFlags(ImageOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ImageOverlay, new Rectangle(0, 0, 1, 1));
            FullHeaderLayout.Children.Add(ImageOverlay);

            rootLayout.Children.Add(FullHeaderLayout);

            // Scrollable content
            RootScrollView = new ScrollView();
            AbsoluteLayout.SetLayoutFlags(RootScrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(RootScrollView, new Rectangle(0, 0, 1, 1));
            RootScrollView.Scrolled += RootScrollView_Scrolled;

            var scrollContent = new AbsoluteLayout();

            EmptyLayout = new StackLayout();
            AbsoluteLayout.SetLayoutFlags(EmptyLayout, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(EmptyLayout, new Rectangle(0, 0, 1, 345));

            pickPictureButton = new Image
            {
                Source = "Actions_Camera",
                HorizontalOptions = LayoutOptions.End,
                TranslationX = -10,
                TranslationY = 10
            };
            pickPictureButton.SetBinding(VisualElement.IsVisibleProperty, "Person.Self");
            AutomationProperties.SetHelpText(pickPictureButton, Translate("Person.Accessibility.TakePhoto"));
            var changeBackgroundTap = new TapGestureRecognizer();
            changeBackgroundTap.Tapped += OnChangeBackgroundImage;
            pickPictureButton.GestureRecognizers.Add(changeBackgroundTap);
            EmptyLayout.Children.Add(pickPictureButton);

            var fullNameLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            fullNameLabel.SetBinding(Label.TextProperty, "Person.FullName");
            EmptyLayout.Children.Add(fullNameLabel);

            var titleLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Person.Title");
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Person.Title", converter: (IValueConverter)GetResource("NotEmptyToBoolean")));
            EmptyLayout.Children.Add(titleLabel);

            uxClub = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            uxClub.BindingContextChanged += uxClub_BindingContextChanged;
            var clubTypeImage = new Image { HeightRequest = 18 };
            clubTypeImage.SetBinding(Image.SourceProperty, new Binding("Person.Club.Type", converter: (IValueConverter)GetResource("EntityTypeToImage")));
            uxClub.Children.Add(clubTypeImage);
            var clubLabel = new Label { FontSize = 14 };
            clubLabel.SetBinding(Label.TextProperty, "Person.ClubAndFunctionCode");
            uxClub.Children.Add(clubLabel);
            EmptyLayout.Children.Add(uxClub);

            // Key properties: birthday / guiding lion, membership years, awards
            var keyPropertiesLayout = new StackLayout { Spacing = 0 };
            keyPropertiesLayout.Children.Add(new TVSeparator());

            var keyPropertiesGrid = new Grid { Padding = new Thickness(0, 10, 0, 5) };
            keyPropertiesGrid.RowDefinitions.Add(new RowDefinition());
            keyPropertiesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            keyPropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            keyPropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            keyPropertiesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var birthdayLayout = new StackLayout();
            birthdayLayout.SetBinding(VisualElement.IsVisibleProperty, "Person.IsInBirthdayPeriod");
            var birthdayImage = new Image
            {
                Source = "Members_BirthdayCake_30",
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetHelpText(birthdayImage, Translate("Person.Accessibility.Birthday"));
            birthdayLayout.Children.Add(birthdayImage);
            keyPropertiesGrid.Children.Add(birthdayLayout, 0, 0);

            var guidingLionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            guidingLionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Person.IsInBirthdayPeriod", converter: (IValueConverter)GetResource("Not")));
            var guidingLionImage = new Image
            {
                Source = "Members_GuidingLion_30",
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Start
            };
            guidingLionImage.SetBinding(VisualElement.IsVisibleProperty, "Person.HasGuidingLion");
            AutomationProperties.SetHelpText(guidingLionImage, Translate("Person.Accessibility.GuidingLion"));
            guidingLionLayout.Children.Add(guidingLionImage);
            var guidingLionYearsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = 8
            };
            guidingLionYearsLabel.SetBinding(Label.TextProperty, "Person.GuidingLionYears");
            guidingLionYearsLabel.SetBinding(VisualElement.IsVisibleProperty, "Person.HasGuidingLion");
            guidingLionLayout.Children.Add(guidingLionYearsLabel);
            keyPropertiesGrid.Children.Add(guidingLionLayout, 0, 0);

            var birthdayLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            };
            birthdayLabel.SetBinding(Label.TextProperty, "Person.ShortBirthday");
            birthdayLabel.SetBinding(VisualElement.IsVisibleProperty, "Person.IsInBirthdayPeriod");
            keyPropertiesGrid.Children.Add(birthdayLabel, 0, 1);

            var guidingLionCaptionLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            guidingLionCaptionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("Person.IsInBirthdayPeriod", converter: (IValueConverter)GetResource("Not")));
            var guidingLionCaption = new Label
            {
                Text = Translate("Person.KeyProperty.GuidingLion"),
                FontSize = 16,
                TextColor = Color.Gray
            };
            guidingLionCaption.SetBinding(VisualElement.IsVisibleProperty, "Person.HasGuidingLion");
            guidingLionCaptionLayout.Children.Add(guidingLionCaption);
            keyPropertiesGrid.Children.Add(guidingLionCaptionLayout, 0, 1);

            var lionsYearsLabel = new Label
            {
                FontSize = 30,
                Margin = new Thickness(0, 0, 0, -5),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lionsYearsLabel.SetBinding(Label.TextProperty, "Person.LionsYears");
            keyPropertiesGrid.Children.Add(lionsYearsLabel, 1, 0);

            var lionsYearsCaption = new Label
            {
                Text = Translate("Person.KeyProperty.LionsYears"),
                FontSize = 16,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            };
            keyPropertiesGrid.Children.Add(lionsYearsCaption, 1, 1);

            var awardLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            awardLayout.SetBinding(VisualElement.IsVisibleProperty, "Person.HasAward");
            var awardImage = new Image
            {
                Source = "Members_Medal_30",
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Start
            };
            AutomationProperties.SetHelpText(awardImage, Translate("Person.Accessibility.Award"));
            awardLayout.Children.Add(awardImage);
            var awardYearsLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = 8
            };
            awardYearsLabel.SetBinding(Label.TextProperty, "Person.AwardYears");
            awardLayout.Children.Add(awardYearsLabel);
            keyPropertiesGrid.Children.Add(awardLayout, 2, 0);

            var awardsCaption = new Label
            {
                Text = Translate("Person.KeyProperty.Awards"),
                FontSize = 16,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            };
            awardsCaption.SetBinding(VisualElement.IsVisibleProperty, "Person.HasAward");
            keyPropertiesGrid.Children.Add(awardsCaption, 2, 1);

            keyPropertiesLayout.Children.Add(keyPropertiesGrid);
            EmptyLayout.Children.Add(keyPropertiesLayout);
            scrollContent.Children.Add(EmptyLayout);

            // Details table and edit button
            var footerLayout = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutFlags(footerLayout, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(footerLayout, new Rectangle(0, 355, 1, AbsoluteLayout.AutoSize));

            tableView = new TVTableView();
            footerLayout.Children.Add(tableView);

            var editLayout = new StackLayout { Spacing = 0 };
            editLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "FooterPanelBackgroundColor");
            editLayout.SetBinding(VisualElement.IsVisibleProperty, "Person.CanEdit");
            var editLine = new Line();
            editLine.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            editLayout.Children.Add(editLine);
            var editButton = new Button
            {
                Text = Translate("Person.Action.EditProfile"),
                Margin = new Thickness(0, 10, 0, 30)
            };
            editButton.Clicked += OnEditClicked;
            editLayout.Children.Add(editButton);
            footerLayout.Children.Add(editLayout);

            var fillerLayout = new StackLayout();
            fillerLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "FooterPanelBackgroundColor");
            fillerLayout.BindingContext = tableView;
            fillerLayout.SetBinding(VisualElement.HeightRequestProperty, "AdditionalHeightNeeded");
            footerLayout.Children.Add(fillerLayout);

            scrollContent.Children.Add(footerLayout);

            // Sticky header shown while scrolling
            StickyHeader = new StackLayout { Padding = new Thickness(0, 0, 0, 1) };
            AbsoluteLayout.SetLayoutFlags(StickyHeader, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(StickyHeader, new Rectangle(0, -40, 1, 40));
            StickyHeader.SetDynamicResource(VisualElement.BackgroundColorProperty, "LineColor");

            var stickyGrid = new Grid
            {
                Padding = new Thickness(15, 2),
                MinimumHeightRequest = 55
            };
            stickyGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "backgroundColor");
            stickyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(49) });
            stickyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var stickyPhoto = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                WidthRequest = 32,
                HeightRequest = 32,
                CacheDuration = TimeSpan.FromDays(90)
            };
            stickyPhoto.SetBinding(CachedImage.SourceProperty, "Person.ProfilePhotoSource");
            stickyPhoto.Transformations.Add(new CircleTransformation { BorderSize = 1, BorderHexColor = "#FFFFFF" });
            stickyGrid.Children.Add(stickyPhoto, 0, 0);

            var stickyNameLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            stickyNameLabel.SetBinding(Label.TextProperty, "Person.FullName");
            stickyGrid.Children.Add(stickyNameLabel, 1, 0);

            StickyHeader.Children.Add(stickyGrid);
            scrollContent.Children.Add(StickyHeader);

            RootScrollView.Content = scrollContent;
            rootLayout.Children.Add(RootScrollView);

            Content = rootLayout;
        }

        #endregion Layout
	}
}
