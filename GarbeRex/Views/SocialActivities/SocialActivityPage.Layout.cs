/*
 * Builds the social activity page in code: labelled, bound input fields, a Save and Publish row
 * and a delete footer, stacked inside one scroll view. Each field and the action row follow
 * SocialActivity.CanEdit, while the footer follows SocialActivity.CanDelete.
 */
using System;
using RenveVan.Data;
using RenveVan.ViewModels.SocialActivities;
using GarbeRex.Controls;
using Localization;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views.SocialActivities
{
    public partial class SocialActivityPage : IPhoneXAwareContentPage
    {
        private const string DateFormat = "ddd dd.MM.yyyy";
        /// <summary>
        /// Every input's IsEnabled and the action row's IsVisible bind to this path, so a read-only
        /// activity shows greyed fields and no Save or Publish.
        /// </summary>
        private const string CanEditPath = "SocialActivity.CanEdit";

        /// <summary>
        /// The end picker's minimum binds to SocialActivity.MinimumEndDate, so an end before that
        /// date cannot be picked. Publish gets its own Normal and Disabled colours, which it shows
        /// while its command leaves it disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "SocialActivity.Title");

            var content = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            content.SetDynamicResource(BackgroundColorProperty, "backgroundColor");

            var titleEntry = new Entry();
            titleEntry.SetBinding(Entry.TextProperty, "SocialActivity.Title", BindingMode.TwoWay);
            BindCanEdit(titleEntry, IsEnabledProperty);
            content.Children.Add(CreateInputLayout("SocialActivity.Field.Title", titleEntry));

            uxCategory = new Picker();
            uxCategory.SetBinding(Picker.ItemsSourceProperty, "Categories");
            uxCategory.ItemDisplayBinding = new Binding("Name");
            uxCategory.SelectedIndexChanged += Category_SelectedIndexChanged;
            BindCanEdit(uxCategory, IsEnabledProperty);
            content.Children.Add(CreateInputLayout("SocialActivity.Field.Category", uxCategory));

            var datesGrid = CreateTwoColumnGrid();
            var startDatePicker = new DatePicker();
            startDatePicker.SetBinding(DatePicker.DateProperty, "SocialActivity.StartDate", BindingMode.TwoWay);
            startDatePicker.Format = DateFormat;
            BindCanEdit(startDatePicker, IsEnabledProperty);
            datesGrid.Children.Add(CreateInputLayout("SocialActivity.Field.StartDate", startDatePicker), 0, 0);
            var endDatePicker = new DatePicker();
            endDatePicker.SetBinding(DatePicker.DateProperty, "SocialActivity.EndDate", BindingMode.TwoWay);
            endDatePicker.Format = DateFormat;
            endDatePicker.SetBinding(DatePicker.MinimumDateProperty, "SocialActivity.MinimumEndDate");
            BindCanEdit(endDatePicker, IsEnabledProperty);
            datesGrid.Children.Add(CreateInputLayout("SocialActivity.Field.EndDate", endDatePicker), 1, 0);
            content.Children.Add(datesGrid);

            var descriptionEditor = new Editor();
            descriptionEditor.SetBinding(Editor.TextProperty, "SocialActivity.Description", BindingMode.TwoWay);
            BindCanEdit(descriptionEditor, IsEnabledProperty);
            descriptionEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            content.Children.Add(CreateInputLayout("SocialActivity.Field.Description", descriptionEditor));

            var locationEntry = new Entry();
            locationEntry.SetBinding(Entry.TextProperty, "SocialActivity.Location", BindingMode.TwoWay);
            BindCanEdit(locationEntry, IsEnabledProperty);
            content.Children.Add(CreateInputLayout("SocialActivity.Field.Location", locationEntry));

            var beneficiaryEditor = new Editor();
            beneficiaryEditor.SetBinding(Editor.TextProperty, "SocialActivity.Beneficiary", BindingMode.TwoWay);
            BindCanEdit(beneficiaryEditor, IsEnabledProperty);
            beneficiaryEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            content.Children.Add(CreateInputLayout("SocialActivity.Field.Beneficiary", beneficiaryEditor));

            var amountsGrid = CreateTwoColumnGrid();
            amountsGrid.Children.Add(CreateInputLayout("SocialActivity.Field.AmountCollected", CreateNumericBox("SocialActivity.AmountCollected", true)), 0, 0);
            amountsGrid.Children.Add(CreateInputLayout("SocialActivity.Field.AmountDonated", CreateNumericBox("SocialActivity.AmountDonated", true)), 1, 0);
            content.Children.Add(amountsGrid);

            var peopleGrid = CreateTwoColumnGrid();
            peopleGrid.Children.Add(CreateInputLayout("SocialActivity.Field.Volunteers", CreateNumericBox("SocialActivity.Volunteers", false)), 0, 0);
            peopleGrid.Children.Add(CreateInputLayout("SocialActivity.Field.PersonsServed", CreateNumericBox("SocialActivity.PersonsServed", false)), 1, 0);
            content.Children.Add(peopleGrid);

            var hoursGrid = CreateTwoColumnGrid();
            hoursGrid.Children.Add(CreateInputLayout("SocialActivity.Field.HoursWorked", CreateNumericBox("SocialActivity.HoursWorked", false)), 0, 0);
            content.Children.Add(hoursGrid);

            var actionsGrid = CreateTwoColumnGrid();
            actionsGrid.Margin = new Thickness(15);
            actionsGrid.ColumnSpacing = 15;
            BindCanEdit(actionsGrid, IsVisibleProperty);
            actionsGrid.Children.Add(CreateActionButton("Action.Save", "SaveCommand", "Actions_Save"), 0, 0);
            var publishButton = CreateActionButton("Action.Publish", "PublishCommand", "Actions_Publish");
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = Color.FromHex("#41AD49") });
            normalState.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.White });
            commonStates.States.Add(normalState);
            var disabledState = new VisualState { Name = "Disabled" };
            disabledState.Setters.Add(new Setter { Property = SfButton.BackgroundColorProperty, Value = Color.FromHex("#E0E0E0") });
            disabledState.Setters.Add(new Setter { Property = SfButton.TextColorProperty, Value = Color.FromHex("#A3A3A3") });
            commonStates.States.Add(disabledState);
            VisualStateManager.GetVisualStateGroups(publishButton).Add(commonStates);
            actionsGrid.Children.Add(publishButton, 1, 0);
            content.Children.Add(actionsGrid);

            var footer = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 30, 0, 0),
                Spacing = 0
            };
            footer.SetDynamicResource(BackgroundColorProperty, "FooterPanelBackgroundColor");
            footer.SetBinding(IsVisibleProperty, "SocialActivity.CanDelete");
            var line = new Line();
            line.SetDynamicResource(BoxView.ColorProperty, "LineColor");
            footer.Children.Add(line);
            var deleteButton = new Button
            {
                Text = Translate("Action.Delete"),
                TextColor = Color.Red,
                Margin = new Thickness(0, 10, 0, 30)
            };
            deleteButton.SetBinding(Button.CommandProperty, "DeleteCommand");
            footer.Children.Add(deleteButton);
            content.Children.Add(footer);

            uxPage = new ScrollView { Content = content };
            uxPage.SetDynamicResource(BackgroundColorProperty, "FooterPanelBackgroundColor");
            Content = uxPage;
        }

        private static string Translate(string key)
        {
            // ProvideValue does not use its service provider, so null is accepted; a key missing
            // from the resources throws ArgumentException.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static void BindCanEdit(BindableObject target, BindableProperty property)
        {
            target.SetBinding(property, CanEditPath);
        }

        private static SfTextInputLayout CreateInputLayout(string hintKey, View inputView)
        {
            return new SfTextInputLayout
            {
                Hint = Translate(hintKey),
                InputView = inputView
            };
        }

        private static Grid CreateTwoColumnGrid()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        private static SfNumericTextBox CreateNumericBox(string valuePath, bool useAmountFormat)
        {
            var numericBox = new SfNumericTextBox();
            numericBox.SetBinding(SfNumericTextBox.ValueProperty, valuePath, BindingMode.TwoWay);
            // Zero decimal digits keeps every count and amount whole; only amounts also bind the
            // view model's AmountFormat as their display format.
            numericBox.MaximumNumberDecimalDigits = 0;
            if (useAmountFormat)
            {
                numericBox.SetBinding(SfNumericTextBox.FormatStringProperty, "AmountFormat");
            }
            BindCanEdit(numericBox, IsEnabledProperty);
            return numericBox;
        }

        private static SfButton CreateActionButton(string textKey, string commandPath, string imageName)
        {
            var button = new SfButton { Text = Translate(textKey) };
            button.SetBinding(SfButton.CommandProperty, commandPath);
            button.ImageSource = imageName;
            button.ShowIcon = true;
            button.SetValue(SfButton.PaddingProperty, new Thickness(0, 10));
            button.CornerRadius = new Thickness(15);
            return button;
        }
    }
}
