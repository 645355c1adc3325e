// Stands in for the Android main (UI) thread and its Looper: one thread that runs every posted
// piece of work in order, installed as the SynchronizationContext so awaits return to it. It also
// tells when the phone has gone quiet (nothing queued, no web request under way, no short timer
// about to fire) so the text screen and the tests can look at a settled screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<Exception> errors = new List<Exception>();
        readonly Thread thread;
        int running;            // work items executing now (more than one when nested pumping)
        long lastWorkTicks;     // Stopwatch ticks when work last ran or was queued
        int pendingShortTimers; // Device.StartTimer callbacks due soon that have not fired yet
        int pendingOperations;  // async void methods (event handlers) started on the loop and not finished

        /// <summary>
        /// While async handlers are still running (awaiting a delay, say), the phone must stay quiet
        /// this long to count as idle, unless it is waiting for the user (WaitingForUser).
        /// </summary>
        public TimeSpan BusySettle { get; set; } = TimeSpan.FromMilliseconds(400);

        /// <summary>True while the phone shows something that waits for the user (an open dialog).</summary>
        public Func<bool> WaitingForUser { get; set; } = () => false;

        /// <summary>Called on the loop thread each time the queue has run empty.</summary>
        public event Action Drained;

        /// <summary>Called (on the loop thread) with each exception that escaped a work item.</summary>
        public event Action<Exception> Error;

        public MainLoop()
        {
            thread = new Thread(ThreadMain) { IsBackground = true, Name = "Android main thread" };
            lastWorkTicks = Stopwatch.GetTimestamp();
            thread.Start();
        }

        public Thread Thread => thread;

        public bool IsLoopThread => Thread.CurrentThread == thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                lastWorkTicks = Stopwatch.GetTimestamp();
                Monitor.PulseAll(gate);
            }
        }

        public void Post(Action action) => Post(_ => action(), null);

        public override void OperationStarted()
        {
            lock (gate)
                pendingOperations++;
        }

        public override void OperationCompleted()
        {
            lock (gate)
            {
                pendingOperations--;
                lastWorkTicks = Stopwatch.GetTimestamp();
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>How long Send waits for the loop thread before taking it as blocked (an ANR on a phone).</summary>
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>Runs the callback on the loop thread and waits for it; exceptions come back to the caller.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread)
            {
                d(state);
                return;
            }
            Exception failure = null;
            var done = new ManualResetEventSlim();
            Post(s =>
            {
                try { d(s); }
                catch (Exception ex) { failure = ex; }
                finally { done.Set(); }
            }, state);
            if (!done.Wait(SendTimeout))
                throw new TimeoutException("The app's main thread is blocked: it has not run queued work for " + SendTimeout.TotalSeconds + " s (the phone would say the app is not responding).");
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public void Send(Action action) => Send(_ => action(), null);

        public T Send<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        /// <summary>
        /// Runs an async body on the loop and waits for its task, pumping when called on the loop
        /// thread itself. Throws TimeoutException when the task has not finished in time.
        /// </summary>
        public T Run<T>(Func<Task<T>> body, TimeSpan timeout)
        {
            Task<T> task = null;
            Send(() => task = body());
            if (!PumpUntil(() => task.IsCompleted, timeout))
                throw new TimeoutException($"The work on the main loop did not finish within {timeout.TotalSeconds:0.#} s.");
            return task.GetAwaiter().GetResult();
        }

        public void Run(Func<Task> body, TimeSpan timeout) =>
            Run(async () => { await body(); return true; }, timeout);

        /// <summary>
        /// Waits until the condition holds (checked on the loop thread after work runs); returns
        /// false on timeout. On the loop thread it runs the queued work itself meanwhile.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (IsLoopThread)
                {
                    if (condition())
                        return true;
                    if (sw.Elapsed >= timeout)
                        return false;
                    RunOne(20);
                }
                else
                {
                    if (Send(condition))
                        return true;
                    if (sw.Elapsed >= timeout)
                        return false;
                    lock (gate)
                        Monitor.Wait(gate, 20);
                }
            }
        }

        /// <summary>
        /// Waits until the phone is quiet: nothing queued or running, no web request under way, no
        /// short timer pending, and no new work for the settle time. False on timeout.
        /// </summary>
        public bool WaitIdle(TimeSpan settle, TimeSpan timeout)
        {
            var sw = Stopwatch.StartNew();
            var settleTicks = (long)(settle.TotalSeconds * Stopwatch.Frequency);
            var busySettleTicks = Math.Max(settleTicks, (long)(BusySettle.TotalSeconds * Stopwatch.Frequency));
            int baseline;
            lock (gate)
                baseline = IsLoopThread ? running : 0;
            while (sw.Elapsed < timeout)
            {
                if (IsLoopThread)
                {
                    if (RunOne(0))
                        continue;
                }
                bool quiet;
                bool waitingForUser = WaitingForUser();
                lock (gate)
                {
                    var needed = pendingOperations > 0 && !waitingForUser ? busySettleTicks : settleTicks;
                    quiet = queue.Count == 0
                        && running == baseline
                        && HttpTracker.InFlight == 0
                        && pendingShortTimers == 0
                        && Stopwatch.GetTimestamp() - lastWorkTicks >= needed;
                    if (!quiet && !IsLoopThread)
                        Monitor.Wait(gate, 10);
                }
                if (quiet)
                    return true;
                if (IsLoopThread)
                    Thread.Sleep(5);
            }
            return false;
        }

        /// <summary>Exceptions that escaped work items (a crash on a real phone), oldest first; clears them.</summary>
        public IList<Exception> TakeErrors()
        {
            lock (gate)
            {
                var copy = errors.ToArray();
                errors.Clear();
                return copy;
            }
        }

        internal void ShortTimerScheduled() { lock (gate) pendingShortTimers++; }

        internal void ShortTimerDone()
        {
            lock (gate)
            {
                pendingShortTimers--;
                lastWorkTicks = Stopwatch.GetTimestamp();
                Monitor.PulseAll(gate);
            }
        }

        internal void ResetShortTimers() { lock (gate) pendingShortTimers = 0; }

        /// <summary>Drops every queued piece of work (the app's process was killed).</summary>
        internal void Clear()
        {
            lock (gate)
            {
                queue.Clear();
                errors.Clear();
            }
        }

        /// <summary>Marks activity now (for example a web request just finished).</summary>
        internal void Touch()
        {
            lock (gate)
            {
                lastWorkTicks = Stopwatch.GetTimestamp();
                Monitor.PulseAll(gate);
            }
        }

        void ThreadMain()
        {
            SetSynchronizationContext(this);
            while (true)
                RunOne(Timeout.Infinite);
        }

        /// <summary>Runs one queued item, waiting up to waitMs for one; true if one ran.</summary>
        bool RunOne(int waitMs)
        {
            (SendOrPostCallback callback, object state) item;
            lock (gate)
            {
                if (queue.Count == 0 && waitMs != 0)
                    Monitor.Wait(gate, waitMs);
                if (queue.Count == 0)
                    return false;
                item = queue.Dequeue();
                running++;
            }
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                item.callback(item.state);
            }
            catch (Exception ex)
            {
                lock (gate)
                    errors.Add(ex);
                try { Error?.Invoke(ex); } catch { }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
            bool drained;
            lock (gate)
            {
                running--;
                lastWorkTicks = Stopwatch.GetTimestamp();
                drained = queue.Count == 0;
                Monitor.PulseAll(gate);
            }
            if (drained)
            {
                try { Drained?.Invoke(); }
                catch (Exception ex)
                {
                    lock (gate)
                        errors.Add(ex);
                    try { Error?.Invoke(ex); } catch { }
                }
            }
            return true;
        }
    }
}
