// Stands in for what Android's activity manager does for the app: starting the process (the
// Airship autopilot takes off then, as the SDK does from its manifest entry), creating and running
// activities in a stack with their lifecycle, finishing them, answering runtime permission
// requests (the user grants), and handing the top native activity to the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace DeviceStandIn
{
    public static class Activities
    {
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly HashSet<string> granted = new HashSet<string>();
        private static bool processStarted;

        /// <summary>The activity in front, or null when the app has closed.</summary>
        public static Activity Top => stack.LastOrDefault();

        /// <summary>Raised each time an activity comes to the front (Plugin.CurrentActivity listens).</summary>
        public static event Action<Activity> Resumed;

        static Activities()
        {
            Phone.Resetting += WipeDevice;
            Phone.PushReceived += Fcm.Deliver;
            Phone.Commands["notification"] = UrbanAirship.Push.PushManager.TapNotification;
        }

        /// <summary>
        /// Starts the app as the launcher does: the process starts, then the activity marked
        /// MainLauncher = true in the given assembly is created and run.
        /// </summary>
        public static Activity Launch(Assembly app)
        {
            var main = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Launch(main);
        }

        public static Activity Launch(Type activityType)
        {
            if (!processStarted)
            {
                processStarted = true;
                // The Android runtime starts the process in the device's locale (formats, currency).
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture =
                    new System.Globalization.CultureInfo(Java.Util.Locale.Default.ToString().Replace("_", "-"));
                UrbanAirship.Autopilot.AutomaticTakeOff(Application.Context);
                Fcm.HandOutToken();
            }
            return Run(activityType, new Intent(Application.Context, activityType));
        }

        /// <summary>The back key goes to the activity in front.</summary>
        public static void Back() => Top?.OnBackPressed();

        /// <summary>Lines the native activity in front shows: its label, then each view that shows something.</summary>
        public static IList<string> ScreenLines(Activity activity)
        {
            var lines = new List<string> { activity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? activity.GetType().Name };
            foreach (var view in Views(activity.ContentView))
            {
                var text = view.ScreenText;
                if (text != null)
                    lines.Add(text);
            }
            return lines;
        }

        /// <summary>Taps the first view of the activity whose text (with or without its kind) matches.</summary>
        public static bool Tap(Activity activity, string text)
        {
            foreach (var view in Views(activity.ContentView))
            {
                var shown = view.ScreenText;
                if (shown == null)
                    continue;
                var bare = shown.Substring(shown.IndexOf(": ", StringComparison.Ordinal) + 2);
                if (string.Equals(shown, text, StringComparison.OrdinalIgnoreCase) || string.Equals(bare, text, StringComparison.OrdinalIgnoreCase))
                    return view.Tap();
            }
            return false;
        }

        /// <summary>The classes of the app and its libraries, as the manifest would name them.</summary>
        internal static IEnumerable<Type> LoadedTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });
        }

        private static IEnumerable<View> Views(View root)
        {
            if (root == null)
                yield break;
            yield return root;
            foreach (var child in root.ChildViews)
                foreach (var v in Views(child))
                    yield return v;
        }

        internal static void Start(Context from, Intent intent)
        {
            if (intent.Component != null)
                OnUiThread(() => Run(intent.Component, intent), post: true);
            else if (intent.Package != null)
                ScreenLink.Show("Opens the app " + intent.Package);
            else if (intent.Data != null)
                ScreenLink.Show("Opens " + intent.Data);
        }

        private static Activity Run(Type type, Intent intent)
        {
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            previous?.PerformPause();
            stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            Resumed?.Invoke(activity);
            previous?.PerformStop();
            ScreenLink.TopChanged(activity);
            return activity;
        }

        internal static void Finish(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            bool wasTop = Top == activity;
            if (wasTop)
                activity.PerformPause();
            stack.Remove(activity);
            if (wasTop && Top != null)
            {
                Top.PerformStart();
                Top.PerformResume();
                Resumed?.Invoke(Top);
            }
            activity.PerformStop();
            activity.PerformDestroy();
            if (wasTop)
                ScreenLink.TopChanged(Top);
        }

        internal static void ContentChanged(Activity activity)
        {
            if (activity == Top)
                ScreenLink.TopChanged(activity);
        }

        /// <summary>The app's process ends: its activities go without callbacks, and Airship lands.</summary>
        internal static void KillApp()
        {
            stack.Clear();
            processStarted = false;
            UrbanAirship.UAirship.Land();
            ScreenLink.TopChanged(null);
        }

        /// <summary>A wiped phone: granted permissions, preference files and the SDKs' stored state go.</summary>
        private static void WipeDevice()
        {
            lock (granted)
                granted.Clear();
            SharedPreferences.Clear();
            UrbanAirship.MessageCenter.MessageCenterClass.Shared().Inbox.Clear();
            Firebase.Messaging.FirebaseMessaging.Instance.Clear();
            Firebase.Analytics.FirebaseAnalytics.GetInstance(null).Clear();
        }

        internal static Permission CheckPermission(string permission)
        {
            lock (granted)
                return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            OnUiThread(() =>
            {
                lock (granted)
                    granted.UnionWith(permissions);
                ScreenLink.Show("Permission granted: " + string.Join(", ", permissions));
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
            }, post: true);
        }

        /// <summary>Runs the action on the UI thread: at once when already there, otherwise posted.</summary>
        internal static void OnUiThread(Action action, bool post = false)
        {
            if (post || !Headless.Loop.IsLoopThread)
                Headless.Loop.Post(action);
            else
                action();
        }
    }
}
