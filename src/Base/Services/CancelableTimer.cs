using System;
using System.Threading;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Calls the callback once, interval seconds after StartTimer, on the UI thread, unless
    /// Cancel comes first. Each StartTimer starts a new wait and drops the one before.
    /// </summary>
    public class CancelableTimer<T>
    {
        private readonly TimeSpan Interval;
        private readonly Func<T> Callback;
        private CancellationTokenSource Cancellation;

        public CancelableTimer(int interval, Func<T> callback)
        {
            Interval = TimeSpan.FromSeconds(interval);
            Callback = callback;
        }

        public void StartTimer()
        {
            Cancellation?.Cancel();
            var cancellation = Cancellation = new CancellationTokenSource();
            Device.StartTimer(Interval, () =>
            {
                if (!cancellation.IsCancellationRequested)
                    Callback();
                return false;
            });
        }

        public void Cancel()
        {
            Cancellation?.Cancel();
        }
    }
}
