/*
 * Builds one tappable news tile as a Grid. The article image fills both rows, and a translucent
 * caption strip in the bottom row shows the title, an optional round author photo, the author name
 * and the date. Font sizes go through the accessibility converter first. On Android the image row
 * gets a fixed height: the device's short side divided by the golden ratio, using half that side
 * on tablets for two columns. When the article has a URL, a tap pushes a BrowserPage whose menu
 * can offer one share entry per target, and picking one shares through a fresh NewsViewModel.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using RenveVan.Formatters;
using RenveVan.ViewModels;
using RenveVan.ViewModels.News;
using GarbeRex;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Localization;
using Xamarin.Forms;

namespace GarbeRex.Views.News
{
	public class NewsArticleElement : Grid
	{
		public NewsArticleElement(RenveVan.Data.NewsArticle article)
		{
			AccessibilitySizeConverter accessibilitySizeConverter = new AccessibilitySizeConverter();
			double titleFontSize = (double)accessibilitySizeConverter.Convert(null, typeof(double), "17", null);
			double fontSize = (double)accessibilitySizeConverter.Convert(null, typeof(double), FormStyles.TextFontSize.ToString(), null);
			double headerFontSize = fontSize + 2;
			var imageRowHeight = new GridLength(1, GridUnitType.Star);
			var captionRowHeight = new GridLength(1, GridUnitType.Auto);
			// On other platforms the image row stays star-sized, so its height comes from whatever
			// space the parent gives this grid.
			bool isAndroid = Device.RuntimePlatform == "Android";
			if (isAndroid)
			{
				IDeviceOrientation deviceOrientation = DependencyService.Get<IDeviceOrientation>(DependencyFetchTarget.GlobalInstance);
				// Picks height in landscape and width in portrait, i.e. the short side. Example on
				// a tablet: short side 805 gives a column of (805 - 5) / 2 = 400 and an image
				// height of 400 / 1.618 ≈ 247.2.
				double shortSide = deviceOrientation.IsLandscape() ? deviceOrientation.GetHeight() : deviceOrientation.GetWidth();
				double columnWidth = shortSide;
				double goldenRatio = 1.61803398875;
				bool isTablet = Device.Idiom == TargetIdiom.Tablet;
				if (isTablet)
				{
					int columnGap = 5;
					columnWidth = (shortSide - columnGap) / 2.0;
				}
				double imageHeight = columnWidth / goldenRatio;
				imageRowHeight = new GridLength(imageHeight);
			}
			base.RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = imageRowHeight },
				new RowDefinition { Height = captionRowHeight }
			};
			var image = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				Source = article.Media
			};
			AutomationProperties.SetHelpText(image, string.Format(Localize.Translate("NewsArticle.Accessibility.OpenNews"), article.Title));
			// Spans columns 0 to 1 and rows 0 to 2, so the image lies behind the caption strip
			// placed in row 1.
			base.Children.Add(image, 0, 1, 0, 2);
			var authorLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			bool hasAuthorPhoto = article.HasAuthorPhoto;
			if (hasAuthorPhoto)
			{
				List<ITransformation> transformations = new List<ITransformation> { new CircleTransformation() };
				var authorImage = new CachedImage
				{
					Source = article.AuthorPhotoSource,
					Aspect = Aspect.AspectFill,
					HeightRequest = headerFontSize,
					WidthRequest = headerFontSize,
					CacheDuration = TimeSpan.FromMinutes(90.0),
					Transformations = transformations
				};
				// The photo is hidden from screen readers because the author label next to it
				// carries the spoken text.
				AutomationProperties.SetIsInAccessibleTree(authorImage, false);
				authorLayout.Children.Add(authorImage);
			}
			var authorLabel = new Label
			{
				TextColor = Color.White,
				Text = article.Author,
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			AutomationProperties.SetHelpText(authorLabel, string.Format(Localize.Translate("NewsArticle.Accessibility.Author"), authorLabel.Text));
			authorLayout.Children.Add(authorLabel);
			var dateLabel = new Label
			{
				TextColor = Color.White,
				Text = string.Format(new CustomMonthDayDateProvider(), "{0}", article.Date),
				FontSize = fontSize,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.End
			};
			AutomationProperties.SetHelpText(dateLabel, string.Format(Localize.Translate("NewsArticle.Accessibility.Date"), dateLabel.Text));
			Grid authorDateGrid = new Grid();
			authorDateGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			authorDateGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = (Device.Idiom == TargetIdiom.Tablet) ? new GridLength(0.7 * dateLabel.FontSize * dateLabel.Text.Length) : new GridLength(1, GridUnitType.Auto)
			});
			authorDateGrid.Children.Add(authorLayout, 0, 0);
			authorDateGrid.Children.Add(dateLabel, 1, 0);
			base.Children.Add(new StackLayout
			{
				BackgroundColor = Color.FromHex("99000000"),
				Padding = new Thickness(15.0, 12.0),
				Children = 
				{
					new Label
					{
						TextColor = Color.White,
						Text = article.Title,
						FontSize = titleFontSize,
						LineBreakMode = LineBreakMode.TailTruncation
					},
					authorDateGrid
				}
			}, 0, 1);
			bool hasUrl = !string.IsNullOrEmpty(article.Url);
			if (hasUrl)
			{
				base.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(delegate()
					{
						BrowserPage browserPage = new BrowserPage(article.Url, article.Title, true);
						// Both the flag and at least one target are needed; otherwise the browser
						// opens with no share actions.
						bool canShare = article.CanShare && article.ShareTargets.Count > 0;
						if (canShare)
						{
							List<string> shareActions = new List<string>();
							string shareActionFormat = Localize.Translate("NewsArticle.Action.Share");
							foreach (KeyValuePair<int, string> keyValuePair in article.ShareTargets)
							{
								shareActions.Add(string.Format(shareActionFormat, keyValuePair.Value));
							}
							// Menu entries and the handler's matching text use the same format
							// string, so a selected action maps back to its target by string
							// equality; if two targets have equal names, the first one wins
							// because of the break.
							browserPage.PopulateActions += delegate(object sender, BrowserShareEventArgs e)
							{
								e.Actions.AddRange(shareActions);
							};
							EventHandler<BrowserShareEventArgs> eventHandler = delegate(object sender, BrowserShareEventArgs e)
							{
								foreach (KeyValuePair<int, string> target in article.ShareTargets)
								{
									bool matches = string.Format(shareActionFormat, target.Value).Equals(e.SelectedAction);
									if (matches)
									{
										// Each share gets a new view model, and its error or
										// completion result is shown as an alert on the browser
										// page. The completion text is the translated message key
										// formatted with the target's name.
										NewsViewModel newsViewModel = new NewsViewModel(App.PhoneFeatureService, App.Service);
										newsViewModel.Error += delegate(object s, ErrorEventArgs ev)
										{
											browserPage.DisplayAlert(Localize.Translate("Dialog.Error.Title"), ev.Exception.Message, "OK");
										};
										newsViewModel.ShareCompleted += delegate(object s, NewsViewModel.ShareEventArgs ev)
										{
											browserPage.DisplayAlert(Localize.Translate("NewsArticle.Message.Title"), string.Format(Localize.Translate(ev.Message), target.Value), "OK");
										};
										newsViewModel.Share(article, target.Key);
										break;
									}
								}
							};
							browserPage.ActionTapped += eventHandler;
						}
						// The push happens on every tap, whether or not sharing was set up, and it
						// is not awaited.
						base.Navigation.PushAsync(browserPage, true);
					})
				});
			}
		}
	}
}
