/*
 * Builds the group header template for the participants list: each header is a view cell holding a
 * one-column padded grid with a bold, bottom-aligned label showing the group's key, sized through
 * an accessibility converter.
 */
using GarbeRex.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    
    public partial class ParticipantsPage : ContentPage
    {
        
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs for every header created, so each header gets its own grid and
            // label.
            return new DataTemplate(() =>
            {
                Thickness xamlListHeaderPadding = FormStyles.XamlListHeaderPadding;

                Grid headerGrid = new Grid();
                headerGrid.Padding = xamlListHeaderPadding;
                headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SfListViewBackground");
                ColumnDefinition item = new ColumnDefinition();
                item.Width = new GridLength(1, GridUnitType.Star);
                headerGrid.ColumnDefinitions.Add(item);

                Label keyLabel = new Label();
                keyLabel.SetBinding(Label.TextProperty, new Binding("Key"));

                object converter;
                // Page resources are checked first and application resources only as a fallback;
                // if neither holds the key, the binding gets no converter.
                if (!Resources.TryGetValue("AccessibilitySize", out converter) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("AccessibilitySize", out converter);
                }
                // Path "." passes the whole group object to the converter, with "16" as the
                // converter parameter.
                keyLabel.SetBinding(Label.FontSizeProperty, new Binding(".", BindingMode.Default, converter as IValueConverter, "16"));
                keyLabel.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                keyLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                headerGrid.Children.Add(keyLabel);

                ViewCell cell = new ViewCell();
                cell.View = headerGrid;
                return cell;
            });
        }
    }
}
