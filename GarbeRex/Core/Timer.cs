/*
 * Runs a callback repeatedly on the Xamarin.Forms device timer until stopped. Start and Stop share
 * one cancellation source: each Start schedules its own recurring timer bound to the current
 * source, and Stop swaps in a fresh one and cancels the old. Every timer started before that Stop
 * ends at its next tick, and Start can be called again afterwards.
 */
using System.Threading;
using System;
using Xamarin.Forms;

namespace GarbeRex.Core
{
    public class Timer
    {
        private readonly TimeSpan interval;
        private readonly Action callback;
        private CancellationTokenSource cancellation;

        public Timer(TimeSpan interval, Action callback)
        {
            this.interval = interval;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            CancellationTokenSource cts = this.cancellation; // safe copy
            // Returning false ends this recurring Device timer and returning true schedules the
            // next tick, so a cancelled run skips the callback and ends.
            Device.StartTimer(this.interval, () => {
                if (cts.IsCancellationRequested) return false;
                this.callback.Invoke();
                return true;
            });
        }

        public void Stop()
        {
            // The swap is atomic, so a later Start binds to the new, uncancelled source.
            Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
        }
    }
}
