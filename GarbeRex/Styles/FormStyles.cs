/*
 * Computes padding and margin Thickness values for lists, list items and headers from platform,
 * idiom and device orientation. The private GenericUIPadding picks the horizontal inset and the
 * public members pass it vertical values. The overloads without an orientation, and the XAML
 * properties, read the orientation through the IDeviceOrientation dependency service on every
 * call.
 */
using Xamarin.Forms;

namespace GarbeRex.Styles
{
    public static class FormStyles
    {
        public static double TextFontSize { get { return 12.0; } }
        public static double DetailFontSize { get { return 15.0; } }
        public static double HorizontalCellPadding { get { return 4.0; } }
        public static double VerticalListPadding { get { return 4.0; } }

        private static Thickness GenericUIPadding(DeviceOrientation orientation, double topPadding, double bottomPadding)
        {
            // Off iOS the inset is 16 - 4 = 12 on both sides.
            double horizontalPadding = 16.0 - HorizontalCellPadding;
            var landscape = orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iPhone X or higher has different lengths for portrait/landscape orientations,
                // taken into account in native layer. Thus, needs to be adapted.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // Example: an iOS tablet in landscape gets 176 - 4 = 172, and in portrait 48 -
                    // 4 = 44; the cell padding is taken off so that the total matches the target
                    // width.
                    horizontalPadding = (landscape ? 176 : 48) - HorizontalCellPadding;
                }
                else
                {
                    horizontalPadding = 15.0 - HorizontalCellPadding;
                }
            }

            return new Thickness(horizontalPadding, topPadding, horizontalPadding, bottomPadding);
        }

        private static Thickness GenericUIPadding(DeviceOrientation orientation, double verticalPadding)
        {
            return GenericUIPadding(orientation, verticalPadding, verticalPadding);
        }

        public static Thickness ListViewPadding(DeviceOrientation orientation)
        {
            double padding = 0.0;
            var landscape = orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight;

            // Only iOS tablets get a list inset; everywhere else it is 0, e.g. 176 for a landscape
            // tablet.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                padding = landscape ? 176 : 48;
            }

            // The two-argument Thickness sets left and right to the padding, and top and bottom to
            // 0.
            return new Thickness(padding, 0.0);
        }

        public static Thickness ListItemPadding(DeviceOrientation orientation)
        {
            return GenericUIPadding(orientation, VerticalListPadding);
        }

        public static Thickness ListItemPadding()
        {
            return ListItemPadding(DependencyService.Get<IDeviceOrientation>().GetOrientation());
        }

        /// <summary>
        /// On a non-iOS device the margin is (0, 0, 12, 0).
        /// </summary>
        public static Thickness ListItemMargin()
        {
            // Same margin as a table cell: only the right side comes from the list padding.
            return new Thickness(0, 0, ListItemPadding().Right, 0);
        }

        public static Thickness XamlListHeaderPadding
        {
            get
            {
                // Header variant: 10 above and 4 below, with the same horizontal inset as list
                // items.
                return GenericUIPadding(DependencyService.Get<IDeviceOrientation>().GetOrientation(), 10.0, VerticalListPadding);
            }
        }

        public static Thickness XamlListItemPadding
        {
            get
            {
                return ListItemPadding(DependencyService.Get<IDeviceOrientation>().GetOrientation());
            }
        }

        public static Thickness HeaderPadding(DeviceOrientation orientation)
        {
            // Uses 10 on top and bottom, unlike XamlListHeaderPadding, which has 4 below.
            return GenericUIPadding(orientation, 10.0);
        }

        /// <summary>
        /// Evaluated once, when the type is initialized, so a later change to App.ScreenDensity is
        /// not picked up; a density of 2 gives 0.5.
        /// </summary>
        public static double Hairline = 1 / App.ScreenDensity;
    }
}
