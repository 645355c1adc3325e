// Stands in for the Urban Airship SDK (UrbanAirship.*): take-off through the app's Autopilot when
// the process starts, the channel, the named user, the push manager with its push and notification
// listeners, the Firebase hand-over, and the Message Center with its inbox and screen.
// An Airship push is a flat JSON object of strings: "alert" (the notification text), "title", and
// "_uamid" when the push carries a Message Center message; every key is one of the push's extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using UrbanAirship.MessageCenter;
using UrbanAirship.Push;

namespace UrbanAirship
{
    public class AirshipConfigOptions : Java.Lang.Object
    {
    }

    /// <summary>
    /// Named in the app's manifest; the SDK creates it when the process starts and takes off with
    /// its options, then hands it the ready instance.
    /// </summary>
    public abstract class Autopilot : Java.Lang.Object
    {
        public virtual AirshipConfigOptions CreateAirshipConfigOptions(Context context) => new AirshipConfigOptions();

        public virtual void OnAirshipReady(UAirship airship)
        {
        }

        /// <summary>Takes off once with the app's Autopilot subclass, if the app has one.</summary>
        public static void AutomaticTakeOff(Context context)
        {
            if (UAirship.IsFlying)
                return;
            var type = DeviceStandIn.Activities.LoadedTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(Autopilot)) && !t.IsAbstract);
            if (type == null)
                return;
            var autopilot = (Autopilot)Activator.CreateInstance(type);
            UAirship.TakeOff(context, autopilot.CreateAirshipConfigOptions(context));
            autopilot.OnAirshipReady(UAirship.Shared());
        }
    }

    public class NamedUser : Java.Lang.Object
    {
        public string Id { get; set; }
    }

    public class AirshipChannel : Java.Lang.Object
    {
        public string Id { get; internal set; }
    }

    public class UAirship : Java.Lang.Object
    {
        private static UAirship shared;

        private UAirship() { }

        /// <summary>The channel is registered once per install; it outlives the process.</summary>
        private static readonly string channelId = Guid.NewGuid().ToString();

        internal static bool IsFlying => shared != null;

        /// <summary>The process ended; the next process takes off again.</summary>
        internal static void Land() => shared = null;

        public static Context ApplicationContext { get; private set; }

        public PushManager PushManager { get; } = new PushManager();
        public AirshipChannel Channel { get; } = new AirshipChannel();
        public NamedUser NamedUser { get; } = new NamedUser();

        /// <summary>The instance after take-off; asking before take-off is an error.</summary>
        public static UAirship Shared()
        {
            return shared ?? throw new InvalidOperationException("Take off must be called before shared()");
        }

        /// <summary>Take-off registers the device: the channel gets its id and push its FCM token.</summary>
        internal static void TakeOff(Context context, AirshipConfigOptions options)
        {
            ApplicationContext = context;
            shared = new UAirship();
            shared.Channel.Id = channelId;
            shared.PushManager.PushToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
        }
    }
}

namespace UrbanAirship.Push
{
    public interface IPushListener : Android.Runtime.IJavaObject
    {
        void OnPushReceived(PushMessage message, bool notificationPosted);
    }

    public interface INotificationListener : Android.Runtime.IJavaObject
    {
        void OnNotificationPosted(NotificationInfo notificationInfo);

        /// <summary>True when the app handled the tap itself; otherwise Airship opens the app and runs the push's action.</summary>
        bool OnNotificationOpened(NotificationInfo notificationInfo);
    }

    public class PushMessage : Java.Lang.Object
    {
        private readonly IDictionary<string, string> data;

        internal PushMessage(IDictionary<string, string> data) { this.data = data; }

        private string Get(string key) => data.TryGetValue(key, out var v) ? v : null;

        public string Alert => Get("alert");
        public string Title => Get("title");
        public string RichPushMessageId => Get("_uamid");

        /// <summary>All the push's extras, each a string.</summary>
        public Bundle PushBundle
        {
            get
            {
                var bundle = new Bundle();
                foreach (var pair in data)
                    bundle.PutString(pair.Key, pair.Value);
                return bundle;
            }
        }
    }

    public class NotificationInfo : Java.Lang.Object
    {
        internal NotificationInfo(PushMessage message) { Message = message; }

        public PushMessage Message { get; }
    }

    public class PushManager : Java.Lang.Object
    {
        private readonly List<IPushListener> pushListeners = new List<IPushListener>();
        private readonly List<NotificationInfo> posted = new List<NotificationInfo>();

        public bool UserNotificationsEnabled { get; set; }
        public bool PushEnabled { get; set; } = true;
        public string PushToken { get; internal set; }
        public INotificationListener NotificationListener { get; set; }

        /// <summary>The notifications in the phone's notification shade.</summary>
        public IReadOnlyList<NotificationInfo> ActiveNotifications => posted;

        public void AddPushListener(IPushListener listener) => pushListeners.Add(listener);

