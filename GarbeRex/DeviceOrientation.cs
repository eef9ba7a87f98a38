/*
 * Lists the device orientations and declares a service contract for reading the current
 * orientation and the screen width and height.
 */
namespace GarbeRex
{
    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    public interface IDeviceOrientation
    {
        DeviceOrientation GetOrientation();

        bool IsPortrait();

        bool IsLandscape();

        double GetWidth();

        double GetHeight();
    }
}
