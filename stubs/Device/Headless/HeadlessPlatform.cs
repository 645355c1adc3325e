// Stands in for the Xamarin.Forms Android platform services (Forms.Init's AndroidPlatformServices,
// the system resources, the properties store, the device info and the animation ticker): the
// members Forms calls, done on the headless main loop. A 1080x1920 phone at density 3.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public sealed class HeadlessPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        int timerGeneration;

        public HeadlessPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsLoopThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light in this stub; the Android platform follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes (sp) for the named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 17;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

        /// <summary>
        /// Only reported in this stub, whereas Android starts an activity to open the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => PackagesStandIn.DeviceActions.Report("Opened " + uri.OriginalString);

        public void QuitApplication() => Activities.KillApp();

        /// <summary>No native views measure themselves: every view asks for a line of the screen's width.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(360, widthConstraint), 40));

        /// <summary>
        /// A timer whose ticks run on the main loop until the callback returns false. A timer due
        /// within two seconds counts as pending work (the phone is not idle) until it first fires.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = timerGeneration;
            bool pending = interval <= TimeSpan.FromSeconds(2);
            if (pending)
                loop.ShortTimerScheduled();
            var due = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (generation != timerGeneration)
                {
                    timer.Dispose();
                    return;
                }
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (pending)
                    {
                        pending = false;
                        loop.ShortTimerDone();
                    }
                    if (again)
                        timer.Change(due, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timer.Change(due, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Stops every timer started so far (the app's process was killed).</summary>
        internal void CancelTimers()
        {
            timerGeneration++;
            loop.ResetShortTimers();
        }
    }

    /// <summary>
    /// The animation clock. SystemEnabled is false, as on a phone with animations turned off in
    /// the developer options: Forms then finishes every animation at once.
    /// </summary>
    sealed class HeadlessTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HeadlessTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            timer?.Dispose();
            timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The platform's built-in styles (Device.Styles).</summary>
    public sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 24.0 } } };
            dictionary[Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } };
            dictionary[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
            dictionary[Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label));
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 14.0 } } };
            dictionary[Device.Styles.CaptionStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 12.0 } } };
            return dictionary;
        }
    }

    /// <summary>Application.Properties storage: kept in memory for the life of the process.</summary>
    public sealed class MemoryDeserializer : IDeserializer
    {
        /// <summary>
        /// Static, so every instance shares these values and they are lost when the process ends,
        /// unlike Forms on Android, which keeps the properties in a file across restarts.
        /// </summary>
        static readonly Dictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (saved)
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (saved)
            {
                saved.Clear();
                foreach (var pair in properties)
                    saved[pair.Key] = pair.Value;
            }
            return Task.CompletedTask;
        }

        /// <summary>Forgets the saved properties (the app's data was cleared).</summary>
        public static void Clear()
        {
            lock (saved)
                saved.Clear();
        }
    }

    /// <summary>
    /// A fixed portrait screen; the Android device info reads the display and changes on rotation.
    /// </summary>
    public sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The app's private storage (used by Forms for its image cache), a folder under the temp directory.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "torvania-device", "app-storage");

        static string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            var full = Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return Task.FromResult<Stream>(new FileStream(full, mode, access, share));
        }
    }

    /// <summary>Counts the app's web requests under way, from the HTTP stack's diagnostic events.</summary>
    static class HttpTracker
    {
        static int inFlight;
        static int installed;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static MainLoop Loop;

        public static void Install()
        {
            if (Interlocked.Exchange(ref installed, 1) == 1)
                return;
            DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new EventObserver(), (name, request, context) => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref inFlight);
                    Loop?.Touch();
                }
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref inFlight);
                    Loop?.Touch();
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
