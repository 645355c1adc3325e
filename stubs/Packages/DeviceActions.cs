// Stand-in glue for the package replacements in this project (no vendor counterpart): what the
// phone would do outside the app (open a browser, dial, compose a mail, open the store, take a
// photo) is reported here, and the settings that stand in for the phone's sensors are read here.
// The device stand-in (stubs/Device) subscribes to Performed and shows each action on its text
// screen; it also answers the fingerprint prompt through FingerprintPrompt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace PackagesStandIn
{
    public static class DeviceActions
    {
        static readonly List<string> log = new List<string>();

        /// <summary>Raised with a line such as "Opened https://…" or "Dial 555-0100".</summary>
        public static event Action<string> Performed;

        /// <summary>Everything the device did outside the app since the last Clear.</summary>
        public static IReadOnlyList<string> Log { get { lock (log) return log.ToArray(); } }

        public static void Report(string action)
        {
            lock (log) log.Add(action);
            Performed?.Invoke(action);
        }

        public static void Clear()
        {
            lock (log) log.Clear();
        }

        /// <summary>
        /// Shows the fingerprint prompt and returns whether the finger was accepted. The device
        /// stand-in sets it to a dialog on its screen; unset, the sensor reads nothing.
        /// </summary>
        public static Func<string, Task<bool>> FingerprintPrompt;
    }

    /// <summary>The phone's sensors and state, named by environment variables.</summary>
    public static class DeviceSettings
    {
        /// <summary>The photo the camera takes: the file TORVANIA_CAMERA_IMAGE names, else the
        /// small label photo shipped in this assembly (camera.jpg).</summary>
        public static Stream OpenCameraImage(out string name)
        {
            var path = Environment.GetEnvironmentVariable("TORVANIA_CAMERA_IMAGE");
            if (!string.IsNullOrEmpty(path))
            {
                name = path;
                return File.OpenRead(path);
            }
            name = "camera.jpg";
            return typeof(DeviceSettings).Assembly.GetManifestResourceStream("camera.jpg");
        }

        /// <summary>
        /// The phone's last known position: TORVANIA_POSITION="lat,lon"; "none" (or "off") means
        /// no fix. The default is Marshfield, WI, among the stores of the server's seed data.
        /// </summary>
        public static bool TryGetPosition(out double latitude, out double longitude)
        {
            latitude = 44.6689;
            longitude = -90.1718;
            var text = Environment.GetEnvironmentVariable("TORVANIA_POSITION");
            if (string.IsNullOrEmpty(text))
                return true;
            var parts = text.Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
        }

        /// <summary>TORVANIA_POSITION=off turns the phone's location setting off.</summary>
        public static bool LocationEnabled => Environment.GetEnvironmentVariable("TORVANIA_POSITION") != "off";

        /// <summary>TORVANIA_OFFLINE=1 makes the phone report no network.</summary>
        public static bool Offline => Environment.GetEnvironmentVariable("TORVANIA_OFFLINE") == "1";

        /// <summary>TORVANIA_NO_MAIL=1 makes the phone have no app that composes mail.</summary>
        public static bool MailAvailable => Environment.GetEnvironmentVariable("TORVANIA_NO_MAIL") != "1";

        /// <summary>TORVANIA_NO_FINGERPRINT=1 makes the phone have no enrolled fingerprint.</summary>
        public static bool FingerprintAvailable => Environment.GetEnvironmentVariable("TORVANIA_NO_FINGERPRINT") != "1";
    }
}
