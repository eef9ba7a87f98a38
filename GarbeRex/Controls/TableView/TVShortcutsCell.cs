/*
 * Builds a wrapping row of tappable shortcut tiles inside an effects view, one tile per entry in
 * the constructor's array. Each tile is a grid with a fixed square image above a centered title.
 * Tapping the image opens the shortcut's URL: through the phone feature service on Android, or
 * elsewhere by pushing a browser page onto the current shell navigation.
 */
using System;
using RenveVan.Data;
using GarbeRex.Styles;
using GarbeRex.ValueConverters;
using Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.EffectsView;
using FFImageLoading.Forms;
using GarbeRex.Views;

namespace GarbeRex.Controls.TableView
{
    public class TVShortcutsCell : SfEffectsView
    {
        /// <summary>
        /// The wrapping flex layout that receives one tile per shortcut; subclasses can reach it.
        /// </summary>
        protected FlexLayout Cell;

        public TVShortcutsCell(Shortcut[] shortcuts)
        {
            // Only the right edge gets the list item padding; the other edges stay flush.
            Margin = new Thickness(0, 0, FormStyles.ListItemPadding().Right, 0);

            Cell = new FlexLayout
            {
                Padding = new Thickness(0, 5),
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.SpaceAround
            };

            Content = Cell;

            Cell.SetDynamicResource(VisualElement.BackgroundColorProperty, "SectionCellBackgroundColor");

            // Replaces the padding set in the initializer above.
            Cell.Padding = new Thickness(FormStyles.HorizontalCellPadding, FormStyles.VerticalListPadding);

            // An empty array leaves the layout with no tiles; a null array throws here.
            foreach (Shortcut shortcut in shortcuts)
            {
                Cell.Children.Add(CreateShortcut(shortcut));
            }
        }

        Grid CreateShortcut(Shortcut shortcut)
        {
            Grid grid = new Grid
            {
                WidthRequest = 110
            };

            // The first row matches the 110 width, so the image cell is square; the second row
            // sizes to the label.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = 110 },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
            };

            CachedImage image = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                Source = shortcut.Image
            };

            image.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // On other platforms a localized notice appears first, then the browser page
                    // is pushed without awaiting.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        App.PhoneFeatureService.Browse(shortcut.Url);
                    }
                    else
                    {
                        App.PhoneFeatureService.Notify(Localize.Translate("ExternalContent.PleaseWait"));

                        Shell.Current.Navigation.PushAsync(new BrowserPage(shortcut.Url, shortcut.Title, false));
                    }
                })
            });

            // The title fills the localized format string, so screen readers say which shortcut
            // opens.
            image.SetValue(AutomationProperties.HelpTextProperty, string.Format(Localize.Translate("TVShortcutsCell.Accessibility.OpenShortcut"), shortcut.Title));

            grid.Children.Add(image, 0, 0);

            AccessibilitySizeConverter converter = new AccessibilitySizeConverter();

            // The base text size is passed as a string parameter, and the converter's result is
            // cast to double.
            double fontSize = (double)converter.Convert(null, typeof(double), FormStyles.TextFontSize.ToString(), null);

            Label label = new Label
            {
                Text = shortcut.Title,
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // ignoring, as the title is already a part of the help text
            AutomationProperties.SetIsInAccessibleTree(label, false);

            grid.Children.Add(label, 0, 1);

            return grid;
        }
    }
}
