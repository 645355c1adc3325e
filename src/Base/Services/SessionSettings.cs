using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Settings kept on the device between sessions: the refill contact id the server gave, and
    /// whether the user logs in with a fingerprint.
    /// </summary>
    public static class SessionSettings
    {
        static ISettings AppSettings => CrossSettings.Current;

        public static string ContactId
        {
            get { return AppSettings.GetValueOrDefault(nameof(ContactId), string.Empty); }
            set { AppSettings.AddOrUpdateValue(nameof(ContactId), value); }
        }

        public static bool UseFingerPrint
        {
            get { return AppSettings.GetValueOrDefault(nameof(UseFingerPrint), false); }
            set { AppSettings.AddOrUpdateValue(nameof(UseFingerPrint), value); }
        }
    }
}
