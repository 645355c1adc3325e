using System;
using Android.Content;
using UrbanAirship;
using UrbanAirship.Push.Fcm;

namespace TorvaNia.Droid
{
    /// <summary>
    /// Fixes the Java-side class name as "torvania.TorvaNiaAutopilot", and changing it changes that
    /// name.
    /// </summary>
    [global::Android.Runtime.Register("torvania.TorvaNiaAutopilot")]
    public class TorvaNiaAutopilot : UrbanAirship.Autopilot
    {
        /// <summary>
        /// The first-run flag lives in this private preferences file, kept apart from Airship's own
        /// settings.
        /// </summary>
        private static readonly string NoBackupPreferences = "com.urbanairship.torvania.no_backup";
        private static readonly string FirstRunKey = "first_run";

        public override void OnAirshipReady(UAirship airship)
        {
            AirshipReady(airship);

            // Set notification and push listener
            var listener = new UrbanAirshipListener();
            // One listener object receives both notification and push callbacks.
            airship.PushManager.NotificationListener = listener;
            airship.PushManager.AddPushListener(listener);
        }

        /// <summary>
        /// Called when UrbanAirship is ready to handle requests.
        /// </summary>
        /// <param name="airship">Initialized instance of UrbanAirship.</param>
        public static void AirshipReady(UAirship airship)
        {
            // Set user notifications enabled at first run.
            Context context = UAirship.ApplicationContext;
            var sharedPreferences = context.GetSharedPreferences(NoBackupPreferences, FileCreationMode.Private);

            var firstRun = sharedPreferences.GetBoolean(FirstRunKey, true);
            // Only the very first launch switches user notifications on, so later launches keep
            // whatever the user chose. Apply writes the flag asynchronously.
            if (firstRun)
            {
                sharedPreferences.Edit().PutBoolean(FirstRunKey, false).Apply();
                airship.PushManager.UserNotificationsEnabled = true;
            }

            Console.WriteLine("Airship Push Token: "+airship.PushManager.PushToken);
        }

        public override AirshipConfigOptions CreateAirshipConfigOptions(Context context)
        {
            return base.CreateAirshipConfigOptions(context);
        }
    }
}
