using System;
using Xamarin.Forms;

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
        TimeSpan _limit;
        int _generation;

        public event EventHandler Timeout;

        public bool IsInitialized { get; private set; }

        public void Initialize(TimeSpan limit)
        {
            _limit = limit;
            IsInitialized = true;
        }

        /// <summary>
        /// Starts the limit again from now; a limit started before is dropped.
        /// </summary>
        public void ResetTimer()
        {
            int generation;
            lock (_lock)
                generation = ++_generation;
            Device.StartTimer(_limit, () =>
            {
                if (generation == _generation)
                    Timeout?.Invoke(this, EventArgs.Empty);
                return false;
            });
        }

        public void StopTimer()
        {
            lock (_lock)
                ++_generation;
        }
    }
}
