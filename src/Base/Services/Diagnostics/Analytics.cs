/*
 * Forwards each diagnostic call to whatever IAnalytics the platform registered with the
 * Xamarin.Forms DependencyService. When none is registered, it writes a console line instead.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorvaNia.Base.Services.Diagnostics
{
    /// <summary>
    /// Static entry to the platform's IAnalytics. Without a registered implementation the
    /// calls only write to the console.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// Looked up again on every access. Each method reads it once into a local, and a later
        /// registration takes effect on the next call.
        /// </summary>
        private static IAnalytics Instance
        {
            get { return DependencyService.Get<IAnalytics>(); }
        }

        public static void TrackEvent(string eventName, IDictionary<string, object> vals)
        {
            var a = Instance;
            if (a != null) a.TrackEvent(eventName, vals);
            else Console.WriteLine("Event: " + eventName);
        }

        public static void SetUserInfo(string id)
        {
            // Unlike the other calls, this one does nothing at all when no implementation is
            // registered.
            Instance?.SetUserInfo(id);
        }

        public static void SetCurrentScreen(string screenName, string screenClassOverride)
        {
            var a = Instance;
            if (a != null) a.SetCurrentScreen(screenName, screenClassOverride);
            else Console.WriteLine("Screen: " + screenName);
        }

        public static void LogInfo(string eventName, string message)
        {
            var a = Instance;
            if (a != null) a.LogInfo(eventName, message);
            else Console.WriteLine("Info: " + eventName + ": " + message);
        }

        public static void LogError(string e, string location = null)
        {
            var a = Instance;
            if (a != null) a.LogError(e, location);
            else Console.WriteLine("Error: " + e + " " + location);
        }

        public static void LogException(Exception e, string location = null)
        {
            var a = Instance;
            // The fallback prints the exception's ToString, which includes its type, message and
            // stack trace.
            if (a != null) a.LogException(e, location);
            else Console.WriteLine("Exception: " + e + " " + location);
        }
    }
}
