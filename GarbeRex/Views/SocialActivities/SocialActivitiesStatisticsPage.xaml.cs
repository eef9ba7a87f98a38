/*
 * Builds a statistics page from a SocialActivitiesStatistics binding context. When the context is
 * set, it adds a distribution section holding a tree map. Selecting a tree map item replaces
 * everything after that first section with one detail section. The detail section shows the item's
 * share of the model total and a stacked doughnut chart of five indicator weights, summed for the
 * chosen category across all years.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;

using Localization;
using RenveVan.Data;
using GarbeRex.Controls.TableView;
using GarbeRex.Controls.TableView.SocialActivities;


namespace GarbeRex.Views.SocialActivities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialActivitiesStatisticsPage : IPhoneXAwareContentPage
    {
        /// <summary>
        /// The <c cref="SocialActivitiesStatistics"/> to display in the <c cref="SocialActivitiesStatisticsPage"/>
        /// </summary>
        private SocialActivitiesStatistics Statistics;

        /// <summary>
        /// Constructor of a new <c cref="SocialActivitiesStatisticsPage"/>
        /// </summary>
        public SocialActivitiesStatisticsPage()
        {
            InitializeComponent();
            Container = uxPage;
        }

        /// <summary>
        /// Assign the <c cref="Statistics"/> when the <c cref="BindingContext"/> of the <c cref="SocialActivitiesStatisticsPage"/> changes
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast gives null for a null context or any other type, and then no section is
            // built.
            Statistics = BindingContext as SocialActivitiesStatistics;
            if (Statistics == null)
                return;
            // Distribution section
            TVTableSection sectionDistribution = new TVTableSection(true);
            sectionDistribution.Title = Localize.Translate("SocialActivitiesStatistics.Group.Distribution");
            // Distribution Tree Map
            TVSATreeMap distributionTreeMap = new TVSATreeMap(Statistics.Distribution);
            // This subscription is the only path to the detail section, so the page depends on the
            // tree map raising ItemSelected.
            distributionTreeMap.ItemSelected += OnTreeMapItemSelected;
            sectionDistribution.Add(distributionTreeMap);
            // Add section
            tableView.Add(sectionDistribution);
        }

        /// <summary>
        /// Refresh the table when an item in the tree map is selected
        /// </summary>
        private void OnTreeMapItemSelected(object sender, TVSATreeMap.TVSATreeMapItemSelectedEventArgs e)
        {
            // Delete old item if exists
            if (e.Item == null)
                return;
            // Removes every section after the first (the distribution section), so a new selection
            // replaces the previous detail section instead of stacking below it.
            while (tableView.Count > 1)
                tableView.RemoveAt(tableView.Count - 1);
            // New item selected
            TVTableSection section = new TVTableSection(true);
            section.Title = e.Item.Name;
            tableView.Add(section);
            // Category importance cell
            double sumDistribution = e.Model.Aggregate(0.0, (acc, x) => acc + x.Value);
            section.Add(new TVTextCell(false) { Text = Localize.Translate("SocialActivitiesStatistics.Importance"), Detail = string.Format("{0:0.0%}", e.Item.Value / sumDistribution) });
            // Indicator weight pie chart
            ObservableCollection<IndicatorWeight> weights = new ObservableCollection<IndicatorWeight>();
            // Only these five keys are accumulated, and any other key in Weight5Y is ignored; each
            // starts at zero, so a missing indicator still produces a zero ring.
            Dictionary<string, int> values = new Dictionary<string, int>()
            {
                { "hoursWorked", 0 },
                { "volunteers", 0 },
                { "personsServed", 0 },
                { "amountCollected", 0 },
                { "amountDonated", 0 },
            };
            // Weights for the selected category are added together across every year in
            // Distribution, not taken from a single year.
            foreach (KeyValuePair<string, IList<CategoryActivities>> year in Statistics.Distribution)
            {
                foreach (CategoryActivities categoryActivities in year.Value)
                {
                    // Entries for other categories, and entries with no Weight5Y data, add
                    // nothing.
                    if (categoryActivities.CategoryId != e.Item.Category.Id || categoryActivities.Weight5Y == null)
                        continue;
                    foreach (KeyValuePair<string, int> pair in categoryActivities.Weight5Y)
                        if (values.ContainsKey(pair.Key))
                            values[pair.Key] += pair.Value;
                }
            }
            foreach (KeyValuePair<string, int> pair in values)
            {
                // Upper-cases the first letter to build the localization key, so "hoursWorked"
                // becomes "SocialActivitiesStatistics.Types.HoursWorked".
                string type = pair.Key.Substring(0, 1).ToUpper() + pair.Key.Substring(1);
                // Values are capped at 1000 to match the series MaximumValue, so a summed 1500 is
                // drawn as a full ring.
                weights.Add(new IndicatorWeight(Localize.Translate("SocialActivitiesStatistics.Types." + type), Math.Min(pair.Value, 1000)));
            }
            Label doughnutLabel = new Label() { Text = Localize.Translate("SocialActivitiesStatistics.Distribution5Y"), FontSize = TVTableView.GetFontSize((int)Styles.FormStyles.TextFontSize) };
            doughnutLabel.SetDynamicResource(Label.TextColorProperty, "TextCellTextColor");
            SfChart doughnutChart = new SfChart()
            {
                Legend = new ChartLegend()
                {
                    OverflowMode = ChartLegendOverflowMode.Scroll,
                    DockPosition = LegendPlacement.Bottom
                }
            };
            // Only Android gets an explicit chart height; other platforms keep the default sizing.
            if (Device.RuntimePlatform == "Android")
                doughnutChart.HeightRequest = 300;
            // Doughnut series
            DoughnutSeries doughnutSeries = new DoughnutSeries
            {
                ItemsSource = weights,
                XBindingPath = "Type",
                YBindingPath = "Value",
                StartAngle = -90,
                EndAngle = 270,
                MaximumValue = 1000,
                IsStackedDoughnut = true,
                CapStyle = DoughnutCapStyle.BothCurve,
                Spacing = 0.4,
                CircularCoefficient = 1
            };
            doughnutChart.Series.Add(doughnutSeries);
            // The caption and chart are stacked in one container cell, added last in the detail
            // section.
            section.Add(new TVContainerCell(new StackLayout() { Children = { doughnutLabel, doughnutChart } }));
        }

        /// <summary>
        /// A weight object class for the doughnut chart items
        /// </summary>
        public class IndicatorWeight
        {
            public IndicatorWeight(string type, int value)
            {
                Type = type; Value = value;
            }

            /// <summary>
            /// Type and Value must keep these names because the doughnut series binds to them
            /// through XBindingPath and YBindingPath.
            /// </summary>
            public string Type { get; set; }
            public int Value { get; set; }
        }
    }
}
