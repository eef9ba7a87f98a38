/*
 * Builds the event-creation page in code: a header with cancel and add buttons, plus general and
 * options tabs whose inputs bind to the Event properties of the binding context.
 */
using RenveVan.ViewModels.Events;
using Localization;
using System;
using Syncfusion.XForms.TabView;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace GarbeRex.Views.Events
{
    public partial class CreateEventPage : IPhoneXAwareContentPage
    {
        private void InitializeComponent()
        {
            SetValue(
                global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.ModalPresentationStyleProperty,
                global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.PageSheet);

            uxPage = new StackLayout();
            uxPage.SetDynamicResource(BackgroundColorProperty, "FooterPanelBackgroundColor");

            // Header

            Grid gridHeader = new Grid()
            {
                Margin = new global::Xamarin.Forms.Thickness(16, 10, 16, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = GridLength.Auto },
                    new ColumnDefinition() { Width = GridLength.Star },
                }
            };

            Button buttonCancel = new Button()
            {
                Text = Translate("Action.Cancel"),
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
                HorizontalOptions = LayoutOptions.Start,
            };

            Grid.SetColumn(buttonCancel, 0);
            buttonCancel.Clicked += Cancel_Clicked;
            gridHeader.Children.Add(buttonCancel);

            Label title = new Label()
            {
                Text = Translate("CreateEvent.Title"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Grid.SetColumn(title, 1);
            gridHeader.Children.Add(title);

            Button buttonAdd = new Button()
            {
                Text = Translate("Action.Add"),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
                HorizontalOptions = LayoutOptions.End,
            };

            Grid.SetColumn(buttonAdd, 2);
            buttonAdd.Clicked += Add_Clicked;
            buttonAdd.SetBinding(Button.IsEnabledProperty, new global::Xamarin.Forms.Binding("Event.IsValid"));
            gridHeader.Children.Add(buttonAdd);
            uxPage.Children.Add(gridHeader);

            SfTabView tabView = new SfTabView();

            // Create tab

            StackLayout tabGeneral = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            Label labelName = new Label()
            {
                Margin = new global::Xamarin.Forms.Thickness(13),
            };

            labelName.SetBinding(Label.FontSizeProperty, new global::Xamarin.Forms.Binding(
                ".",
                converter: (global::Xamarin.Forms.IValueConverter)Application.Current.Resources["AccessibilitySize"],
                converterParameter: "10"));

            labelName.Text = Translate("CreateEvent.Description");
            tabGeneral.Children.Add(labelName);

            Picker pickerCalendar = new Picker();
            uxCalendar = pickerCalendar;

            SfTextInputLayout inputCalendar = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Field.Calendar"),
                InputView = pickerCalendar,
            };

            pickerCalendar.SetBinding(Picker.ItemsSourceProperty, new global::Xamarin.Forms.Binding("Calendars"));
            pickerCalendar.ItemDisplayBinding = new global::Xamarin.Forms.Binding("Name");
            pickerCalendar.SelectedIndexChanged += Calendar_SelectedIndexChanged;

            tabGeneral.Children.Add(inputCalendar);

            Entry entryTitle = new global::Xamarin.Forms.Entry();

            SfTextInputLayout inputTitle = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Field.Title"),
                InputView = entryTitle
            };

            entryTitle.SetBinding(Entry.TextProperty, new global::Xamarin.Forms.Binding("Event.Title", BindingMode.TwoWay));
            tabGeneral.Children.Add(inputTitle);

            // Date/Time
            Grid gridTimes = new Grid();
            gridTimes.RowSpacing = 0;
            gridTimes.ColumnSpacing = 0;
            gridTimes.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition());
            gridTimes.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition());
            gridTimes.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition());
            gridTimes.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gridTimes.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            // Whole-day switch

            Picker pickerLocation = new Picker();
            uxLocation = pickerLocation;

            SfTextInputLayout inputWholeDay = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.WholeDay"),
                InputView = new global::Xamarin.Forms.Switch
                { }
            };

            Grid.SetRow(inputWholeDay, 0);
            Grid.SetColumn(inputWholeDay, 0);
            inputWholeDay.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding("Event.WholeDay"));

            gridTimes.Children.Add(inputWholeDay);

            // Start date-time

            SfTextInputLayout inputStartDate = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.StartDate"),
                InputView = new global::Xamarin.Forms.DatePicker()
                {

                }
            };

            Grid.SetRow(inputStartDate, 1);
            Grid.SetColumn(inputStartDate, 0);
            inputStartDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.DateProperty, new global::Xamarin.Forms.Binding(
                "Event.StartDate", BindingMode.TwoWay));

            inputStartDate.InputView.SetValue(global::Xamarin.Forms.DatePicker.FormatProperty, "ddd dd.MM.yyyy");
            inputStartDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.MinimumDateProperty, new global::Xamarin.Forms.Binding("Event.MinimumStartDate"));

            gridTimes.Children.Add(inputStartDate);

            SfTextInputLayout inputStartTime = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.StartTime"),
                InputView = new global::Xamarin.Forms.TimePicker()
                { }
            };

            Grid.SetRow(inputStartTime, 1);
            Grid.SetColumn(inputStartTime, 1);
            inputStartTime.SetBinding(SfTextInputLayout.IsVisibleProperty, new global::Xamarin.Forms.Binding("Event.WholeDay", converter: (global::Xamarin.Forms.IValueConverter)Application.Current.Resources["Not"]));
            inputStartTime.InputView.SetBinding(global::Xamarin.Forms.TimePicker.TimeProperty, new global::Xamarin.Forms.Binding("Event.StartTime", BindingMode.TwoWay));

            gridTimes.Children.Add(inputStartTime);

            // End date-time

            SfTextInputLayout inputEndDate = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.EndDate"),
                InputView = new global::Xamarin.Forms.DatePicker()
                { }
            };

            Grid.SetRow(inputEndDate, 2);
            Grid.SetColumn(inputEndDate, 0);
            inputEndDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.DateProperty, new global::Xamarin.Forms.Binding(
                "Event.EndDate", BindingMode.TwoWay));

            inputEndDate.InputView.SetValue(global::Xamarin.Forms.DatePicker.FormatProperty, "ddd dd.MM.yyyy");
            inputEndDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.MinimumDateProperty, new global::Xamarin.Forms.Binding(
                   "Event.MinimumEndDate"));

            gridTimes.Children.Add(inputEndDate);

            SfTextInputLayout inputEndTime = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.EndTime"),
                InputView = new global::Xamarin.Forms.TimePicker()
                { }
            };

            Grid.SetRow(inputEndTime, 2);
            Grid.SetColumn(inputEndTime, 1);
            inputEndTime.SetBinding(SfTextInputLayout.IsVisibleProperty, new global::Xamarin.Forms.Binding("Event.WholeDay", converter: (global::Xamarin.Forms.IValueConverter)Application.Current.Resources["Not"]));
            inputEndTime.InputView.SetBinding(global::Xamarin.Forms.TimePicker.TimeProperty, new global::Xamarin.Forms.Binding(
                "Event.EndTime", BindingMode.TwoWay));

            gridTimes.Children.Add(inputEndTime);

            tabGeneral.Children.Add(gridTimes);

            // Location

            SfTextInputLayout inputLocation = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Field.Location"),
            };

            pickerLocation.SetBinding(Picker.ItemsSourceProperty, new global::Xamarin.Forms.Binding("Locations"));
            pickerLocation.ItemDisplayBinding = new global::Xamarin.Forms.Binding("Name");
            pickerLocation.SelectedIndexChanged += Location_SelectedIndexChanged;
            inputLocation.SetValue(SfTextInputLayout.InputViewProperty, pickerLocation);

            tabGeneral.Children.Add(inputLocation);

            // Description

            SfTextInputLayout inputDescription = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Field.Description"),
                InputView = new global::Xamarin.Forms.Editor()
                {
                    AutoSize = EditorAutoSizeOption.TextChanges,
                }
            };

            inputDescription.InputView.SetBinding(global::Xamarin.Forms.Editor.TextProperty, new global::Xamarin.Forms.Binding("Event.Description", BindingMode.TwoWay));

            tabGeneral.Children.Add(inputDescription);
            ScrollView scrollGeneral = new ScrollView()
            {
                Content = tabGeneral,
            };

            var itemGeneral = new SfTabItem()
            {
                Content = scrollGeneral,
                Title = Translate("CreateEvent.Tab.General"),
            };

            tabView.Items.Add(itemGeneral);

            // Option tab

            StackLayout tabOptions = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new global::Xamarin.Forms.Thickness(0, 15, 0, 0)
            };

            // Options name

            Grid gridOption = new Grid()
            {
                Margin = new global::Xamarin.Forms.Thickness(0),
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = GridLength.Star },
                }
            };

            SfTextInputLayout inputRegistrationDate = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.RegistrationDate"),
                InputView = new global::Xamarin.Forms.DatePicker()
                { }
            };

            Grid.SetColumn(inputRegistrationDate, 0);
            inputRegistrationDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.DateProperty, new global::Xamarin.Forms.Binding(
                "Event.RegistrationDate", BindingMode.TwoWay));

            inputRegistrationDate.InputView.SetValue(global::Xamarin.Forms.DatePicker.FormatProperty, "ddd dd.MM.yyyy");
            inputRegistrationDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.MinimumDateProperty, new global::Xamarin.Forms.Binding(
                   "Event.MinimumRegistrationDate"));

            inputRegistrationDate.InputView.SetBinding(global::Xamarin.Forms.DatePicker.MaximumDateProperty, new global::Xamarin.Forms.Binding(
                   "Event.MaximumRegistrationDate"));

            gridOption.Children.Add(inputRegistrationDate);

            SfTextInputLayout inputRegistrationStartTime = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = Translate("CreateEvent.Field.RegistrationTime"),
                InputView = new global::Xamarin.Forms.TimePicker()
                { }
            };

            Grid.SetColumn(inputRegistrationStartTime, 1);
            inputRegistrationStartTime.InputView.SetBinding(global::Xamarin.Forms.TimePicker.TimeProperty, new global::Xamarin.Forms.Binding(
                "Event.RegistrationTime", BindingMode.TwoWay));

            gridOption.Children.Add(inputRegistrationStartTime);

            tabOptions.Children.Add(gridOption);

            // Hide event

            SfTextInputLayout inputHidden = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Option.Hidden"),
                InputView = new global::Xamarin.Forms.Switch()
                { }
            };

            Grid.SetColumn(inputHidden, 0);
            inputHidden.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding("Event.OptionHidden"));

            tabOptions.Children.Add(inputHidden);

            var labelOptions = new global::Xamarin.Forms.Label()
            {
                Margin = new global::Xamarin.Forms.Thickness(13, 10, 13, 0),
            };

            labelOptions.SetBinding(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.Binding(
                ".",
                converter: (global::Xamarin.Forms.IValueConverter)Application.Current.Resources["AccessibilitySize"],
                converterParameter: "14"));

            labelOptions.Text = Translate("CreateEvent.Option.Header");

            tabOptions.Children.Add(labelOptions);

            // Extra options

            var labelDescription = new global::Xamarin.Forms.Label()
            {
                Margin = new global::Xamarin.Forms.Thickness(13),
            };

            labelDescription.SetBinding(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.Binding(
                ".",
                converter: (global::Xamarin.Forms.IValueConverter)Application.Current.Resources["AccessibilitySize"],
                converterParameter: "10"));

            labelDescription.Text = Translate("CreateEvent.Option.Description");
            tabOptions.Children.Add(labelDescription);

            SfTextInputLayout inputAllowGuests = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Option.AllowGuests"),
                InputView = new global::Xamarin.Forms.Switch()
                { }
            };

            inputAllowGuests.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding(
                "Event.OptionAllowGuests"));

            tabOptions.Children.Add(inputAllowGuests);

            SfTextInputLayout inputAccompanied = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Option.Accompanied"),
                InputView = new global::Xamarin.Forms.Switch()
                { }
            };

            inputAccompanied.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding(
                "Event.OptionAccompanied"));

            tabOptions.Children.Add(inputAccompanied);

            SfTextInputLayout inputMeal = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Option.Meal"),
                InputView = new global::Xamarin.Forms.Switch()
                { }
            };

            inputMeal.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding(
                "Event.OptionMeal"));

            tabOptions.Children.Add(inputMeal);

            SfTextInputLayout inputNumberPersons = new global::Syncfusion.XForms.TextInputLayout.SfTextInputLayout()
            {
                Hint = Translate("CreateEvent.Option.NumberPersons"),
                InputView = new global::Xamarin.Forms.Switch()
                { }
            };

            inputNumberPersons.InputView.SetBinding(global::Xamarin.Forms.Switch.IsToggledProperty, new global::Xamarin.Forms.Binding(
                "Event.OptionNumberPersons"));

            tabOptions.Children.Add(inputNumberPersons);

            ScrollView scrollOptions = new ScrollView()
            {
                Content = tabOptions,
            };

            var itemOptions = new SfTabItem()
            {
                Content = scrollOptions,
                Title = Translate("CreateEvent.Tab.Options")
            };

            tabView.Items.Add(itemOptions);

            uxPage.Children.Add(tabView);
            Content = uxPage;
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly, with no service provider.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
