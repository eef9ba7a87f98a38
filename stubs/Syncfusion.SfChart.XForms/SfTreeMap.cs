// Stand-in for Syncfusion's tree map (Syncfusion.SfTreeMap.XForms), which is not served here.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.SfTreeMap.XForms
{
    public static class TreeMap
    {
        public class TreeMapItemSelectedEventArgs : EventArgs
        {
            public TreeMapItemSelectedEventArgs(object item, bool isSelected)
            {
                Item = item;
                IsSelected = isSelected;
            }

            /// <summary>The data item of the tile.</summary>
            public object Item { get; }

            public bool IsSelected { get; }
        }
    }

    public class LeafItemSettings : BindableObject
    {
        public string LabelPath { get; set; }
    }

    public abstract class TreeMapColorMapping : BindableObject
    {
    }

    public class UniColorMapping : TreeMapColorMapping
    {
        public Color Color { get; set; }
    }

    public abstract class TreeMapLevel : BindableObject
    {
    }

    public class TreeMapFlatLevel : TreeMapLevel
    {
    }

    /// <summary>
    /// One tile per item of DataSource, largest weight (WeightValuePath) first, each a Label with the
    /// item's LabelPath value. Tapping a tile selects it (or deselects it) and raises ItemSelected.
    /// The tiles are not drawn to scale.
    /// </summary>
    public class SfTreeMap : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfTreeMap), null,
            propertyChanged: (b, o, n) => ((SfTreeMap)b).OnDataSourceChanged(o as IEnumerable, n as IEnumerable));

        readonly StackLayout tiles = new StackLayout();

        public SfTreeMap()
        {
            Levels = new ObservableCollection<TreeMapLevel>();
            Content = tiles;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public ObservableCollection<TreeMapLevel> Levels { get; }

        public bool HighlightOnSelection { get; set; }

        /// <summary>
        /// HightlightBorderWidth and HightlightColor are only stored here; the only selection mark
        /// is the bold label set in SelectItem, whereas Syncfusion's tree map draws a border around
        /// the selected tile.
        /// </summary>
        public double HightlightBorderWidth { get; set; }

        public Color HightlightColor { get; set; }

        public string WeightValuePath { get; set; }

        public LeafItemSettings LeafItemSettings { get; set; }

        /// <summary>
        /// Only stored in this stub, so the tiles keep the default look, whereas in Syncfusion's
        /// tree map a UniColorMapping fills every leaf tile with its Color.
        /// </summary>
        public TreeMapColorMapping LeafItemColorMapping { get; set; }

        /// <summary>The item of the selected tile, or null.</summary>
        public object SelectedItem { get; private set; }

        public event EventHandler<TreeMap.TreeMapItemSelectedEventArgs> ItemSelected;

        /// <summary>A tap on the tile of an item.</summary>
        public void SelectItem(object item)
        {
            bool selected = !ReferenceEquals(SelectedItem, item);
            SelectedItem = selected ? item : null;
            foreach (var tile in tiles.Children.OfType<Label>())
                tile.FontAttributes = HighlightOnSelection && ReferenceEquals(tile.BindingContext, SelectedItem) ? FontAttributes.Bold : FontAttributes.None;
            ItemSelected?.Invoke(this, new TreeMap.TreeMapItemSelectedEventArgs(item, selected));
        }

        void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObserved)
                oldObserved.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged observed)
                observed.CollectionChanged += OnItemsChanged;
            BuildTiles();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildTiles();

        void BuildTiles()
        {
            tiles.Children.Clear();
            var items = (DataSource ?? new object[0]).Cast<object>().OrderByDescending(i => Weight(i));
            foreach (var item in items)
            {
                var tile = new Label { Text = Read(item, LeafItemSettings?.LabelPath)?.ToString(), BindingContext = item };
                var it = item;
                tile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectItem(it)) });
                tiles.Children.Add(tile);
            }
        }

        double Weight(object item)
        {
            var value = Read(item, WeightValuePath);
            try
            {
                return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        static object Read(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return item;
            return item.GetType().GetRuntimeProperty(path)?.GetValue(item);
        }
    }
}
