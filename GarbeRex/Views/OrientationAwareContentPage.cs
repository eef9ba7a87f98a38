/*
 * Tracks orientation on each layout pass and, when it differs from the last stored value, calls
 * the overridable hook and broadcasts "ORIENTATION_CHANGED" on MessagingCenter.
 */
using Xamarin.Forms;

namespace GarbeRex.Views
{
    public abstract class OrientationAwareContentPage : ContentPage
    {
        DeviceOrientation _orientation = DeviceOrientation.Unknown;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A zero or negative size maps to Unknown without querying the dependency service.
            var orientation = (width > 0 && height > 0 ? GetOrientation() : DeviceOrientation.Unknown);
            if (orientation != _orientation)
            {
                OnOrientationChange(orientation);
                MessagingCenter.Send<ContentPage>(this, "ORIENTATION_CHANGED");
                // The stored value is updated only after both notifications, so inside
                // OnOrientationChange the field still holds the previous orientation.
                _orientation = orientation;
            }
        }

        protected DeviceOrientation GetOrientation()
        {
            return DependencyService.Get<IDeviceOrientation>().GetOrientation();
        }

        protected virtual void OnOrientationChange(DeviceOrientation orientation)
        {
        }
    }
}
