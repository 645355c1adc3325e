// Stands in for the Android application framework the head uses: Android.App (Activity,
// Application, Service, the manifest attributes), Android.Content (Context, Intent, shared
// preferences, dialog listeners), Android.Content.PM, Android.Content.Res, Android.OS, Android.Net
// and Android.Manifest. Activities run through DeviceStandIn.Activities (Activities.cs).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public string[] Actions { get; }
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
    }

    public class Application : ContextWrapper
    {
        private static Application current;

        /// <summary>The application context; the process has one from its start.</summary>
        public static Context Context => current ?? (current = new Application());
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Android.Views.View ContentView { get; private set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>Back closes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            IsFinishing = true;
            DeviceStandIn.Activities.Finish(this);
        }

        /// <summary>
        /// Always returns true and ignores the feature, unlike Android, whose requestWindowFeature
        /// throws once content has been set.
        /// </summary>
        public bool RequestWindowFeature(Android.Views.WindowFeatures featureId) => true;

        public void SetContentView(Android.Views.View view)
        {
            ContentView = view;
            DeviceStandIn.Activities.ContentChanged(this);
        }

        /// <summary>Runs at once on the UI thread, otherwise it is posted to it.</summary>
        public void RunOnUiThread(Action action) => DeviceStandIn.Activities.OnUiThread(action);

        public Permission CheckSelfPermission(string permission) => DeviceStandIn.Activities.CheckPermission(permission);

        /// <summary>The user answers the permission dialog by granting; the result arrives later.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => DeviceStandIn.Activities.RequestPermissions(this, permissions, requestCode);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }
}

namespace Android.Views
{
    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public abstract class Context : Java.Lang.Object
    {
        /// <summary>The app's package: the one its Java classes are registered under ("torvania.…").</summary>
        public virtual string PackageName => "torvania";

        public virtual PackageManager PackageManager => PackageManager.Device;

        public virtual Resources Resources => Resources.Device;

        public virtual void StartActivity(Intent intent) => DeviceStandIn.Activities.Start(this, intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// Returns the wrapper itself, unlike Android, where getBaseContext returns the separate
        /// context the wrapper was built around.
        /// </summary>
        public Context BaseContext => this;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
        public string Package { get; internal set; }
        public ActivityFlags Flags { get; private set; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>
        /// The context is ignored and Package stays null, unlike Android, where the component is
        /// built from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        internal Intent(string action) { Action = action; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
    }

    /// <summary>Preference files kept in memory for the life of the process.</summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences file;
            private readonly Dictionary<string, object> pending = new Dictionary<string, object>();

            public Editor(SharedPreferences file) { this.file = file; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                pending[key] = value;
                return this;
            }

            public void Apply()
            {
                lock (file.values)
                    foreach (var p in pending)
                        file.values[p.Key] = p.Value;
            }
        }

        internal static SharedPreferences Open(string name)
        {
            lock (files)
            {
                if (!files.TryGetValue(name, out var file))
                    files[name] = file = new SharedPreferences();
                return file;
            }
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var v) ? (bool)v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        internal static void Clear()
        {
            lock (files)
                files.Clear();
        }
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
    }

    /// <summary>The other apps installed on the stand-in phone: the package names in the setting
    /// TORVANIA_INSTALLED_APPS, comma-separated (none when unset).</summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        internal static readonly PackageManager Device = new PackageManager();

        private static HashSet<string> installed => new HashSet<string>((Environment.GetEnvironmentVariable("TORVANIA_INSTALLED_APPS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!installed.Contains(packageName))
                return null;
            // The intent names only the package, unlike Android, whose launch intent also names
            // the launcher activity and carries FLAG_ACTIVITY_NEW_TASK.
            return new Intent(Intent.ActionMain) { Package = packageName };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (!installed.Contains(packageName))
                throw new NameNotFoundException(packageName);
            // The flags are ignored and only PackageName is filled, unlike Android, which fills
            // the activities list when asked for it.
            return new PackageInfo { PackageName = packageName };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();

        /// <summary>A 1080 px wide phone at density 2.75.</summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 2.75f, WidthPixels = 1080, HeightPixels = 2220 };
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, M = 23, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always Q, unlike Android, which reports the API level of the device the app runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Killing the app's own process ends the app.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                DeviceStandIn.Activities.KillApp();
        }
    }

    /// <summary>A map of named values, read back with Get or GetString; KeySet names them.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutInt(string key, int value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;

        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public string GetString(string key) => Get(key) as string;
        public ICollection<string> KeySet() => values.Keys;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}
