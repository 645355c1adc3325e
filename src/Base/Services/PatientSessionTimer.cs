using System;
using System.Threading;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// The inactivity limit of the patient profile pages: Timeout is raised, on the main thread,
    /// once the limit passes without a ResetTimer. ResetTimer and StopTimer may be called from
    /// any thread.
    /// </summary>
    public class PatientSessionTimer
    {
        readonly object _lock = new object();
        Timer _timer;
        TimeSpan _limit;

        public event EventHandler Timeout;

        public bool IsInitialized { get; private set; }

        public void Initialize(TimeSpan limit)
        {
            lock (_lock)
            {
                _limit = limit;
                _timer = new Timer(OnElapsed, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Starts the limit again from now.
        /// </summary>
        public void ResetTimer()
        {
            lock (_lock)
            {
                _timer?.Change(_limit, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        public void StopTimer()
        {
            lock (_lock)
            {
                _timer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
        }

        void OnElapsed(object state)
        {
            ThreadsControl.EnsureUIThread(() => Timeout?.Invoke(this, EventArgs.Empty));
        }
    }
}
