// Stand-in for Syncfusion's tab view and accordion (Syncfusion.XForms.TabView, Syncfusion.XForms.Accordion), which are not served here.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SfTabItem : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(SfTabItem), null);

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(SfTabItem), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    /// <summary>A row of tab titles (tap one to select it) above the Content of the selected item.</summary>
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfTabView)b).Arrange());

        readonly StackLayout titles = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly ContentView selected = new ContentView();

        public SfTabView()
        {
            Items = new ObservableCollection<SfTabItem>();
            Items.CollectionChanged += (s, e) => Arrange();
            Content = new StackLayout { Children = { titles, selected } };
        }

        public ObservableCollection<SfTabItem> Items { get; }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        void Arrange()
        {
            titles.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                var title = new Label { Text = Items[i].Title, FontAttributes = i == SelectedIndex ? FontAttributes.Bold : FontAttributes.None };
                title.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = index) });
                titles.Children.Add(title);
            }
            selected.Content = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Content : null;
        }
    }
}

namespace Syncfusion.XForms.Accordion
{
    public class AccordionItem : BindableObject
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content), typeof(View), typeof(AccordionItem), null);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    /// <summary>Shows each item's Content.</summary>
    public class SfAccordion : ContentView
    {
        readonly StackLayout layout = new StackLayout { Spacing = 0 };

        public SfAccordion()
        {
            Items = new ObservableCollection<AccordionItem>();
            Items.CollectionChanged += OnItemsChanged;
            Content = layout;
        }

        public ObservableCollection<AccordionItem> Items { get; }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (AccordionItem item in e.NewItems ?? new AccordionItem[0])
                item.PropertyChanged += (s, a) => Arrange();
            Arrange();
        }

        /// <summary>
        /// Every item's Content is always shown, with no header. The real accordion shows each
        /// item's Header and expands or collapses its Content.
        /// </summary>
        void Arrange()
        {
            layout.Children.Clear();
            foreach (var item in Items)
                if (item.Content != null)
                    layout.Children.Add(item.Content);
        }
    }
}
