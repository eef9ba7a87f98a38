/*
 * Turns per-period category activity lists into a tree map where each tile is a category weighted
 * by its total activity count, and relays tile selections to subscribers. DataModel sums the
 * counts across all periods. The constructor binds the tree map's data source to that model's
 * TreeMapItems and places a tap hint label beneath it. Selections are re-raised as ItemSelected,
 * carrying the item, its selection flag and the whole item collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using Syncfusion.SfTreeMap.XForms;

using RenveVan.Data;
using RenveVan.Helpers;

using GarbeRex.Styles;
using Localization;

namespace GarbeRex.Controls.TableView.SocialActivities
{
    public class TVSATreeMap : ContentView
    {
        /// <summary>
        /// Payload of ItemSelected; Item is null when the selected item is not a
        /// CategoryTreeMapItem.
        /// </summary>
        public class TVSATreeMapItemSelectedEventArgs : EventArgs
        {
            public CategoryTreeMapItem Item { get; internal set; }
            public bool IsSelected { get; internal set; }
            public ObservableCollection<CategoryTreeMapItem> Model { get; internal set; }
        }

        public class DataModel : BindableObject
        {
            public static readonly BindableProperty TreeMapItemsProperty = BindableProperty.Create(
                propertyName: "TreeMapItems",
                returnType: typeof(ObservableCollection<CategoryTreeMapItem>),
                declaringType: typeof(DataModel),
                defaultValue: default(ObservableCollection<CategoryTreeMapItem>));
            public ObservableCollection<CategoryTreeMapItem> TreeMapItems
            {
                get { return (ObservableCollection<CategoryTreeMapItem>)GetValue(TreeMapItemsProperty); }
                set { SetValue(TreeMapItemsProperty, value); }
            }

            /// <summary>
            /// Groups by CategoryId, naming each tile from the first item seen for that id and
            /// adding every item's Activities to its Value. Items without a Category are skipped.
            /// For example, 4 activities in one period and 2 in another for the same category give
            /// one tile with Value 6. Categories totalling 0 or less are left out.
            /// </summary>
            public DataModel(Dictionary<string, IList<CategoryActivities>> distribution)
            {
                Dictionary<int, CategoryTreeMapItem> itemsByCategory = new Dictionary<int, CategoryTreeMapItem>();

                foreach (var kvp in distribution)
                {
                    foreach (var item in kvp.Value)
                    {
                        if (item.Category != null)
                        {
                            if (!itemsByCategory.ContainsKey(item.CategoryId))
                            {
                                itemsByCategory.Add(item.CategoryId, new CategoryTreeMapItem()
                                {
                                    Name = item.Category.Name,
                                    Value = 0,
                                    Category = item.Category
                                });
                            }
                            itemsByCategory[item.CategoryId].Value += item.Activities;
                        }
                    }
                }

                TreeMapItems = new ObservableCollection<CategoryTreeMapItem>(itemsByCategory.Values.Where(i => i.Value > 0));
            }
        }

        /// <summary>
        /// One tile: Value is its weight and Name its label, matched by the path strings set on the
        /// tree map.
        /// </summary>
        public class CategoryTreeMapItem
        {
            public string Name { get; set; }
            public double Value { get; set; }
            public SocialActivityCategory Category { get; set; }
        }

        /// <summary>
        /// Root grid: row 0 holds the tree map and row 1 the tap hint.
        /// </summary>
        protected Grid Cell;

        public event EventHandler<TVSATreeMapItemSelectedEventArgs> ItemSelected;

        public TVSATreeMap(Dictionary<string, IList<CategoryActivities>> distribution)
        {
            Margin = FormStyles.ListItemMargin();
            Cell = new Grid();
            Content = Cell;
            Cell.SetDynamicResource(BackgroundColorProperty, "SectionCellBackgroundColor");
            Cell.Padding = new Thickness(FormStyles.HorizontalCellPadding, FormStyles.VerticalListPadding);
            Cell.RowSpacing = 0;
            Cell.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto }
            };

            SfTreeMap treeMap = new SfTreeMap()
            {
                HeightRequest = 200,
                HighlightOnSelection = true,
                HightlightBorderWidth = 3,
                HightlightColor = Color.FromHex("FFCF01"),
                WeightValuePath = "Value",
                LeafItemSettings = new LeafItemSettings() { LabelPath = "Name" },
                LeafItemColorMapping = new UniColorMapping() { Color = Color.Accent }
            };
            // Only Android gets an explicit flat level added to Levels.
            if (Device.RuntimePlatform == Device.Android)
            {
                treeMap.Levels.Add(new TreeMapFlatLevel());
            }

            var model = new DataModel(distribution);

            treeMap.BindingContext = model;
            // The data source follows the model's bindable TreeMapItems property instead of being
            // assigned once.
            treeMap.SetBinding(SfTreeMap.DataSourceProperty, nameof(DataModel.TreeMapItems));

            treeMap.ItemSelected += TreeMap_ItemSelected;
            Cell.Children.Add(treeMap, 0, 0);
            Cell.Children.Add(new Label()
            {
                Text = Localize.Translate("TVSATreeMap.TapHint"),
                HorizontalOptions = LayoutOptions.End,
                FontSize = 10,
                Margin = new Thickness(0, 3, 0, 0)
            }, 0, 1);
        }

        /// <summary>
        /// Reads the collection back from the sender's BindingContext, so the sender must be the
        /// SfTreeMap bound to a DataModel in the constructor.
        /// </summary>
        private void TreeMap_ItemSelected(object sender, TreeMap.TreeMapItemSelectedEventArgs e)
        {
            ItemSelected?.Invoke(this, new TVSATreeMapItemSelectedEventArgs()
            {
                Item = e.Item as CategoryTreeMapItem,
                IsSelected = e.IsSelected,
                Model = ((sender as SfTreeMap).BindingContext as DataModel).TreeMapItems
            });
        }
    }
}
