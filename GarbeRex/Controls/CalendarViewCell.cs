/*
 * Builds each calendar list row from the CalendarEvent set as its binding context. The row has a
 * colour status strip, a banner image with the start day and month laid over it, a text column,
 * and a status icon. Colours, visibility and the icon come from value converters bound to the
 * event's "Self" path. The title, dates and organizer text are copied in once when the row is
 * built. One help text gives screen readers a single summary of the row, and the individual images
 * and date labels are hidden from them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using RenveVan;
using RenveVan.Data;
using GarbeRex.Styles;
using Localization;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class CalendarViewCell : ViewCell
    {
        /// <summary>
        /// Rebuilds the whole view whenever the context changes, so a recycled cell never shows the
        /// previous event's content.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var calendarEvent = BindingContext as CalendarEvent;

            // Non-event contexts, including null, leave the current View untouched.
            if (calendarEvent == null)
                return;

            View = CreateEventLayout(calendarEvent);
        }

        View CreateEventLayout(CalendarEvent calendarEvent)
        {
            var cellLayout = new StackLayout
            {
                Padding = FormStyles.ListItemPadding(),
                Margin = new Thickness(5),
                IsClippedToBounds = true,
            };

            // The theme colour is the default; the binding below replaces it for events with
            // unanswered questions.
            cellLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, AppProps.CalendarEventBackgroundColor);

            // With no event, the caller still gets the padded, themed background with no content.
            if (calendarEvent == null)
                return cellLayout;

            if (calendarEvent.HasUnansweredQuestions)
            {
                cellLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Self", 
                    converter: new ValueConverters.EventToBackgroundColorConverter()));
            }

            var grid = new Grid
            {
                Padding = new Thickness(0, 1, 1, 1),
                RowSpacing = 1,
                ColumnSpacing = 1,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Columns from left to right: a 4-unit status strip, a 75-unit banner/date column, the
            // details taking all remaining width, and a 24-unit icon.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 4 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 75 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });

            //status
            var statusBoxView = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            // Same converter as the icon below, here bound to a colour rather than an image
            // source.
            statusBoxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Self",
                converter: new ValueConverters.EventToStatusConverter()));
            grid.Children.Add(statusBoxView, 0, 1);

            //banner
            //add to a StackLayout so height will be resized properly
            var bannerLayout = new StackLayout {VerticalOptions = LayoutOptions.Start};
            bannerLayout.Children.Add(GetBanner(calendarEvent));
            grid.Children.Add(bannerLayout, 1, 1);

            // Shares column 1 with the banner; being added later, the date block draws on top of
            // the image.
            grid.Children.Add(GetDateOverlay(calendarEvent),1,1);

            grid.Children.Add(GetDetails(calendarEvent),2,1);

            //followed icon
            var statusImage = new Image();
            statusImage.SetBinding(Image.SourceProperty, new Binding("Self",
                converter: new ValueConverters.EventToStatusConverter()));
            // Kept out of the accessibility tree because the status is already read from the
            // details help text.
            AutomationProperties.SetIsInAccessibleTree(statusImage, false);
            grid.Children.Add(statusImage,3,1);

            cellLayout.Children.Add(grid);

            // Android gets the bare layout; other platforms wrap it in an SfEffectsView styled
            // "EffectTouchFeedback" for touch feedback.
            if (Device.RuntimePlatform == Device.Android)
            {
                return cellLayout;
            }
            else
            {
                return new SfEffectsView
                {
                    Style = App.LookupResource<Style>("EffectTouchFeedback"),
                    Content = cellLayout
                };
            }
        }

        /// <summary>
        /// Makes the 75-unit-high banner image, cached for 30 days, with up to 3 retries 500 ms
        /// apart.
        /// </summary>
        CachedImage GetBanner(CalendarEvent calendarEvent)
        {
            var cachedImage = new CachedImage
            {
                HeightRequest = 75,
                BitmapOptimizations = true,
                CacheDuration = TimeSpan.FromDays(30),
                RetryCount = 3,
                RetryDelay = 500,
                LoadingPlaceholder = "EventPlaceholder",
                ErrorPlaceholder = "EventError.jpg",
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Transformations = new List<ITransformation>
                {
                    new CropTransformation(1, 0, 0, 1, 1),
                }
            };
            // With no banner, the loading placeholder is shown as the image itself. Otherwise the
            // source is bound to Banner, so later changes to it update the image.
            if (string.IsNullOrEmpty(calendarEvent.Banner))
            {
                cachedImage.Source = cachedImage.LoadingPlaceholder;
            }
            else
            {
                cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("Banner"));
            }
            AutomationProperties.SetIsInAccessibleTree(cachedImage, false);

            return cachedImage;
        }

        /// <summary>
        /// Produces the dark date badge laid over the banner, with row heights and padding tuned
        /// per platform (iOS 25/17 and 12 padding, others 33/20 and 5).
        /// </summary>
        Layout<View> GetDateOverlay(CalendarEvent calendarEvent)
        {
            var dayRowHeight = Device.RuntimePlatform == Device.iOS ? 25 : 33;
            var monthRowHeight = Device.RuntimePlatform == Device.iOS ? 17 : 20;

            Grid dateLayout = new Grid();

            dateLayout.RowDefinitions.Add(new RowDefinition { Height = dayRowHeight });
            dateLayout.RowDefinitions.Add(new RowDefinition { Height = monthRowHeight });

            var dayLabel = new Label
            {
                Text = calendarEvent.StartDate.Day.ToString(),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 24,
                TextColor = Color.White,
                Margin = new Thickness(0, 7, 0, 0)
            };
            AutomationProperties.SetIsInAccessibleTree(dayLabel, false);
            dateLayout.Children.Add(dayLabel,0,0);

            var monthLabel = new Label
            {
                Text = $"{calendarEvent.StartDate:MMM}".ToUpper(),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 7)
            };
            AutomationProperties.SetIsInAccessibleTree(monthLabel, false);
            dateLayout.Children.Add(monthLabel,0,1);

            return new StackLayout
            {
                BackgroundColor = Color.FromHex("#61000000"),
                Padding = new Thickness(Device.RuntimePlatform == Device.iOS ? 12 : 5),
                Children =
                {
                    dateLayout
                }
            };
        }

        Layout<View> GetDetails(CalendarEvent calendarEvent)
        {
            ValueConverters.AccessibilitySizeConverter sizeConverter = new ValueConverters.AccessibilitySizeConverter();
            // The base style sizes go in as string parameters, and the converter returns the size
            // to use for the current accessibility setting.
            double detailFontSize = (double)sizeConverter.Convert(null,
                typeof(double), FormStyles.DetailFontSize.ToString(), null);
            double textFontSize = (double)sizeConverter.Convert(null,
                typeof(double), FormStyles.TextFontSize.ToString(), null);
            // The closed notice uses the same size as the body text.
            double smallerFontSize = textFontSize;

            var details = new StackLayout { Padding = new Thickness(5, 0) ,
                Orientation = StackOrientation.Vertical
            };

            var eventTitle = new Label { FontSize = detailFontSize,Text = calendarEvent.Title };
            if (calendarEvent.HasUnansweredQuestions)
            {
                // Only events with unanswered questions get a converter-driven title colour; the
                // rest keep the default.
                eventTitle.SetBinding(Label.TextColorProperty, new Binding("Self", 
                    converter: new ValueConverters.EventToTitleTextColorConverter()));
            }
            details.Children.Add(eventTitle);

            var dateLabel = new Label { Text = calendarEvent.DateShort, FontSize = textFontSize };
            dateLabel.SetDynamicResource(Label.TextColorProperty, AppProps.SectionCellSecondaryTextColor);
            details.Children.Add(dateLabel);

            var closeLabel = new Label
            {
                Text = Localize.Translate("Calendar.RegistrationClosed"),
                TextColor = Color.DarkOrange,
                FontSize = smallerFontSize
            };
            ValueConverters.SubscriptionToBooleanConverter registrationClosedConverter = new ValueConverters.SubscriptionToBooleanConverter();
            // The same converter instance is called directly further down, so the label and the
            // spoken warning follow one rule.
            closeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Self", converter: registrationClosedConverter));
            details.Children.Add(closeLabel);

            // Organizer is omitted entirely when null or empty, in both the layout and the help
            // text.
            if (!string.IsNullOrEmpty(calendarEvent.Organizer))
            {
                var organizerLabel = new Label
                {
                    Text = calendarEvent.Organizer,
                    FontSize = textFontSize
                };
                organizerLabel.SetDynamicResource(Label.TextColorProperty, AppProps.SectionCellSecondaryTextColor);
                // Uses the same converter as the closed notice but with true as the converter
                // parameter.
                organizerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Self", converter: new ValueConverters.SubscriptionToBooleanConverter(), 
                    converterParameter: true));
                details.Children.Add(organizerLabel);
            }

            //make the whole cell accessible
            AutomationProperties.SetIsInAccessibleTree(details, true);
            // Example: "Concert, 12 Mar, Organizer Club. <status>. <beware> Registration closed".
            // This string is fixed at build time, unlike the bound labels.
            var eventHelpString = calendarEvent.Title;
            eventHelpString += $", {calendarEvent.DateShort}";
            if (!string.IsNullOrEmpty(calendarEvent.Organizer))
            {
                eventHelpString += $", {Localize.Translate("Event.Organizer")} {calendarEvent.Organizer}";
            }
            ValueConverters.EventToStatusConverter statusConverter =
                new ValueConverters.EventToStatusConverter();
            // The status converter is asked for a string here, whereas the bindings above ask it
            // for a colour and an image.
            eventHelpString += $". {statusConverter.Convert(calendarEvent, typeof(string), null, null)}";
            if ((bool)registrationClosedConverter.Convert(calendarEvent, typeof (bool), null, null))
            {
                eventHelpString += $". {Localize.Translate("Accessibility.Helper.Beware")} " +
                                   $"{Localize.Translate("Calendar.RegistrationClosed")}";
            }
            AutomationProperties.SetHelpText(details, eventHelpString);

            return details;
        }
    }
}
