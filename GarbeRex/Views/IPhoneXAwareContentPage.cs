using Xamarin.Forms;

namespace GarbeRex.Views
{
    	/// <summary>
	/// Shared base class for all pages that are displayed
	/// The layout may be adpated to special device layouts.
	/// Ensures that content is not hidden by Notch!
	/// </summary>
	public class IPhoneXAwareContentPage : OrientationAwareContentPage
	{
		/// <summary>
		/// Container that contains the iPhoneX aware pages content
		/// </summary>
		/// <value>The container.</value>
		protected Layout Container
		{
			get
			{
				return _container;
			}
			set
			{
				_container = value;
				// Setting the container applies the current orientation at once, since no rotation
				// may follow.
				AdaptContainer(GetOrientation());
			}
		}

		Layout _container;


		/// <summary>
		/// Called when the device orientation is changed.
		/// Calls the AdaptContainer method.
		/// </summary>
		/// <param name="orientation">New Device Orientation</param>
		protected override void OnOrientationChange(DeviceOrientation orientation)
		{
			AdaptContainer(orientation);
		}

		/// <summary>
		/// Adapts the container according to the orientation.
		/// </summary>
		/// <param name="orientation">Orientation.</param>
		void AdaptContainer(DeviceOrientation orientation)
		{
			if (Container == null)
				return;

			// Reset first so a page leaving landscape or a device without a notch keeps no padding
			// from an earlier orientation.
			Container.Padding = new Thickness(0);

			if (App.PhoneFeatureService.HasTopNotch())
			{
				switch (orientation)
				{

					// Upside down keeps the zero padding set above.
					case DeviceOrientation.PortraitUpsideDown:
						break;

					case DeviceOrientation.Unknown:
					case DeviceOrientation.Portrait:
						Container.Padding = new Thickness(0, 0, 0, 10);
						break;

					case DeviceOrientation.LandscapeLeft:
						// Thickness is left, top, right, bottom, so the 33 units clear the side
						// that the notch is on.
						Container.Padding = new Thickness(33, 0, 0, 15);
						break;

					case DeviceOrientation.LandscapeRight:
						Container.Padding = new Thickness(0, 0, 33, 15);
						break;
				}
			}
		}
	}
}
