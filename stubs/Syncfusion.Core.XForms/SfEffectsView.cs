// Stand-in for Syncfusion's effects view (in Syncfusion.Core.XForms), which is not served here.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.EffectsView
{
    public enum SfEffects { None, Highlight, Ripple, Scale, Selection, Rotation }

    /// <summary>A ContentView whose touch effects are not drawn; a tap ends its animation at once.</summary>
    public class SfEffectsView : ContentView
    {
        public static readonly BindableProperty TouchDownEffectsProperty = BindableProperty.Create(
            nameof(TouchDownEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.Ripple);

        public static readonly BindableProperty TouchUpEffectsProperty = BindableProperty.Create(
            nameof(TouchUpEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.None);

        public SfEffects TouchDownEffects
        {
            get => (SfEffects)GetValue(TouchDownEffectsProperty);
            set => SetValue(TouchDownEffectsProperty, value);
        }

        public SfEffects TouchUpEffects
        {
            get => (SfEffects)GetValue(TouchUpEffectsProperty);
            set => SetValue(TouchUpEffectsProperty, value);
        }

        /// <summary>Raised once per tap, when the touch effect has run.</summary>
        public event EventHandler AnimationCompleted;

        /// <summary>A tap by the user on this view.</summary>
        public void Tap()
        {
            if (IsEnabled)
                AnimationCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
