// Stands in for a person holding the phone (no vendor counterpart): the one way the text screen
// loop and the tests read the screen and act on it. Every call may come from any thread; the
// work runs on the phone's main loop, and each action returns once the phone is idle again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DeviceStandIn
{
    /// <summary>An exception escaped the app's code on the main loop: on a phone the app would crash.</summary>
    public sealed class AppCrashedException : AggregateException
    {
        public AppCrashedException(IEnumerable<Exception> errors) : base("The app crashed: " + string.Join("; ", errors.Select(e => e.GetType().Name + ": " + e.Message)), errors)
        {
        }
    }

    public static class Phone
    {
        static readonly List<string> deviceLog = new List<string>();

        /// <summary>How long the phone must stay quiet to count as idle.</summary>
        public static TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(150);

        /// <summary>How long an action may take before it counts as hung.</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>When true (the default), an exception that escaped the app's code is thrown from the next call.</summary>
        public static bool ThrowAppErrors { get; set; } = true;

        /// <summary>A push message arrives: the Android stand-in's push receiver handles the JSON.</summary>
        public static event Action<string> PushReceived;

        /// <summary>A line the phone shows outside the app's pages: "Opened https://…", "Dial …", a notification…</summary>
        public static event Action<string> DeviceShowed;

        /// <summary>Raised on the main loop when Reset wipes the phone, for stand-ins that keep state of their own.</summary>
        public static event Action Resetting;

        /// <summary>More commands for the text screen (verb → handler of the rest of the line, run on the main loop).</summary>
        public static Dictionary<string, Func<string, string>> Commands { get; } = new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True once the app's last activity has closed.</summary>
        public static bool AppClosed { get; internal set; }

        static Phone()
        {
            PackagesStandIn.DeviceActions.Performed += DeviceShows;
        }

        static MainLoop Loop => Headless.Loop;

        internal static void DeviceShows(string line)
        {
            lock (deviceLog)
                deviceLog.Add(line);
            DeviceShowed?.Invoke(line);
        }

        internal static void ActivityChanged(Android.App.Activity activity)
        {
            AppClosed = activity == null;
        }

        /// <summary>What the phone did or showed outside the app's pages, oldest first.</summary>
        public static IReadOnlyList<string> DeviceLog
        {
            get { lock (deviceLog) return deviceLog.ToArray(); }
        }

        /// <summary>The screen as text now (without waiting for idle).</summary>
        public static string Screen => Loop.Send(() => ScreenText.Render(ScreenText.Build()));

        /// <summary>The screen as a tree of nodes now.</summary>
        public static ScreenNode Tree => Loop.Send(ScreenText.Build);

        /// <summary>The dialogs open now, front one last.</summary>
        public static IReadOnlyList<OpenDialog> OpenDialogs => Loop.Send(() => Dialogs.Open);

        /// <summary>The innermost Forms page shown.</summary>
        public static Page Page => Loop.Send(() => Headless.TopPage);

        /// <summary>Waits until the phone is idle; false on timeout.</summary>
        public static bool WaitIdle(TimeSpan? timeout = null)
        {
            var idle = Loop.WaitIdle(Settle, timeout ?? Timeout);
            if (idle && Loop.IsLoopThread)
                Headless.Sync();
            else if (idle)
                Loop.Send(Headless.Sync);
            ThrowErrors();
            return idle;
        }

        /// <summary>Waits until the screen text satisfies the condition and returns it; TimeoutException (with the screen) otherwise.</summary>
        public static string WaitFor(Func<string, bool> condition, TimeSpan? timeout = null)
        {
            var limit = DateTime.UtcNow + (timeout ?? Timeout);
            string screen;
            while (true)
            {
                Loop.WaitIdle(TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(500));
                ThrowErrors();
                screen = Screen;
                if (condition(screen))
                    return screen;
                if (DateTime.UtcNow > limit)
                    throw new TimeoutException("The screen never showed what was waited for. It shows:\n" + screen);
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until the screen shows the text.</summary>
        public static string WaitFor(string text, TimeSpan? timeout = null) => WaitFor(s => s.Contains(text), timeout);

        static string Act(Func<string> action)
        {
            WaitIdle();
            var result = Loop.Send(() =>
            {
                ScreenInput.DropFocusIfGone();
                return action();
            });
            WaitIdle();
            return result;
        }

        /// <summary>Taps what is shown under that text or name ("A &gt; B": B inside A). Returns what was tapped.</summary>
        public static string Tap(string target) => Act(() => ScreenInput.Tap(target));

        /// <summary>Types the text into the entry of that name, placeholder or label, then presses Done.</summary>
        public static string Type(string target, string text) => Act(() => ScreenInput.Type("\"" + target + "\" " + text));

        /// <summary>Chooses the item (for a date picker: a date) in the picker of that name or title.</summary>
        public static string Pick(string target, string item) => Act(() => ScreenInput.Pick("\"" + target + "\" " + item));

        /// <summary>The back key: cancels the open dialog, else goes to the activity in front.</summary>
        public static string Back() => Act(BackKey);

        static string BackKey()
        {
            var dialog = Dialogs.Front;
            if (dialog != null)
            {
                Dialogs.Answer(dialog, null);
                return "Closed the " + dialog.Kind.ToLowerInvariant();
            }
            if (Activities.Top != null)
            {
                Activities.Back();
                return "Back";
            }
            if (Headless.SendBackButtonPressed())
                return "Back";
            return "Back: nothing to go back to";
        }

        /// <summary>A push message arrives (its JSON payload).</summary>
        public static string Push(string json) => Act(() =>
        {
            var handlers = PushReceived;
            if (handlers == null)
                throw new ScreenException("Nothing on the phone receives push messages.");
            handlers(json);
            return "Push message received";
        });

        /// <summary>Runs code on the main loop (as the app's own code runs) and waits for it, then for idle.</summary>
        public static T Run<T>(Func<Task<T>> body)
        {
            var result = Loop.Run(body, Timeout);
            WaitIdle();
            return result;
        }

        public static void Run(Func<Task> body)
        {
            Loop.Run(body, Timeout);
            WaitIdle();
        }

        public static T Run<T>(Func<T> body)
        {
            var result = Loop.Send(body);
            WaitIdle();
            return result;
        }

        public static void Run(Action body)
        {
            Loop.Send(body);
            WaitIdle();
        }

        /// <summary>Exceptions that escaped the app's code since last asked (they crash a real phone's app).</summary>
        public static IList<Exception> TakeErrors() => Loop.TakeErrors();

        static void ThrowErrors()
        {
            if (!ThrowAppErrors)
                return;
            var errors = Loop.TakeErrors();
            if (errors.Count > 0)
                throw new AppCrashedException(errors);
        }

        /// <summary>
        /// Runs one text-screen command: tap, type, pick, back, push, wait, screen, or one added to
        /// Commands. Returns what happened; a ScreenException says why it could not be done.
        /// </summary>
        public static string Execute(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    return Act(() => ScreenInput.Tap(rest));
                case "type":
                    return Act(() => ScreenInput.Type(rest));
                case "pick":
                    return Act(() => ScreenInput.Pick(rest));
                case "back":
                    return Back();
                case "push":
                    return Push(rest);
                case "wait":
                    {
                        if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                            Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        WaitIdle();
                        return "Waited";
                    }
                case "screen":
                    WaitIdle();
                    return null;
            }
            if (Commands.TryGetValue(verb, out var handler))
                return Act(() => handler(rest));
            throw new ScreenException($"Unknown command \"{verb}\". Commands: tap <text or name>, type <name> <text>, pick <name> <item>, back, push <json>, wait [seconds], screen, quit{(Commands.Count > 0 ? ", " + string.Join(", ", Commands.Keys) : "")}.");
        }

        /// <summary>
        /// Wipes the phone between tests: the app's process is killed (activities, application,
        /// timers, dialogs, MessagingCenter subscribers, DependencyService registrations), then the
        /// headless platform is set up again. Unless keepData, the app's stored data goes too
        /// (Application.Properties, SecureStorage, settings).
        /// </summary>
        public static void Reset(bool keepData = false)
        {
            Loop.Send(() =>
            {
                Resetting?.Invoke();
                Dialogs.Clear();
                ScreenInput.ForgetFocus();
                Activities.KillApp();
                Headless.Forget();
                Headless.Services?.CancelTimers();
                Application.Current = null;
                ClearStatics(typeof(MessagingCenter));
                ClearStatics(typeof(DependencyService));
                if (!keepData)
                {
                    MemoryDeserializer.Clear();
                    Xamarin.Essentials.SecureStorage.RemoveAll();
                    Plugin.Settings.CrossSettings.Clear();
                }
                PackagesStandIn.DeviceActions.Clear();
                lock (deviceLog)
                    deviceLog.Clear();
                AppClosed = false;
                Headless.Init();
            });
            Loop.Clear();
        }

        /// <summary>Empties the static collections of a Forms class and clears its "initialized" flags.</summary>
        static void ClearStatics(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                var value = field.GetValue(null);
                if (value is System.Collections.IDictionary dictionary)
                    dictionary.Clear();
                else if (value is System.Collections.IList list)
                    list.Clear();
                else if (field.FieldType == typeof(bool) && field.Name.IndexOf("initialized", StringComparison.OrdinalIgnoreCase) >= 0)
                    field.SetValue(null, false);
            }
            var instance = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
            if (instance != null)
                foreach (var field in instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (field.GetValue(instance) is System.Collections.IDictionary d)
                        d.Clear();
        }
    }
}
