/*
 * Builds a fixed header cell showing an event's title and a "registration closed" notice. The
 * event is passed to the constructor, not through the binding context. Font sizes go through the
 * accessibility size converter, like the list cells. The notice's visibility binding names the
 * event as its source, so it works without any binding context on the cell.
 */
using System;
using System.Text;
using RenveVan.Data;
using GarbeRex.Styles;
using Localization;
using Xamarin.Forms;

namespace GarbeRex.Controls
{
    public class EventDetailHeaderCell : ViewCell
    {
        public EventDetailHeaderCell(CalendarEvent calendarEvent)
        {
            // The padded content stack sits inside an unpadded parent stack, which becomes the
            // cell's View.
            var parent = new StackLayout();
            var cell = new StackLayout();
            parent.Children.Add(cell);
            cell.Padding = FormStyles.ListItemPadding();

            ValueConverters.AccessibilitySizeConverter sizeConverter = new ValueConverters.AccessibilitySizeConverter();
            double detailFontSize = (double)sizeConverter.Convert(null,
                typeof(double), FormStyles.DetailFontSize.ToString(), null);
            double textFontSize = (double)sizeConverter.Convert(null,
                typeof(double), FormStyles.TextFontSize.ToString(), null);

            var details = new StackLayout { Padding = new Thickness(0, 3, 0, 0) };           
            details.Children.Add(new Label { Text = calendarEvent.Title, FontSize = detailFontSize, });

            var closeLabel = new Label
            {
                Text = Localize.Translate("Calendar.RegistrationClosed"),
                TextColor = Color.DarkOrange,
                FontSize = textFontSize
            };
            ValueConverters.SubscriptionToBooleanConverter registrationClosedConverter = new ValueConverters.SubscriptionToBooleanConverter();
            // An explicit source is needed because this cell's BindingContext is never set.
            closeLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Self", converter: registrationClosedConverter, source: calendarEvent));
            //kept here so the style of text is the same
            //another binding to hide this if regirstration is close
            details.Children.Add(closeLabel);

            cell.Children.Add(details);
            View = parent;
        }
    }
}
