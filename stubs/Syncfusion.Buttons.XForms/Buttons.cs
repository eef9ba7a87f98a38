// Stand-in for Syncfusion's buttons (Syncfusion.Buttons.XForms), which is not served here.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum VisualType { Default, Cupertino, Material }

    /// <summary>A Xamarin.Forms Button: Clicked, Command (with CanExecute driving IsEnabled), Text and TextColor come from it.</summary>
    public class SfButton : Button
    {
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));

        public static readonly BindableProperty ShowIconProperty = BindableProperty.Create(
            nameof(ShowIcon), typeof(bool), typeof(SfButton), false);

        public new Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);
            set => SetValue(ShowIconProperty, value);
        }

        /// <summary>A tap by the user: raises Clicked and runs Command.</summary>
        public void Tap()
        {
            if (IsEnabled)
                ((IButtonController)this).SendClicked();
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked) { IsChecked = isChecked; }

        public bool? IsChecked { get; }
    }

    /// <summary>Shows its Text; checking it unchecks the other buttons of its SfRadioGroup.</summary>
    public class SfRadioButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SfRadioButton), null);

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfRadioButton)b).OnCheckedChanged((bool?)n));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        readonly Label label = new Label();

        public SfRadioButton()
        {
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            Content = label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)(int)label.LineBreakMode;
            set => label.LineBreakMode = (Xamarin.Forms.LineBreakMode)(int)value;
        }

        /// <summary>Raised for every change of IsChecked, also when the group unchecks this button.</summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>A tap by the user: checks the button.</summary>
        public void Tap()
        {
            if (IsEnabled)
                IsChecked = true;
        }

        void OnCheckedChanged(bool? isChecked)
        {
            if (isChecked == true && Parent is SfRadioGroup group)
                foreach (var other in group.Children.OfType<SfRadioButton>().Where(r => r != this && r.IsChecked == true).ToList())
                    other.IsChecked = false;
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }
    }

    /// <summary>A vertical stack whose SfRadioButton children are mutually exclusive.</summary>
    public class SfRadioGroup : StackLayout
    {
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index, object value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }

        public object Value { get; }
    }

    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
            nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    /// <summary>One Label per item of ItemsSource in a row; tapping one selects it (shown bold).</summary>
    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(
            nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty = BindableProperty.Create(
            nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfSegmentedControl), null,
            defaultValueCreator: b => new SelectionIndicatorSettings());

        readonly StackLayout segments = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfSegmentedControl()
        {
            Content = segments;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        public double SegmentHeight { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void BuildSegments()
        {
            segments.Children.Clear();
            int index = 0;
            foreach (var item in ItemsSource ?? new object[0])
            {
                int i = index++;
                var label = new Label { Text = item?.ToString() };
                label.SetBinding(Label.TextColorProperty, new Binding(nameof(FontColor), source: this));
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = i) });
                segments.Children.Add(label);
            }
            MarkSelected();
        }

        /// <summary>
        /// The selected segment is only shown in bold here. The real control draws a selection
        /// indicator in SelectionIndicatorSettings.Color, a border in BorderColor and segments
        /// SegmentHeight tall, but this stub stores those values and draws none of them.
        /// </summary>
        void MarkSelected()
        {
            for (int i = 0; i < segments.Children.Count; i++)
                ((Label)segments.Children[i]).FontAttributes = i == SelectedIndex ? FontAttributes.Bold : FontAttributes.None;
        }

        void OnSelectedIndexChanged(int index)
        {
            MarkSelected();
            var value = index >= 0 ? ItemsSource?.Cast<object>().ElementAtOrDefault(index) : null;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(index, value));
        }
    }

    public class OnState { }

    public class OffState { }

    public class IndeterminateState { }

    public abstract class SwitchSettings
    {
        public Color ThumbColor { get; set; }

        public Color ThumbBorderColor { get; set; }

        public Color TrackColor { get; set; }

        public Color TrackBorderColor { get; set; }
    }

    /// <summary>The colours of a switch in the state TState (OnState, OffState or IndeterminateState).</summary>
    public class DefaultSwitchSettings<TState> : SwitchSettings
    {
    }

    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool? newValue) { NewValue = newValue; }

        public bool? NewValue { get; }
    }

    /// <summary>
    /// Holds IsOn (null is the indeterminate state, allowed with AllowIndeterminateState) and raises
    /// StateChanged when it changes. It goes to the visual state "On", "Off" or "Indeterminate".
    /// </summary>
    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(
            nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
            coerceValue: (b, v) => v == null && !((SfSwitch)b).AllowIndeterminateState ? false : v,
            propertyChanged: (b, o, n) => ((SfSwitch)b).OnIsOnChanged((bool?)n));

        /// <summary>
        /// The thumb and track colours in SwitchSettings are stored but never applied in this stub,
        /// unlike the real switch, which paints its thumb and track with them for each state.
        /// </summary>
        public static readonly BindableProperty SwitchSettingsProperty = BindableProperty.Create(
            nameof(SwitchSettings), typeof(SwitchSettings), typeof(SfSwitch), null);

        public bool? IsOn
        {
            get => (bool?)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public SwitchSettings SwitchSettings
        {
            get => (SwitchSettings)GetValue(SwitchSettingsProperty);
            set => SetValue(SwitchSettingsProperty, value);
        }

        public bool AllowIndeterminateState { get; set; }

        public VisualType VisualType { get; set; }

        /// <summary>
        /// IsBusy changes nothing in this stub, while the real switch shows a busy indicator when
        /// it is true.
        /// </summary>
        public bool IsBusy { get; set; }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        /// <summary>A tap by the user: off or undecided turns on, on turns off.</summary>
        public void Toggle()
        {
            if (IsEnabled)
                IsOn = IsOn != true;
        }

        protected override void ChangeVisualState()
        {
            base.ChangeVisualState();
            VisualStateManager.GoToState(this, IsOn == null ? "Indeterminate" : IsOn.Value ? "On" : "Off");
        }

        void OnIsOnChanged(bool? isOn)
        {
            ChangeVisualState();
            StateChanged?.Invoke(this, new SwitchStateChangedEventArgs(isOn));
        }
    }
}