        /// <summary>
        /// A push arriving: dropped while push is disabled; otherwise its Message Center message goes
        /// to the inbox, a notification is posted when user notifications are on and it has an alert,
        /// and the listeners hear of it.
        /// </summary>
        internal void Deliver(PushMessage message)
        {
            if (!PushEnabled)
                return;
            if (message.RichPushMessageId != null)
                MessageCenterClass.Shared().Inbox.Add(new Message(message.RichPushMessageId, message.Title ?? message.Alert, message.Alert));
            NotificationInfo info = null;
            if (UserNotificationsEnabled && !string.IsNullOrEmpty(message.Alert))
            {
                info = new NotificationInfo(message);
                posted.Add(info);
                DeviceStandIn.ScreenLink.Show("Notification: " + (message.Title != null ? message.Title + ": " : "") + message.Alert);
                NotificationListener?.OnNotificationPosted(info);
            }
            foreach (var listener in pushListeners.ToList())
                listener.OnPushReceived(message, info != null);
        }

        /// <summary>The text screen's "notification &lt;text&gt;": taps the posted notification showing that text.</summary>
        internal static string TapNotification(string text)
        {
            var manager = UAirship.IsFlying ? UAirship.Shared().PushManager : null;
            var info = manager?.posted.LastOrDefault(n => (n.Message.Title + " " + n.Message.Alert).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (info == null)
                throw new DeviceStandIn.ScreenException($"No notification shows \"{text}\".");
            manager.OpenNotification(info);
            return "Opened the notification " + info.Message.Alert;
        }

        /// <summary>
        /// The user taps a posted notification: the listener may handle it; otherwise the app comes
        /// to the front and a Message Center message is shown.
        /// </summary>
        internal void OpenNotification(NotificationInfo info)
        {
            posted.Remove(info);
            if (NotificationListener != null && NotificationListener.OnNotificationOpened(info))
                return;
            if (info.Message.RichPushMessageId != null)
                MessageCenterClass.Shared().ShowMessage(info.Message.RichPushMessageId);
        }
    }
}

namespace UrbanAirship.Push.Fcm
{
    public static class AirshipFirebaseIntegration
    {
        /// <summary>Hands an FCM message to Airship, which treats it as its push once it has taken off.</summary>
        public static void ProcessMessageSync(Context context, Firebase.Messaging.RemoteMessage message)
        {
            if (UAirship.IsFlying && message != null)
                UAirship.Shared().PushManager.Deliver(new PushMessage(message.Data));
        }
    }
}

namespace UrbanAirship.MessageCenter
{
    public class Message : Java.Lang.Object
    {
        internal Message(string id, string title, string body) { MessageId = id; Title = title; Body = body; }

        public string MessageId { get; }
        public string Title { get; }
        public string Body { get; }
    }

    public class Inbox : Java.Lang.Object
    {
        private readonly List<Message> messages = new List<Message>();

        public IList<Message> Messages => messages.ToList();

        public Message GetMessage(string id) => messages.FirstOrDefault(m => m.MessageId == id);

        internal void Clear() => messages.Clear();

        internal void Add(Message message)
        {
            messages.RemoveAll(m => m.MessageId == message.MessageId);
            messages.Insert(0, message);
        }
    }

    public class MessageCenterClass : Java.Lang.Object
    {
        private static readonly MessageCenterClass shared = new MessageCenterClass();

        public static MessageCenterClass Shared() => shared;

        public Inbox Inbox { get; } = new Inbox();

        /// <summary>Opens Airship's Message Center screen over the app.</summary>
        public void ShowMessageCenter() => ShowMessage(null);

        internal void ShowMessage(string messageId)
        {
            MessageCenterActivity.OpenMessageId = messageId;
            Application.Context.StartActivity(new Intent(Application.Context, typeof(MessageCenterActivity)).AddFlags(ActivityFlags.NewTask));
        }
    }

    /// <summary>Airship's own screen: the inbox list; a tapped message shows its text.</summary>
    [Activity(Label = "Message Center")]
    public class MessageCenterActivity : Activity
    {
        internal static string OpenMessageId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var message = OpenMessageId == null ? null : MessageCenterClass.Shared().Inbox.GetMessage(OpenMessageId);
            OpenMessageId = null;
            if (message != null)
                ShowMessage(message);
            else
                ShowInbox();
        }

        private void ShowInbox()
        {
            var list = new Android.Widget.RelativeLayout(this);
            var messages = MessageCenterClass.Shared().Inbox.Messages;
            if (messages.Count == 0)
                list.AddView(new Android.Widget.TextView(this) { Text = "No messages" }, new Android.Views.ViewGroup.LayoutParams(-1, -2));
            foreach (var m in messages)
            {
                var row = new Android.Widget.TextView(this) { Text = m.Title };
                row.Click += (s, e) => ShowMessage(m);
                list.AddView(row, new Android.Views.ViewGroup.LayoutParams(-1, -2));
            }
            SetContentView(list);
        }

        private void ShowMessage(Message message)
        {
            var page = new Android.Widget.RelativeLayout(this);
            page.AddView(new Android.Widget.TextView(this) { Text = message.Title }, new Android.Views.ViewGroup.LayoutParams(-1, -2));
            page.AddView(new Android.Widget.TextView(this) { Text = message.Body }, new Android.Views.ViewGroup.LayoutParams(-1, -2));
            SetContentView(page);
        }
    }
}
