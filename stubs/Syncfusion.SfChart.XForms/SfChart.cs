// Stand-in for Syncfusion's chart (Syncfusion.SfChart.XForms), which is not served here.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ZoomMode { X, Y, XY }

    public enum LabelPlacement { OnTicks, BetweenTicks }

    public enum ChartLegendOverflowMode { Wrap, Scroll }

    public enum LegendPlacement { Top, Bottom, Left, Right }

    public enum DoughnutCapStyle { BothFlat, BothCurve, StartCurve, EndCurve }

    public abstract class ChartBehavior : BindableObject
    {
    }

    /// <summary>
    /// Nothing here handles pinch or pan gestures, so this behaviour only stores its ZoomMode,
    /// whereas in Syncfusion's chart adding it lets the user zoom and pan along the chosen axes.
    /// </summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        public double Duration { get; set; }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public abstract class ChartAxis : BindableObject
    {
        public ChartAxisTitle Title { get; set; }
    }

    public class CategoryAxis : ChartAxis
    {
        public LabelPlacement LabelPlacement { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public double? Interval { get; set; }
    }

    public class LogarithmicAxis : ChartAxis
    {
    }

    public class ChartLegend : BindableObject
    {
        public ChartLegendOverflowMode OverflowMode { get; set; }

        public LegendPlacement DockPosition { get; set; }
    }

    public class ChartDataMarker : BindableObject
    {
    }

    /// <summary>One point of a series: the X value and the Y value read through the binding paths.</summary>
    public class ChartDataPoint
    {
        public ChartDataPoint(object item, object x, double y)
        {
            Item = item;
            XValue = x;
            YValue = y;
        }

        public object Item { get; }

        public object XValue { get; }

        public double YValue { get; }
    }

    /// <summary>A series holds its items; DataPoints reads them through XBindingPath and YBindingPath.</summary>
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// EnableTooltip and TooltipTemplate are only stored in this stub and no tooltip is ever
        /// shown, whereas Syncfusion's chart shows one for a tapped point when EnableTooltip is
        /// true.
        /// </summary>
        public bool EnableTooltip { get; set; }

        /// <summary>Its BindingContext is the data item under the tooltip.</summary>
        public DataTemplate TooltipTemplate { get; set; }

        public IList<ChartDataPoint> DataPoints
        {
            get
            {
                var points = new List<ChartDataPoint>();
                foreach (var item in ItemsSource ?? new object[0])
                {
                    object y = Read(item, YBindingPath);
                    double yValue = y == null ? double.NaN : System.Convert.ToDouble(y, CultureInfo.InvariantCulture);
                    points.Add(new ChartDataPoint(item, Read(item, XBindingPath), yValue));
                }
                return points;
            }
        }

        static object Read(object item, string path)
        {
            if (item == null || string.IsNullOrEmpty(path))
                return item;
            return item.GetType().GetRuntimeProperty(path)?.GetValue(item);
        }
    }

    public class StackingColumnSeries : ChartSeries
    {
        public ChartDataMarker DataMarker { get; set; }
    }

    public class DoughnutSeries : ChartSeries
    {
        public double StartAngle { get; set; }

        public double EndAngle { get; set; } = 360;

        public double MaximumValue { get; set; } = double.NaN;

        public bool IsStackedDoughnut { get; set; }

        public DoughnutCapStyle CapStyle { get; set; }

        public double Spacing { get; set; }

        public double CircularCoefficient { get; set; } = 1;
    }

    /// <summary>Holds its axes, series and behaviours; the series share the chart's BindingContext. Nothing is drawn.</summary>
    public class SfChart : View
    {
        public SfChart()
        {
            Series = new ObservableCollection<ChartSeries>();
            Series.CollectionChanged += OnSeriesChanged;
            ChartBehaviors = new ObservableCollection<ChartBehavior>();
        }

        public ObservableCollection<ChartSeries> Series { get; }

        public ObservableCollection<ChartBehavior> ChartBehaviors { get; }

        public ChartAxis PrimaryAxis { get; set; }

        public ChartAxis SecondaryAxis { get; set; }

        public ChartLegend Legend { get; set; }

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChartSeries series in e.NewItems ?? new ChartSeries[0])
                SetInheritedBindingContext(series, BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }
    }
}
