// Stand-in for Syncfusion's list view (Syncfusion.SfListView.XForms), which is not served here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public enum TouchGesture { Tap, DoubleTap, Hold }

    public enum AutoFitMode { None, Height, DynamicHeight }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }

        public object ItemData { get; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A list whose content is a StackLayout of real views: the header, one GroupHeaderRow per group
    /// and one ListViewRow per item, each built from the templates with the item as BindingContext.
    /// Grouping goes through DataSource.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged());

        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(
            nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged());

        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(
            nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnTemplateChanged());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(
            nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default,
            propertyChanged: (b, o, n) => ((SfListView)b).UpdateSelectionMarks());

        /// <summary>
        /// Every item gets a real row view at once in this stub, whereas Syncfusion's SfListView
        /// virtualizes its rows and reuses them while scrolling.
        /// </summary>
        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        readonly Dictionary<object, List<ListViewRow>> rowsByItem = new Dictionary<object, List<ListViewRow>>(ReferenceComparer.Instance);
        readonly Dictionary<object, GroupHeaderRow> headersByKey = new Dictionary<object, GroupHeaderRow>();
        static readonly object NullKey = new object();
        INotifyCollectionChanged observed;
        Syncfusion.DataSource.DataSource dataSource;
        View header;
        bool syncingSelection;

        public SfListView()
        {
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += (s, e) => OnSelectedItemsChanged();
            DataSource = new Syncfusion.DataSource.DataSource();
            Content = rows;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>A ViewCell-rooted template (its View is used), a View-rooted one or a DataTemplateSelector.</summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>Built once per group; its BindingContext is the GroupResult.</summary>
        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        /// <summary>Built once above the items; it keeps the list's BindingContext.</summary>
        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>Built for the swiped item only, beside its row; its BindingContext is that item.</summary>
        public DataTemplate RightSwipeTemplate { get; set; }

        public Syncfusion.DataSource.DataSource DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource != null)
                    dataSource.Changed -= OnDataSourceChanged;
                dataSource = value ?? new Syncfusion.DataSource.DataSource();
                dataSource.Changed += OnDataSourceChanged;
                Rebuild();
            }
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ObservableCollection<object> SelectedItems { get; }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public TouchGesture SelectionGesture { get; set; } = TouchGesture.Tap;

        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        /// <summary>
        /// ItemSize, GroupHeaderSize and AutoFitMode are only stored in this stub and each row
        /// takes the height of its own view, whereas Syncfusion's SfListView sizes rows to ItemSize
        /// and group headers to GroupHeaderSize unless AutoFitMode asks it to fit the content.
        /// </summary>
        public double ItemSize { get; set; } = 40;

        public double GroupHeaderSize { get; set; } = 40;

        public Thickness ItemSpacing { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public bool AllowSwiping { get; set; }

        /// <summary>
        /// IsStickyHeader, IsStickyGroupHeader and AllowGroupExpandCollapse are only stored here:
        /// headers scroll with the rows and tapping a group header does not collapse it, as it can
        /// in Syncfusion's SfListView.
        /// </summary>
        public bool IsStickyHeader { get; set; }

        public bool IsStickyGroupHeader { get; set; }

        public bool AllowGroupExpandCollapse { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>The item rows now shown, in order.</summary>
        IEnumerable<ListViewRow> Rows => rows.Children.OfType<ListViewRow>();

        /// <summary>A tap on the row of an item: raises ItemTapped, then selects it when the selection gesture is Tap.</summary>
        public void TapItem(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
            // There is no double-tap entry point in this stub, so with SelectionGesture set to
            // DoubleTap nothing ever selects an item, whereas Syncfusion's SfListView selects on a
            // double tap.
            if (SelectionGesture == TouchGesture.Tap)
                Select(item);
        }

        /// <summary>A long press on the row of an item: selects it when the selection gesture is Hold.</summary>
        public void HoldItem(object item)
        {
            if (SelectionGesture == TouchGesture.Hold)
                Select(item);
        }

        /// <summary>Shows the RightSwipeTemplate beside the row of an item (closing any other swipe).</summary>
        public void SwipeItem(object item)
        {
            if (!AllowSwiping || RightSwipeTemplate == null)
                return;
            ResetSwipe(false);
            var row = Rows.FirstOrDefault(r => ReferenceEquals(r.ItemData, item) || Equals(r.ItemData, item));
            row?.ShowSwipe(CreateView(RightSwipeTemplate, item));
        }

        /// <summary>Closes the open swipe view, if any.</summary>
        public void ResetSwipe(bool animated = true)
        {
            foreach (var row in Rows)
                row.HideSwipe();
        }

        void Select(object item)
        {
            var removed = new List<object>();
            var added = new List<object>();
            bool selected = SelectedItems.Contains(item);
            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Single:
                case SelectionMode.SingleDeselect:
                    if (selected && SelectionMode == SelectionMode.Single && SelectedItems.Count == 1)
                        return;
                    removed.AddRange(SelectedItems);
                    if (!selected)
                        added.Add(item);
                    break;
                case SelectionMode.Multiple:
                    if (selected)
                        removed.Add(item);
                    else
                        added.Add(item);
                    break;
            }
            syncingSelection = true;
            foreach (var r in removed)
                SelectedItems.Remove(r);
            foreach (var a in added)
                SelectedItems.Add(a);
            SelectedItem = added.Count > 0 ? item : SelectedItems.LastOrDefault();
            syncingSelection = false;
            UpdateSelectionMarks();
            // The event arguments are empty in this stub, although added and removed were worked
            // out above; Syncfusion's ItemSelectionChangedEventArgs carries AddedItems and
            // RemovedItems.
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }

        void OnSelectedItemsChanged()
        {
            if (syncingSelection)
                return;
            // A change from outside (usually Clear()) leaves SelectedItem on the last remaining item.
            SelectedItem = SelectedItems.LastOrDefault();
            UpdateSelectionMarks();
        }

        void UpdateSelectionMarks()
        {
            foreach (var row in Rows)
                row.SetSelected(SelectedItems.Contains(row.ItemData), SelectionBackgroundColor);
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = newValue as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
            // A new source gets rows built afresh, so their bindings read the items as they are now.
            rowsByItem.Clear();
            Rebuild();
        }

        /// <summary>A change made on another thread is shown from the main thread, as a renderer would.</summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool invokeRequired;
            try
            {
                invokeRequired = Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // No platform is set up: there is only one thread to think of.
                invokeRequired = false;
            }
            if (invokeRequired)
                Device.BeginInvokeOnMainThread(Rebuild);
            else
                Rebuild();
        }

        void OnDataSourceChanged(object sender, EventArgs e) => Rebuild();

        void OnTemplateChanged()
        {
            rowsByItem.Clear();
            headersByKey.Clear();
            header = null;
            Rebuild();
        }

        /// <summary>Works out the shown views again; rows and headers already built are kept.</summary>
        void Rebuild()
        {
            if (dataSource == null)
                return;
            var views = new List<View>();
            if (HeaderTemplate != null)
                views.Add(header = header ?? CreateView(HeaderTemplate, null, false));

            dataSource.Source = ItemsSource;
            dataSource.Refresh();
            var oldRows = new Dictionary<object, List<ListViewRow>>(rowsByItem, ReferenceComparer.Instance);
            rowsByItem.Clear();
            if (dataSource.GroupDescriptors.Count > 0)
            {
                var oldHeaders = new Dictionary<object, GroupHeaderRow>(headersByKey);
                headersByKey.Clear();
                foreach (var group in dataSource.Groups)
                    AddGroup(group, views, oldRows, oldHeaders);
            }
            else
            {
                foreach (var item in dataSource.DisplayItems)
                    views.Add(TakeRow(item, oldRows));
            }

            var keep = new HashSet<View>(views);
            for (int i = rows.Children.Count - 1; i >= 0; i--)
                if (!keep.Contains(rows.Children[i]))
                    rows.Children.RemoveAt(i);
            for (int i = 0; i < views.Count; i++)
            {
                if (i < rows.Children.Count && rows.Children[i] == views[i])
                    continue;
                if (views[i].Parent == rows)
                    rows.Children.Remove(views[i]);
                rows.Children.Insert(i, views[i]);
            }

            // Items that are gone leave the selection.
            var shown = new HashSet<object>(dataSource.DisplayItems, ReferenceComparer.Instance);
            foreach (var gone in SelectedItems.Where(s => !shown.Contains(s)).ToList())
                SelectedItems.Remove(gone);
            UpdateSelectionMarks();
        }

        void AddGroup(GroupResult group, List<View> views, Dictionary<object, List<ListViewRow>> oldRows, Dictionary<object, GroupHeaderRow> oldHeaders)
        {
            var key = Tuple.Create(group.Level, group.Key ?? NullKey);
            if (!oldHeaders.TryGetValue(key, out var headerRow))
            {
                headerRow = new GroupHeaderRow();
                headerRow.Content = CreateView(GroupHeaderTemplate, group, false) ?? DefaultGroupHeader();
            }
            headerRow.BindingContext = group;
            headersByKey[key] = headerRow;
            views.Add(headerRow);
            if (group.Groups != null)
            {
                foreach (var sub in group.Groups)
                    AddGroup(sub, views, oldRows, oldHeaders);
                return;
            }
            foreach (var item in group.Items)
                views.Add(TakeRow(item, oldRows));
        }

        static View DefaultGroupHeader()
        {
            var label = new Label { FontAttributes = FontAttributes.Bold };
            label.SetBinding(Label.TextProperty, nameof(GroupResult.Key));
            return label;
        }

        ListViewRow TakeRow(object item, Dictionary<object, List<ListViewRow>> oldRows)
        {
            var key = item ?? NullKey;
            ListViewRow row;
            if (oldRows.TryGetValue(key, out var list) && list.Count > 0)
            {
                row = list[0];
                list.RemoveAt(0);
            }
            else
            {
                row = new ListViewRow(this, item) { BindingContext = item };
                row.SetItemView(CreateView(ItemTemplate, item) ?? new Label { Text = item?.ToString() ?? string.Empty });
            }
            row.Margin = ItemSpacing;
            if (!rowsByItem.TryGetValue(key, out var kept))
                rowsByItem[key] = kept = new List<ListViewRow>();
            kept.Add(row);
            return row;
        }

        /// <summary>
        /// Builds a template's view: the View of a ViewCell, or the root View. Returns null when the
        /// template is missing or empty.
        /// </summary>
        View CreateView(DataTemplate template, object context, bool setContext = true)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(context, this);
            if (template == null)
                return null;
            object content;
            try
            {
                content = template.CreateContent();
            }
            catch (InvalidOperationException)
            {
                // An empty <DataTemplate/> has nothing to load.
                return null;
            }
            View view = content as View;
            if (content is ViewCell cell)
            {
                view = cell.View;
                cell.View = null;
            }
            if (view != null && setContext)
                view.BindingContext = context;
            return view;
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    /// <summary>The shown row of one item: the view built from ItemTemplate and, when swiped, the swipe view.</summary>
    public class ListViewRow : ContentView
    {
        readonly StackLayout layout = new StackLayout { Spacing = 0 };
        readonly SfListView listView;
        /// <summary>The view built from RightSwipeTemplate while the row is swiped, else null.</summary>
        View swipeView;

        public ListViewRow(SfListView listView, object itemData)
        {
            this.listView = listView;
            ItemData = itemData;
            Content = layout;
        }

        public object ItemData { get; }

        public void Tap() => listView.TapItem(ItemData);

        public void Hold() => listView.HoldItem(ItemData);

        public void Swipe() => listView.SwipeItem(ItemData);

        internal void SetItemView(View view) => layout.Children.Insert(0, view);

        internal void ShowSwipe(View view)
        {
            if (view == null)
                return;
            swipeView = view;
            layout.Children.Add(view);
        }

        internal void HideSwipe()
        {
            if (swipeView == null)
                return;
            layout.Children.Remove(swipeView);
            swipeView = null;
        }

        internal void SetSelected(bool selected, Color color) => BackgroundColor = selected ? color : Color.Default;
    }

    /// <summary>The header of one group; its BindingContext is the group.</summary>
    public class GroupHeaderRow : ContentView
    {
    }
}
