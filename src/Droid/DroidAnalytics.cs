/*
 * Sends analytics to Firebase and keeps the push setting in step between the app's stored
 * PushEnabled property and Urban Airship. Events, screen names and diagnostics all go through
 * TrackEvent, which copies the value dictionary into an Android Bundle before logging it. The
 * static MainActivity and Analytics fields are used directly, so they must be set before
 * SetCurrentScreen or TrackEvent is called. LogInfo, LogError and LogException choose the event
 * name from their arguments and attach the message, plus the call stack for exceptions.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Firebase.Analytics;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using UrbanAirship;
using Xamarin.Forms;
using Console = System.Console;
using Exception = System.Exception;
using String = System.String;

namespace TorvaNia.Droid
{
    public class DroidAnalytics : IAnalytics
    {
        public static MainActivity MainActivity;

        public static FirebaseAnalytics Analytics;

        public DroidAnalytics()
        {
        }

        public bool PushNotificationsEnabled
        {
            // The stored property wins when it is present. Otherwise Airship's current setting is
            // read and stored, so later reads take the first branch. With Airship disabled and
            // nothing stored, the result is false and nothing is stored.
            get {
                bool enabled = false;
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PushEnabled"))
                {
                    enabled = MiscUtils.GetAppBoolProperty("PushEnabled");
                }
                else
                {
                    if (AppConfigs.EnableUrbanAirship)
                    {
                        enabled = UAirship.Shared().PushManager.UserNotificationsEnabled;
                        MiscUtils.UpdateAppProperty("PushEnabled", enabled);                        
                    }                       
                }

                // Writes the decided value back to Airship, so a stored value overrides whatever
                // Airship held.
                if (AppConfigs.EnableUrbanAirship)
                {
                    UAirship.Shared().PushManager.UserNotificationsEnabled = enabled;
                    UAirship.Shared().PushManager.PushEnabled = enabled;
                }
                    
                
                Console.WriteLine($"Push enabled: {enabled} (GET)");
                return enabled;
            }
            set {
                    
                // Airship is updated first when enabled, then the stored property, so the getter
                // will return this value afterwards.
                if (AppConfigs.EnableUrbanAirship)
                {
                    UAirship.Shared().PushManager.UserNotificationsEnabled = value;
                    UAirship.Shared().PushManager.PushEnabled = value;
                }
                
                MiscUtils.UpdateAppProperty("PushEnabled", value);                    
                Console.WriteLine($"Push enabled: {value} (SET)");


            }                
        }
        
        public void TrackEvent(string eventName, IDictionary<string, object> vals)
        {
            var data = new Bundle();

            // Only int, bool, float and string values are copied, and any other type is dropped.
            // For example, {Count: 3, Rate: 2.5} logs only Count, because 2.5 is a double.
            foreach (KeyValuePair<string, object> v in vals)
            {
                if (v.Value is int)
                    data.PutInt(v.Key, (int)v.Value);
                else if (v.Value is bool)
                    data.PutBoolean(v.Key, (bool)v.Value);
                else if (v.Value is float)
                    data.PutFloat(v.Key, (float)v.Value);
                else if (v.Value is string)
                     data.PutString(v.Key, (string)v.Value);
            }
            Analytics.LogEvent(eventName, data);
        }

        public void RegisterForRemoteNotifications(bool isRegister)
        {
        }

        public void SetUserInfo(string id)
        {
        }

        public void SetUrbanAirshipUser(string username)
        {
            // This checks Features.IsEnableUrbanAirship rather than AppConfigs.EnableUrbanAirship.
            // An empty or null name clears the named user by setting its Id to null.
            if (Features.IsEnableUrbanAirship)
            {
                if(String.IsNullOrEmpty(username))
                    UAirship.Shared().NamedUser.Id = null;
                else
                    UAirship.Shared().NamedUser.Id = username;
            }
        }

        public void SetCurrentScreen(string screenName, string screenClassOverride)
        {
            Analytics.SetCurrentScreen(MainActivity, screenName, screenClassOverride);
        }
        
        

        // Lod diagnostics event
        public void LogInfo(string eventName, string e)
        {
            // An empty or null event name falls back to AppInfo, and the text goes under the
            // Message key.
            if (!String.IsNullOrEmpty(eventName))
                TrackEvent(eventName, new Dictionary<string, object>
                {
                    {"Message", e}
                });
            else
                TrackEvent("AppInfo", new Dictionary<string, object>
                {
                    {"Message", e}
                }); 
        }

        // Log diagnostics error
        public void LogError(string e, String location = null)
        {
            Console.WriteLine($"Error: {e}");
            // With a location the name is AppError_ followed by the location, otherwise plain
            // AppError.
            if (!String.IsNullOrEmpty(location))
                TrackEvent("AppError_"+location, new Dictionary<string, object>
                {
                    {"Message", e}
                });
            else
                TrackEvent("AppError", new Dictionary<string, object>
                {
                    {"Message", e}
                });
        }

        // Log diagnostics exception
        public void LogException(Exception e, String location = null)
        {         
            // Callstack holds the full ToString text, which contains both the message and the
            // stack trace.
            Console.WriteLine($"{e.ToString()}");
            // As in LogError, a location is added to the event name, e.g. "AppException_Login".
            if (!String.IsNullOrEmpty(location))
                TrackEvent("AppException_"+location, new Dictionary<string, object>
                {
                    {"Message", e.Message},
                    {"Callstack", e.ToString()}
                });
            else
                TrackEvent("AppException", new Dictionary<string, object>
                {
                    {"Message", e.Message},
                    {"Callstack", e.ToString()}
                });

            
        }


       
    }
}
