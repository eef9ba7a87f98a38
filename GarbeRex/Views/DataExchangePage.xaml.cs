/*
 * Shows and edits a data-sharing configuration as a table of switches and text rows. The
 * constructor builds a view model from the app-wide services and current member and then starts a
 * fetch. When the fetch completes, the table is cleared and either an error message is shown or
 * the sections are rebuilt from the loaded configuration. Each switch writes its new state back
 * into the view model's configuration object and persists the change straight away.
 */
using RenveVan.Data;
using RenveVan.Services;
using RenveVan.ViewModels;
using GarbeRex.Controls.TableView;
using GarbeRex.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarbeRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataExchangePage : ContentPage
    {
        /// <summary>
        /// Also set as the BindingContext, so XAML bindings and the handlers below share one
        /// instance.
        /// </summary>
        public DataExchangeViewModel ViewModel { get; private set; }


        public DataExchangePage() : base()
        {
            InitializeComponent();
            ViewModel = new DataExchangeViewModel(App.PhoneFeatureService, App.Service, App.CurrentMember);
            BindingContext = ViewModel;

            // Aligns the disclaimer's left edge with the table cell text by adding list item
            // padding and horizontal cell padding, with 5 units of vertical margin.
            uxDisclaimer.Margin = new Thickness(FormStyles.ListItemPadding().Left + FormStyles.HorizontalCellPadding, 5);
            InitializeDataExchangeForm();

        }


        private void InitializeDataExchangeForm()
        {
            
            ViewModel.FetchConfiguration();
            // On every completion the handler rebuilds the whole table; a null Configuration
            // leaves the table empty and shows only the error text.
            ViewModel.FetchConfigurationCompleted += (sender, e) =>
            {
                // Clearing first keeps a later completion from stacking duplicate sections onto
                // old ones.
                tableView.Clear();
                if (ViewModel.Configuration == null)
                {
                    this.uxDisclaimer.Text = "Oops, an error occurred.";
                    return;
                }
                this.uxDisclaimer.Text = ViewModel.Configuration.Disclaimer;

                PopulateTableView();

            };


        }


        /// <summary>
        /// Needs a non-null ViewModel.Configuration, which the completion handler checks before
        /// calling; rows reflect the values at the moment of building.
        /// </summary>
        private void PopulateTableView()
        {
            ShareConfiguration configuration = ViewModel.Configuration;

            // General settings
            var generalSection = new TVTableSection(true) { Title = Localization.Localize.Translate("DataExchange.Section.General") };
            this.tableView.Add(generalSection);
            var switchEnableCell = new TVSwitchCell() { Text = Localization.Localize.Translate("DataExchange.Enable"), IsOn = configuration.Enable };
            switchEnableCell.StateChanged += (sender, e) =>
            {
                // Android unfortunately fails on this method through IsToggled. Use work around. This issue. https://forums.xamarin.com/discussion/138732/statechanged-event-called-before-ischecked-updated-when-used-with-checkedchanged
                ViewModel.Configuration.Enable = ((TVSwitchCell)sender).IsOnStrict;
                ViewModel.PersistChanges();
            };
            generalSection.Add(switchEnableCell);
            // The extra rows are added only when sharing was enabled at build time.
            if (configuration.Enable)
            {
                // The user is allowing the sharing of data.
                generalSection.Add(new TVTextCell()
                {
                    Text = Localization.Localize.Translate("DataExchange.AcceptDateTime"),
                    Detail = configuration.AcceptDateTime?.ToLongDateString() + ", " + configuration.AcceptDateTime?.ToShortTimeString()
                });
                generalSection.Add(new TVTextCell()
                {
                    Text = Localization.Localize.Translate("DataExchange.AcceptDevice"),
                    Detail = configuration.AcceptUseragent
                });

                // Fields
                var fieldsSection = new TVTableSection(true) { Title = Localization.Localize.Translate("DataExchange.Section.OptionalFields") };
                this.tableView.Add(fieldsSection);
                foreach (ShareConfiguration.ShareConfigurationField optionalField in configuration.Fields)
                {
                    // Tag carries the field object so the handler can update it from the sender
                    // alone.
                    var fieldCell = new TVSwitchCell()
                    {
                        Text = optionalField.Title,
                        Detail = optionalField.Value,
                        IsOn = optionalField.Enable,
                        Tag = optionalField
                    };
                    fieldCell.StateChanged += (sender, e) =>
                    {
                        TVSwitchCell cell = sender as TVSwitchCell;
                        ShareConfiguration.ShareConfigurationField field = cell.Tag as ShareConfiguration.ShareConfigurationField;
                        // Android unfortunately fails on this method through IsToggled. Use work around. This issue. https://forums.xamarin.com/discussion/138732/statechanged-event-called-before-ischecked-updated-when-used-with-checkedchanged
                        field.Enable = cell.IsOnStrict;
                        ViewModel.PersistChanges();
                    };
                    fieldsSection.Add(fieldCell);
                }
            }

        }

    }
}
