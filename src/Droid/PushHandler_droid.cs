using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Firebase.Messaging;
using Firebase.Iid;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

using Firebase;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using UrbanAirship;
using UrbanAirship.MessageCenter;
using UrbanAirship.Push;
using UrbanAirship.Push.Fcm;
using Debug = System.Diagnostics.Debug;
using Notification = TorvaNia.Base.Services.Notification;

namespace TorvaNia.Droid
{
	/// <summary>
	/// Android IPushHandler. It keeps one push token per platform key in secure storage and keeps
	/// the push-enabled flag in step between app properties and Airship.
	/// </summary>
	public class PushHandler_droid : IPushHandler
    {
        #region Properties

        

        /// <summary>
        /// Holds one entry per platform key, because AddOrUpdateToken replaces an existing token
        /// instead of adding a duplicate.
        /// </summary>
        public List<PushToken> PushTokens { get; } = new List<PushToken>();

        // which services (Firebase and/or UrbanAirship) are valid for this platform
        public NotificationServices ValidServices { get; private set; }

        public bool IsUrbanAirshipValid
        {
            // The && short-circuits, so UAirship.Shared() is not reached when the service flag or
            // config excludes Airship. ValidServices is set only in InitNotifications.
            get { return ValidServices.HasFlag(NotificationServices.UrbanAirship) && AppConfigs.EnableUrbanAirship && UAirship.Shared().PushManager != null; }
        }

        #endregion
        
        #region Public methods

        // Keeping tokens in local storage since we don't know when app will restore or first service will give us a value and will be too late
        public async Task RestoreTokens()
        {
            // Returns when nothing was stored. Callers await it before adding newer tokens, which
            // the stored ones would otherwise overwrite.
            var json = await Xamarin.Essentials.SecureStorage.GetAsync("PushTokens");
            if (json == null)
                return;

            // A stored token overwrites any in-memory token with the same platform key. Per-item
            // saves are off, and one save follows at the end.
            var list = JsonConvert.DeserializeObject<List<PushToken>>(json);
            foreach(var t in list)
                AddOrUpdateToken(t.vcPlatform, t.vcToken, false);
            SaveTokens();
        }
        
        public async void SaveTokens()
        {
            await SecureStorage.SetAsync("PushTokens", JsonConvert.SerializeObject(PushTokens));
        }

        public void AddOrUpdateToken(string platform, string token, bool autoSave = true)
        {
            Console.WriteLine($"Updating Push Token: {platform} => {token}");
            foreach (var pt in PushTokens)
            {
                // Updating a known platform saves as adding a new one does.
                if (pt.vcPlatform == platform)
                {
                    pt.vcToken = token;
                    if(autoSave) SaveTokens();
                    return;
                }
            }
            // never found this platform, add it
            PushTokens.Add(new PushToken {vcPlatform = platform, vcToken = token});
            // autoSave is false during restore so there is one write instead of one per token.
            if(autoSave) SaveTokens();
        }

        

        public bool RequestedPushAuthorization
        {
            // Kept in app properties, not in Airship.
            get { return MiscUtils.GetAppBoolProperty("RequestedPushAuthorization"); }
            set { MiscUtils.UpdateAppProperty("RequestedPushAuthorization", value); }
        }


        /// <summary>
        /// determines if the user has permission to receive push notifications -- this
        /// value may be overwritten by the stored property PushEnabled
        /// </summary>
        public bool PushNotificationsEnabled {
            get { 
                // Airship's value is only a starting point. A stored "PushEnabled" overrides it
                // and is written back to Airship.
                bool notificationsEnabled = IsUrbanAirshipValid && UAirship.Shared().PushManager.UserNotificationsEnabled;
                // if property is present, we are storing here.  We will always have this property in droid, but may not in iOS
                if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Properties.ContainsKey ("PushEnabled")) {
                    bool pushEnabled = MiscUtils.GetAppBoolProperty ("PushEnabled");
                    if (notificationsEnabled != pushEnabled) { // this should not happen, but who knows
                        notificationsEnabled = pushEnabled;
                        if (IsUrbanAirshipValid)
                            UAirship.Shared().PushManager.UserNotificationsEnabled = notificationsEnabled;
                    }
                } else {
                    // If this bool has never been set, we set it to true (push enabled) or false (push disabled)
                    notificationsEnabled = IsUrbanAirshipValid ? UAirship.Shared().PushManager.UserNotificationsEnabled : false;
                    // The first read stores Airship's current value, or false when Airship is not
                    // valid, so later reads take the stored branch.
                    MiscUtils.UpdateAppProperty ("PushEnabled", notificationsEnabled);                       
                }
                if (IsUrbanAirshipValid)
                    UAirship.Shared().PushManager.UserNotificationsEnabled = notificationsEnabled;
                Console.WriteLine ("Push enabled: " + notificationsEnabled + " (GET)");
                return notificationsEnabled;
            }
            set {
                if(IsUrbanAirshipValid)
                {
                    UAirship.Shared().PushManager.UserNotificationsEnabled = value;
                }
                MiscUtils.UpdateAppProperty ("PushEnabled", value);                    

                Console.WriteLine("Push enabled: " + value + " (SET)");
                // Runs after the property is stored, so the backend call sees the new value.
                SetNotificationRegistration(value); // send value to notification backend
            }                
        }

