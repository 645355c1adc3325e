using TorvaNia.Base.Services;
using UrbanAirship.Push;
using Xamarin.Forms;

namespace TorvaNia.Droid
{
    /// <summary>
    /// Takes Airship's push and notification callbacks to the app's IPushHandler: a received push
    /// may ask for data to be fetched, and an opened notification brings the app forward.
    /// </summary>
    public class UrbanAirshipListener : Java.Lang.Object, IPushListener, INotificationListener
    {
        private static IPushHandler PushHandler => DependencyService.Get<IPushHandler>();

        public void OnPushReceived(PushMessage message, bool notificationPosted)
        {
            PushHandler.HandleNotificationFetch(PushHandler.ParseNotification(message));
        }

        public void OnNotificationPosted(NotificationInfo notificationInfo)
        {
        }

        /// <summary>
        /// Returns false so Airship still opens the app and runs the push's own action.
        /// </summary>
        public bool OnNotificationOpened(NotificationInfo notificationInfo)
        {
            PushHandler.HandleRemoteNotification(PushHandler.ParseNotification(notificationInfo.Message));
            return false;
        }
    }
}
