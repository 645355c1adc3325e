// Stands in for Xamarin.Essentials 1.8 (its net10.0 build throws on every call the app makes):
// only the members the app calls. What the phone would do (browser, dialer, mail, maps) is
// reported through PackagesStandIn.DeviceActions; storage is kept in memory for the process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PackagesStandIn;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (values)
                return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (values)
                values[key] = value;
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (values)
                return values.Remove(key);
        }

        public static void RemoveAll()
        {
            lock (values)
                values.Clear();
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) =>
            OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            DeviceActions.Report($"Opened {uri.AbsoluteUri} in the browser");
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        static readonly string[] handledSchemes = { "http", "https", "tel", "mailto", "geo", "sms", "market" };

        /// <summary>True for the schemes a phone has an app for: web, dialer, mail, maps, SMS, store.</summary>
        public static Task<bool> CanOpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            // The answer comes only from this fixed scheme list, whatever is installed, while
            // Xamarin.Essentials on a phone asks the system whether some app can open the URI.
            return Task.FromResult(Array.IndexOf(handledSchemes, uri.Scheme.ToLowerInvariant()) >= 0);
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "tel":
                    DeviceActions.Report($"Dial {Uri.UnescapeDataString(uri.OriginalString.Substring(4))}");
                    break;
                case "mailto":
                    DeviceActions.Report($"Mail to {Uri.UnescapeDataString(uri.OriginalString.Substring(7))}");
                    break;
                case "geo":
                    DeviceActions.Report($"Opened maps at {Uri.UnescapeDataString(uri.OriginalString.Substring(4))}");
                    break;
                default:
                    DeviceActions.Report($"Opened {uri.AbsoluteUri}");
                    break;
            }
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Only None, when DeviceSettings.Offline is set, or Internet comes back here;
        /// Xamarin.Essentials on a phone reads the live connection and can also report Local,
        /// ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => DeviceSettings.Offline ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Email
    {
        /// <summary>Throws at once, as the phone does, when no app can compose mail.</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            if (!DeviceSettings.MailAvailable)
                throw new FeatureNotSupportedException();
            var to = message?.To == null ? "" : string.Join(", ", message.To);
            DeviceActions.Report($"Mail to {to}; subject: {message?.Subject}; body: {message?.Body}");
            return Task.CompletedTask;
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080x1920 pixel screen at density 3: 360x640 device-independent units.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    public static class Platform
    {
        /// <summary>Nothing to set up: the stand-in needs no activity.</summary>
        public static void Init(object activity, object bundle)
        {
        }
    }
}
