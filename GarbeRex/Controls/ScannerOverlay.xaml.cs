/*
 * Shows a feedback panel that turns scanned barcodes into attendance confirmations and colored
 * result messages. Barcodes arrive through the public Barcode_Read method or, when the phone
 * feature service enables an external scanner, through an added text entry whose text is submitted
 * once typing settles. A repeating 500 ms timer drives both paths: it restores the default prompt
 * after resetFeedbackTime and submits the entry text after externalEntryTime. Barcode_Read sets
 * resetFeedbackTime from the outcome, so each result stays on screen for a set time. Cancel and
 * torch taps are passed on through two events.
 */
using RenveVan;
using RenveVan.Data;
using RenveVan.ViewModels.Events;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Localization;

namespace GarbeRex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerOverlay : ContentView
    {
        public CalendarEvent CalendarEvent { get; set; }
        /// <summary>
        /// MinValue makes the constructor's first ResetFeedback call draw the default prompt at
        /// once; MaxValue means no reset is pending.
        /// </summary>
        private DateTime resetFeedbackTime = DateTime.MinValue;

        /// <summary>
        /// MaxValue means no external input is waiting to be submitted.
        /// </summary>
        private DateTime externalEntryTime = DateTime.MaxValue;

        public ScannerOverlay()
        {
            InitializeComponent();

            ResetFeedback();
            var entry = new Entry();
            var enableExternalScanner = App.PhoneFeatureService.EnableExternalScanner;
            if (enableExternalScanner)
            {
                entry.TextChanged += (sender, e) =>
                {
                    if (IsPossibleValidBarcode(e.NewTextValue))
                    {
                        // Every change that keeps the text valid pushes the deadline out, so
                        // submission happens 1.5 s after the last change: a last keystroke at
                        // 10:00:00.4 gives 10:00:01.9, picked up by the first timer tick at or
                        // after that.
                        externalEntryTime = DateTime.Now.AddMilliseconds(1500);
                    }
                };

                container.Children.Add(entry, 0, 1);

                // Runs once, because it returns false, and moves focus to the entry so that
                // keystrokes from the scanner land there.
                Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
                {
                    entry.Focus();

                    return false;
                });
            }

            // If no frames have been read after 0.5s, reset feedback
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                ResetFeedback();

                if (enableExternalScanner && DateTime.Now >= externalEntryTime)
                {
                    var scanResult = entry.Text;
                    entry.Text = "";
                    entry.Focus();
                    // Clearing the deadline stops later ticks from resubmitting, and the empty
                    // text set above fails the validity check, so it does not start a new
                    // deadline.
                    externalEntryTime = DateTime.MaxValue;
                    Barcode_Read(scanResult);
                }

                // Returning true keeps the timer repeating for as long as the timer runs.
                return true;
            });
        }

        private void ResetFeedback()
        {
            // A result that is still within its display time is left on screen.
            if (DateTime.Now < resetFeedbackTime)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                uxFeedback.BackgroundColor = Color.White;
                uxFeedback.Children.Clear();
                uxFeedback.Children.Add(new Label()
                {
                    Text = "Scanner.Message.Default".Translate(),
                    FontSize = 24,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
            });

            // MaxValue stops every later tick from redrawing the prompt until Barcode_Read
            // schedules a new reset.
            resetFeedbackTime = DateTime.MaxValue;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            ButtonCancelClicked?.Invoke(sender, e);
        }

        private void Torch_Clicked(object sender, EventArgs e)
        {
            ButtonTorchClicked?.Invoke(sender, e);
        }

        public void Barcode_Read(string barcode)
        {
            // Reads that are too short or lack the prefix are dropped and show no feedback.
            if (!IsPossibleValidBarcode(barcode))
            {
                return;
            }
            var viewModel = new CalendarViewModel(App.PhoneFeatureService, App.Service);
            // Confirmation runs on the calling thread, and only the display update is sent to the
            // main thread.
            var response = viewModel.ConfirmAttendance(barcode, CalendarEvent);
            var message = string.Empty;

            Device.BeginInvokeOnMainThread(() =>
            {
                uxFeedback.Children.Clear();

                // Make styling large when success
                var fontSize = 24;

                // Composite message string
                if (response.Member != null)
                {
                    if (!string.IsNullOrEmpty(response.Member.LionsFunctionCode))
                    {
                        message += response.Member.LionsFunctionCode + " ";
                    }

                    message += response.Member.FullName + "\n—\n";
                }

                Color backgroundColor;

                // A success with no message shows green for 3 s, a success with a message shows
                // amber for 6 s, and a failure shows red for 8 s with a vibration.
                if (response.Success)
                {
                    if (string.IsNullOrEmpty(response.Message))
                    {
                        message += "Scanner.Message.Success".Translate();
                        backgroundColor = Color.FromHex("#41ad49");
                        resetFeedbackTime = DateTime.Now.AddSeconds(3);
                    }
                    else
                    {
                        message += response.Message;
                        backgroundColor = Color.FromHex("#ebae2c");
                        resetFeedbackTime = DateTime.Now.AddSeconds(6);
                    }

                    fontSize = 36;

                    App.PhoneFeatureService.PlaySystemSound(true);
                }
                else
                {
                    App.PhoneFeatureService.Vibrate();

                    backgroundColor = Color.FromHex("#cf1f25");
                    message += response.Message;
                    resetFeedbackTime = DateTime.Now.AddSeconds(8);
                }

                uxFeedback.BackgroundColor = backgroundColor;

                uxFeedback.Children.Add(new Label()
                {
                    Text = message,
                    FontSize = fontSize,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
            });
        }

        // Checks the length and prefix of an incoming barcode string to ignore possibly invalid barcodes
        private bool IsPossibleValidBarcode(string barcode)
        {
            return barcode.Length > 40 && barcode.StartsWith("LB-", StringComparison.InvariantCulture);
        }

        public event EventHandler<EventArgs> ButtonCancelClicked;

        public event EventHandler<EventArgs> ButtonTorchClicked;
    }
}
