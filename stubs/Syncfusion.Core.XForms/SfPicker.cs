// Stand-in for Syncfusion's picker (Syncfusion.SfPicker.XForms), which is not served here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public class PickerSelectionChangedEventArgs : EventArgs
    {
        public PickerSelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    /// <summary>
    /// Picks one value per column. ItemsSource is one column of values, or a list of columns when
    /// each of its items is itself a list; SelectedItem is then a collection with one value per
    /// column. The content is a Label showing the selection.
    /// </summary>
    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(object), typeof(SfPicker), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnSelectedItemChanged(o, n));

        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(
            nameof(ShowHeader), typeof(bool), typeof(SfPicker), true);

        public static readonly BindableProperty ShowColumnHeaderProperty = BindableProperty.Create(
            nameof(ShowColumnHeader), typeof(bool), typeof(SfPicker), false);

        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(
            nameof(ShowFooter), typeof(bool), typeof(SfPicker), false);

        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(
            nameof(HeaderText), typeof(string), typeof(SfPicker), null);

        /// <summary>
        /// The content is only a Label with the selected values. ShowHeader, ShowColumnHeader,
        /// ShowFooter and HeaderText are stored but never shown, unlike the real picker, which
        /// draws its header, column headers and footer from them.
        /// </summary>
        readonly Label selectionLabel = new Label();

        public SfPicker()
        {
            Content = selectionLabel;
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        public bool ShowColumnHeader
        {
            get => (bool)GetValue(ShowColumnHeaderProperty);
            set => SetValue(ShowColumnHeaderProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public event EventHandler<PickerSelectionChangedEventArgs> SelectionChanged;

        /// <summary>The values of each column (a single column when ItemsSource is not a list of lists).</summary>
        public IList<IList<object>> Columns => IsMultiColumn
            ? ((IEnumerable)ItemsSource).Cast<object>().Select(c => (IList<object>)((IEnumerable)c).Cast<object>().ToList()).ToList()
            : new List<IList<object>> { (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>() };

        bool IsMultiColumn
        {
            get
            {
                var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList();
                return items != null && items.Count > 0 && items.All(i => i is IEnumerable && !(i is string));
            }
        }

        /// <summary>A choice by the user: selects value in the given column, the other columns keep theirs.</summary>
        public void Select(int column, object value)
        {
            if (!IsMultiColumn)
            {
                SelectedItem = value;
                return;
            }
            var columns = Columns;
            var current = (SelectedItem as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            var selection = new ObservableCollection<object>();
            for (int i = 0; i < columns.Count; i++)
                selection.Add(i == column ? value : i < current.Count ? current[i] : columns[i].FirstOrDefault());
            SelectedItem = selection;
        }

        void OnSelectedItemChanged(object oldValue, object newValue)
        {
            selectionLabel.Text = newValue is IEnumerable values && !(newValue is string)
                ? string.Join(" ", values.Cast<object>())
                : newValue?.ToString();
            SelectionChanged?.Invoke(this, new PickerSelectionChangedEventArgs(oldValue, newValue));
        }
    }
}
