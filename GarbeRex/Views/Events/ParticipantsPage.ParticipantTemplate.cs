/*
 * Builds in code the list row that shows one participant: a three-column grid with a round cached
 * photo, a stack of text lines and a row of status icons. CreateParticipantTemplate returns a
 * DataTemplate whose factory builds fresh views each time a cell is made, all bound to the item in
 * that cell's BindingContext. Converters are looked up by key through GetConverter, trying the
 * page's resources before the application's. Icons come from CreateIcon, which takes its help text
 * from Translate.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveVan;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Localization;
using GarbeRex.Styles;

namespace GarbeRex.Views.Events
{
	public partial class ParticipantsPage : ContentPage
	{ 
		public ParticipantsPage ()
		{
			InitializeComponent ();
		}

		private DataTemplate CreateParticipantTemplate ()
		{
			return new DataTemplate (() =>
			{
				var grid = new Grid
				{
					Padding = FormStyles.XamlListItemPadding,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
				// A ColumnDefinition with no width is star-sized, so the details column takes
				// whatever width the photo and icon columns leave.
				grid.ColumnDefinitions.Add (new ColumnDefinition ());
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

				// Photo
				var photoLayout = new StackLayout ();
				Grid.SetColumn (photoLayout, 0);
				var photo = new CachedImage
				{
					LoadingPlaceholder = "MysteryMan",
					Aspect = Aspect.AspectFill,
					WidthRequest = 36,
					HeightRequest = 36,
					CacheDuration = TimeSpan.FromDays (90)
				};
				photo.SetBinding (CachedImage.SourceProperty, "PhotoSource");
				// The photo is left out of the accessibility tree; the details stack below carries
				// the row's spoken help text instead.
				AutomationProperties.SetIsInAccessibleTree (photo, false);
				photo.Transformations.Add (new CircleTransformation ());
				photoLayout.Children.Add (photo);
				grid.Children.Add (photoLayout);

				// Name, info line and birthday
				var details = new StackLayout { Padding = new Thickness (5, 0, 0, 0) };
				Grid.SetColumn (details, 1);
				// Binding "." hands the whole participant to the MemberCard converter, with the
				// parameter naming the fields it should combine.
				details.SetBinding (AutomationProperties.HelpTextProperty,
					new Binding (".", converter: GetConverter ("MemberCard"), converterParameter: "nameFunctionCode,infoLine,birthday"));
				AutomationProperties.SetIsInAccessibleTree (details, true);

				var nameLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
				nameLabel.SetBinding (Label.TextProperty, "NameAndFunctionCode");
				nameLabel.SetBinding (Label.FontSizeProperty,
					new Binding (".", converter: GetConverter ("AccessibilitySize"), converterParameter: "15"));
				details.Children.Add (nameLabel);

				var infoLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
				infoLabel.SetBinding (Label.TextProperty, "InfoLine");
				infoLabel.SetBinding (Label.FontSizeProperty,
					new Binding (".", converter: GetConverter ("AccessibilitySize"), converterParameter: "12"));
				// Both this label and the birthday label read their visibility from InfoLine,
				// through two different converters.
				infoLabel.SetBinding (VisualElement.IsVisibleProperty,
					new Binding ("InfoLine", converter: GetConverter ("NotEmptyToBoolean")));
				details.Children.Add (infoLabel);

				var birthdayLabel = new Label { VerticalTextAlignment = TextAlignment.Center };
				// The format shows the date as two-digit day, two-digit month and four-digit year,
				// separated by dots.
				birthdayLabel.SetBinding (Label.TextProperty, new Binding ("Birthday", stringFormat: "{0:dd.MM.yyyy}"));
				birthdayLabel.SetBinding (Label.FontSizeProperty,
					new Binding (".", converter: GetConverter ("AccessibilitySize"), converterParameter: "12"));
				birthdayLabel.SetBinding (VisualElement.IsVisibleProperty,
					new Binding ("InfoLine", converter: GetConverter ("EmptyToBoolean")));
				details.Children.Add (birthdayLabel);

				grid.Children.Add (details);

				// Icons
				var icons = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Start
				};
				Grid.SetColumn (icons, 2);

				icons.Children.Add (CreateIcon ("Members_BirthdayCake_20", "IsInBirthdayPeriod", 20, "Person.Accessibility.Birthday"));
				icons.Children.Add (CreateIcon ("Members_Medal_20", "HasAward", 20, "Person.Accessibility.Award"));
				icons.Children.Add (CreateIcon ("Members_GuidingLion_20", "IsGuidingLion", 20, "Person.Accessibility.GuidingLion"));

				var commentIcon = CreateIcon ("Events_Comment", "HasAdditionalInformation", 30, "Accessibility.Helper.Comment");
				var tap = new TapGestureRecognizer ();
				// The source is the page, not the row item, because the cell's BindingContext is
				// the participant; "." then passes that participant as the command parameter.
				tap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("MoreInfoTapCommand", source: this));
				tap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
				commentIcon.GestureRecognizers.Add (tap);
				icons.Children.Add (commentIcon);

				grid.Children.Add (icons);

				return new ViewCell { View = grid };
			});
		}

		private static Image CreateIcon (string source, string visiblePath, double height, string helpTextKey)
		{
			var icon = new Image
			{
				Source = source,
				HeightRequest = height
			};
			// Visibility is bound by path to the item, while the help text is a fixed translated
			// value set once.
			icon.SetBinding (VisualElement.IsVisibleProperty, visiblePath);
			icon.SetValue (AutomationProperties.HelpTextProperty, Translate (helpTextKey));
			return icon;
		}

		private static object Translate (string key)
		{
			// The localization markup extension is used outside XAML, with no service provider.
			return new TranslateExtension { Text = key }.ProvideValue (null);
		}

		private IValueConverter GetConverter (string key)
		{
			// A page resource wins over an application resource with the same key. If the page's
			// entry is not a converter, the cast yields null with no fallback. A key missing from
			// both dictionaries makes the application indexer throw.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value as IValueConverter;
			return Application.Current.Resources[key] as IValueConverter;
		}
	}
}
