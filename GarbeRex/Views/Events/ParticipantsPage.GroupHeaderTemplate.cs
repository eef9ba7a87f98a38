using GarbeRex.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.Events
{
    
    public partial class ParticipantsPage : ContentPage
    {
        
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs once per header, giving each group its own cell.
            return new DataTemplate(() =>
            {
                Thickness xamlListHeaderPadding = FormStyles.XamlListHeaderPadding;

                Grid SfListViewBackground = new Grid();
                SfListViewBackground.Padding = xamlListHeaderPadding;
                // A dynamic resource, so the header follows theme changes made after the template
                // is built.
                SfListViewBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "SfListViewBackground");
                ColumnDefinition item = new ColumnDefinition();
                item.Width = new GridLength(1, GridUnitType.Star);
                SfListViewBackground.ColumnDefinitions.Add(item);

                Label KeyLabel = new Label();
                KeyLabel.SetBinding(Label.TextProperty, new Binding("Key"));

                object converter;
                // Looks up the page's resources first and falls back to the application's, so a
                // page-level converter overrides the app-wide one.
                if (!Resources.TryGetValue("AccessibilitySize", out converter) && Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue("AccessibilitySize", out converter);
                }
                // The binding source is the header's own context, and "16" is the converter
                // parameter; if no AccessibilitySize converter is found in either dictionary, the
                // context object itself is bound as font size.
                KeyLabel.SetBinding(Label.FontSizeProperty, new Binding(".", BindingMode.Default, converter as IValueConverter, "16"));
                KeyLabel.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                KeyLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                SfListViewBackground.Children.Add(KeyLabel);

                ViewCell cell = new ViewCell();
                cell.View = SfListViewBackground;
                return cell;
            });
        }
    }
}
