// Stand-in for the platform head that starts the app, and for its platform services: scanner, picture picker, orientation.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarbeRex;
using GarbeRex.Controls;
using RenveVan;
using CalendarEvent = RenveVan.Data.CalendarEvent;
using Xamarin.Forms;

namespace Phone
{
    public partial class Host
    {
        /// <summary>What the platform head does at launch, in its order.</summary>
        public static void StartApp()
        {
            App.PhoneFeatureService = new PhoneFeatureService(Current);
            App.ScreenDensity = Device.Info.ScalingFactor;
            DependencyService.RegisterSingleton<IScanner>(new Scanner());
            DependencyService.RegisterSingleton<IPicturePicker>(new PicturePicker());
            DependencyService.RegisterSingleton<IDeviceOrientation>(new PhoneOrientation());
            var app = new App();
            app.LaunchMainPage();
            app.SendStart();
        }

        /// <summary>The camera reads the code on its own thread and hands it to the app's overlay.</summary>
        private partial string Scan(string code)
        {
            var overlay = ((IElementController)CurrentPage(Application.Current.MainPage)).Descendants().OfType<ScannerOverlay>().FirstOrDefault();
            if (overlay == null) return "Phone: no scanner is open.";
            camera = Task.Run(() => overlay.Barcode_Read(code)).ContinueWith(t => { if (t.Exception != null) Loop.Crashed(t.Exception.InnerException); });
            return null;
        }
    }

    /// <summary>The camera scanner: a full-screen page with the app's ScannerOverlay on top.</summary>
    public class Scanner : IScanner
    {
        public void Scan(CalendarEvent calendarEvent = null)
        {
            var overlay = new ScannerOverlay { CalendarEvent = calendarEvent };
            var page = new ContentPage { Title = "Scanner", Content = overlay };
            overlay.ButtonCancelClicked += (sender, e) => page.Navigation.PopModalAsync();
            overlay.ButtonTorchClicked += (sender, e) => Console.WriteLine("Phone: switches the torch");
            Application.Current.MainPage.Navigation.PushModalAsync(page);
        }
    }

    /// <summary>The gallery: the user names a picture file ("file PATH").</summary>
    public class PicturePicker : IPicturePicker
    {
        public async Task<Stream> GetImageStreamAsync()
        {
            var path = await Host.Current.Ask("file", "pick a picture: file <path>, or answer cancel");
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(path)) return File.OpenRead(path);
            Console.WriteLine("Phone: no picture at " + path);
            return null;
        }
    }

    /// <summary>The phone is held upright: 360 x 640.</summary>
    public class PhoneOrientation : IDeviceOrientation
    {
        public DeviceOrientation GetOrientation() => DeviceOrientation.Portrait;
        public bool IsPortrait() => true;
        public bool IsLandscape() => false;
        public double GetWidth() => Device.Info.ScaledScreenSize.Width;
        public double GetHeight() => Device.Info.ScaledScreenSize.Height;
    }
}