        public async void InitNotifications(NotificationServices services)
        {
            ValidServices = services;

            //load previous tokens, before the current channel id replaces a stored one
            await RestoreTokens();
            
            //share the urban airship channel id if possible
            if (services.HasFlag(NotificationServices.UrbanAirship))
            {
                // The channel id can be null before Airship has registered a channel.
                // RefreshUrbanAirshipToken can store it later.
                if (UAirship.Shared().Channel.Id != null)
                    AddOrUpdateToken("UAChannel_android", UAirship.Shared().Channel.Id);
            }
        }

        public void RefreshUrbanAirshipToken()
        {
            if (UAirship.Shared().Channel.Id != null)
                AddOrUpdateToken("UAChannel_android", UAirship.Shared().Channel.Id);    
        }
        
        public void SetNotificationRegistration(bool enabled)
        {
        }

        #endregion

        #region User Info

        public void SetUser(string username)
        {
            //not used in android -> it happens as a side effect of setting tags
        }
        #endregion

        #region Notification sorting

        /// <summary>
        /// The push's extras become Data. A push that names a process ("process") asks to navigate
        /// there once confirmed; "fetch" names the data a silent push asks to fetch.
        /// </summary>
        public Notification ParseNotification<T>(T data)
        {
            var message = data as PushMessage;
            var notification = new Notification { Title = message?.Title, Message = message?.Alert };
            if (message == null)
                return notification;
            var extras = message.PushBundle;
            notification.Data = extras.KeySet().ToDictionary(key => key, key => extras.GetString(key));
            if (notification.Data.ContainsKey("process"))
                notification.ConfirmAction = NotificationAction.Navigate;
            if (notification.Data.TryGetValue("fetch", out var fetch))
                Enum.TryParse(fetch, out notification.Fetch);
            return notification;
        }
        #endregion


        #region Lifecycle Events
        
        /// <summary>
        /// Shows the message's alert on the current page; a message that names a process asks
        /// first and goes there on OK.
        /// </summary>
        public async Task HandleRemoteNotification(Notification notification)
        {
            await ThreadsControl.EnsureUIThreadAsync(async () =>
            {
                var page = NavController.CurrentPage;
                if (page == null)
                    return;
                if (notification.ConfirmAction == NotificationAction.Navigate)
                {
                    if (await page.DisplayAlert(notification.Title, notification.Message, AppResources.Get("Btn_OK"), AppResources.Get("Btn_Cancel")))
                        DoNotificationAction(notification);
                }
                else
                    await page.DisplayAlert(notification.Title, notification.Message, AppResources.Get("Btn_OK"));
            });
        }

        /// <summary>
        /// Starts the process the message names.
        /// </summary>
        public void DoNotificationAction(Notification notification)
        {
            var process = ProcessControllerFactory.GetProcess(notification.Data["process"]);
            if (process != null)
                _ = NavController.StartAProcess(process);
        }

        /// <summary>
        /// A refill status message reloads the prescriptions shown, so they show the new status.
        /// False when there is nothing to fetch.
        /// </summary>
        public bool HandleNotificationFetch(Notification notification)
        {
            if (notification.Fetch != NotificationFetch.RefillStatus || !(NavController.CurrentPage is PatientPrescriptions page))
                return false;
            ThreadsControl.EnsureUIThread(async () => await page.ShowActivityIndicator(async () =>
                NavController.SwitchPage(await AccountController.ShowPrescriptions(page.Patient), false)));
            return true;
        }

        public void OnActivated()
        {
        }

        public void OnResignActivation()
        {
        }
        

        #endregion

        
        /// <summary>
        /// Firebase messaging service found through the MESSAGING_EVENT intent filter. Each message
        /// goes to Airship so Airship pushes arrive over the same Firebase channel. Firebase hands
        /// new registration tokens to this service too: on a new token it builds a fresh
        /// PushHandler_droid, restores the stored tokens and saves the new one under the "Firebase"
        /// key.
        /// </summary>
        [Service]
        [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
        public class MyFirebaseMessagingService : FirebaseMessagingService
        {
            public override async void OnMessageReceived(RemoteMessage message)
            {
                // The base handling runs first, then Airship processes the message synchronously.
                base.OnMessageReceived(message);

                // Firebase and Urban Airship dual push functionality
                AirshipFirebaseIntegration.ProcessMessageSync(this, message);
                // End Firebase and Urban Airship dual push functionality
                
                
                if (message != null)
                {
                    var notification = message.GetNotification();
                }

                await Task.FromResult<object>(null);
            }

            public override async void OnNewToken(string s)
            {
                PushHandler_droid ph = new PushHandler_droid();
                await ph.RestoreTokens();
                ph.AddOrUpdateToken("Firebase", s, false);
                ph.SaveTokens();
            }
        }
        


        
        
    }
}
