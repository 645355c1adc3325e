using TorvaNia.RxWebApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorvaNia.Base.Services
{
    public enum NotificationAction  
    { 
        None, 
        Navigate
    }

    public enum NotificationFetch  // Controls how to fetch data when a silent notfication is received
    {
        None,
        RefillStatus, 
    }

    /// <summary>
    /// Values are powers of two so they combine. UrbanAirship | Firebase is 3; None is 0.
    /// </summary>
    [Flags]
    public enum NotificationServices // Defines which templates should be included with the webapi request    
    {
        None            = 0,
        UrbanAirship    = 1 << 0,
        Firebase        = 1 << 1,
    }

    /// <summary>
    /// A struct, so assignment copies the fields, but Data is a reference, so copies share one
    /// dictionary. By default, Data is null and both enums are None.
    /// </summary>
    public struct Notification
    {
        public string Title;
        public string Message;
        public NotificationAction ConfirmAction;
        public Dictionary<string, string> Data;
        public NotificationFetch Fetch;
    }

    public interface IPushHandler
    {
        bool RequestedPushAuthorization { get; set; }
        bool PushNotificationsEnabled { get; set; }
        List<PushToken> PushTokens { get; }
        void SaveTokens();
        Task RestoreTokens();
        /// <summary>
        /// autoSave defaults to true. Pass false to add several tokens, then call SaveTokens once.
        /// </summary>
        void AddOrUpdateToken(string platform, string token, bool autoSave = true);
        void InitNotifications(NotificationServices services);
        void SetNotificationRegistration(bool enabled);
        void SetUser(string username);
        void RefreshUrbanAirshipToken();
        Notification ParseNotification<T>(T data);
        Task HandleRemoteNotification(Notification notification); // called when app is foregrounded via tap on message
        void DoNotificationAction(Notification notification); // called when dialog button is clicked to confirm action
        bool HandleNotificationFetch(Notification notification); // called when a (background) message is received.

    }
}
