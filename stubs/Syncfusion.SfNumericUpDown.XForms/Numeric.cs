// Stand-in for Syncfusion's numeric up-down and numeric text box (Syncfusion.SfNumericUpDown.XForms, Syncfusion.SfNumericTextBox.XForms), which are not served here.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment { Right, Left, Both }

    public class UpDownButtonSettings : BindableObject
    {
        /// <summary>
        /// ButtonHeight and ButtonWidth are only stored in this stub, while Syncfusion sizes the
        /// spin buttons by them.
        /// </summary>
        public double ButtonHeight { get; set; }

        public double ButtonWidth { get; set; }

        public View ButtonView { get; set; }
    }

    /// <summary>
    /// Shared part of the numeric controls: an Entry that shows Value (formatted) and sets Value
    /// from what is typed into it.
    /// </summary>
    public abstract class NumericEntryView : ContentView
    {
        protected readonly Entry entry = new Entry { Keyboard = Keyboard.Numeric };
        bool updating;

        protected NumericEntryView()
        {
            entry.TextChanged += (s, e) => OnTextTyped(e.NewTextValue);
        }

        protected abstract object CurrentValue { get; set; }

        protected abstract int DecimalDigits { get; }

        protected abstract string Format { get; }

        /// <summary>Rounds and limits a number before it becomes the value.</summary>
        protected virtual double Limit(double number) => number;

        protected void ShowValue()
        {
            updating = true;
            double? number = ToNumber(CurrentValue);
            entry.Text = number == null ? string.Empty : number.Value.ToString(string.IsNullOrEmpty(Format) ? "0.##########" : Format, CultureInfo.CurrentCulture);
            updating = false;
        }

        void OnTextTyped(string text)
        {
            if (updating)
                return;
            double? number = ParseText(text);
            if (number == null)
            {
                if (string.IsNullOrWhiteSpace(text))
                    CurrentValue = null;
                return;
            }
            CurrentValue = Limit(Math.Round(number.Value, Math.Max(0, Math.Min(15, DecimalDigits))));
        }

        /// <summary>A number from any value the binding brings: a number or a text such as "12" or "CHF 1'200".</summary>
        protected static double? ToNumber(object value)
        {
            if (value == null)
                return null;
            if (value is string s)
                return ParseText(s);
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }

        static double? ParseText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double plain))
                return plain;
            // Drops currency symbols, group separators and other signs of a formatted number.
            var kept = new string(text.Where(c => char.IsDigit(c) || c == '-' || separator.Contains(c)).ToArray());
            if (double.TryParse(kept, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
                return number;
            return null;
        }
    }

    /// <summary>The Entry with a decrement and an increment button (the ButtonViews, or "-" and "+" labels).</summary>
    public class SfNumericUpDown : NumericEntryView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(
            nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(
            nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue);

        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(
            nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);

        public static readonly BindableProperty MaximumDecimalDigitsProperty = BindableProperty.Create(
            nameof(MaximumDecimalDigits), typeof(int), typeof(SfNumericUpDown), 2,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).ShowValue());

        public static readonly BindableProperty SpinButtonAlignmentProperty = BindableProperty.Create(
            nameof(SpinButtonAlignment), typeof(SpinButtonAlignment), typeof(SfNumericUpDown), SpinButtonAlignment.Right);

        public static readonly BindableProperty TextAlignmentProperty = BindableProperty.Create(
            nameof(TextAlignment), typeof(TextAlignment), typeof(SfNumericUpDown), TextAlignment.Start,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).entry.HorizontalTextAlignment = (TextAlignment)n);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SfNumericUpDown), Color.Default,
            propertyChanged: (b, o, n) => ((SfNumericUpDown)b).entry.TextColor = (Color)n);

        readonly ContentView decrement = new ContentView();
        readonly ContentView increment = new ContentView();
        UpDownButtonSettings decrementSettings;
        UpDownButtonSettings incrementSettings;

        public SfNumericUpDown()
        {
            decrement.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Decrement) });
            increment.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Increment) });
            decrement.Content = new Label { Text = "-" };
            increment.Content = new Label { Text = "+" };
            entry.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The decrement and increment views always sit left and right of the entry in this
            // stub, and SpinButtonAlignment is only stored, unlike Syncfusion, where that
            // alignment places the spin buttons, both on the right by default.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { decrement, entry, increment } };
            ShowValue();
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double StepValue
        {
            get => (double)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

        public int MaximumDecimalDigits
        {
            get => (int)GetValue(MaximumDecimalDigitsProperty);
            set => SetValue(MaximumDecimalDigitsProperty, value);
        }

        public SpinButtonAlignment SpinButtonAlignment
        {
            get => (SpinButtonAlignment)GetValue(SpinButtonAlignmentProperty);
            set => SetValue(SpinButtonAlignmentProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public UpDownButtonSettings DecrementButtonSettings
        {
            get => decrementSettings;
            set
            {
                decrementSettings = value;
                if (value?.ButtonView != null)
                    decrement.Content = value.ButtonView;
            }
        }

        public UpDownButtonSettings IncrementButtonSettings
        {
            get => incrementSettings;
            set
            {
                incrementSettings = value;
                if (value?.ButtonView != null)
                    increment.Content = value.ButtonView;
            }
        }

        /// <summary>A tap on the increment button: Value goes up by StepValue, up to Maximum.</summary>
        public void Increment() => Step(StepValue);

        /// <summary>A tap on the decrement button: Value goes down by StepValue, down to Minimum.</summary>
        public void Decrement() => Step(-StepValue);

        void Step(double delta)
        {
            if (IsEnabled)
                Value = Limit((ToNumber(Value) ?? 0) + delta);
        }

        protected override object CurrentValue
        {
            get => Value;
            set => Value = value;
        }

        protected override int DecimalDigits => MaximumDecimalDigits;

        protected override string Format => null;

        protected override double Limit(double number) => Math.Max(Minimum, Math.Min(Maximum, number));
    }
}

namespace Syncfusion.SfNumericTextBox.XForms
{
    using Syncfusion.SfNumericUpDown.XForms;

    /// <summary>An Entry that shows Value with FormatString and sets Value from what is typed.</summary>
    public class SfNumericTextBox : NumericEntryView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(object), typeof(SfNumericTextBox), 0d, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());

        public static readonly BindableProperty FormatStringProperty = BindableProperty.Create(
            nameof(FormatString), typeof(string), typeof(SfNumericTextBox), null,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());

        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty = BindableProperty.Create(
            nameof(MaximumNumberDecimalDigits), typeof(int), typeof(SfNumericTextBox), 2);

        public SfNumericTextBox()
        {
            entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            Content = entry;
            ShowValue();
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        public int MaximumNumberDecimalDigits
        {
            get => (int)GetValue(MaximumNumberDecimalDigitsProperty);
            set => SetValue(MaximumNumberDecimalDigitsProperty, value);
        }

        protected override object CurrentValue
        {
            get => Value;
            set => Value = value;
        }

        protected override int DecimalDigits => MaximumNumberDecimalDigits;

        protected override string Format => FormatString;
    }
}
