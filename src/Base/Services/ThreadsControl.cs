using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Runs work on the UI thread. The id of the UI thread is taken from the App constructor.
    /// </summary>
    public static class ThreadsControl
    {
        private static int MainThreadId = -1;

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }

        public static bool IsOnMainThread
        {
            get { return Environment.CurrentManagedThreadId == MainThreadId; }
        }

        /// <summary>
        /// Runs the action inline on the UI thread, otherwise queues it there.
        /// </summary>
        public static void EnsureUIThread(Action action)
        {
            if (IsOnMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Completes only after the function's task has completed on the UI thread.
        /// </summary>
        public static Task EnsureUIThreadAsync(Func<Task> func)
        {
            if (IsOnMainThread)
                return func();

            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await func();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }
    }
}
