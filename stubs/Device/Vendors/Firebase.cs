// Stands in for Firebase on the device (Firebase.Messaging, Firebase.Iid, Firebase.Analytics) and
// the Google Play services task it answers with (Android.Gms.Tasks). An FCM message arriving is
// handed to the app's messaging service (the one with the MESSAGING_EVENT intent filter), and so
// is the install's token when the process starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener : IJavaObject
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public interface IOnCompleteListener : IJavaObject
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished task; each listener added hears the outcome afterwards on the UI thread.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            Result = result;
            Exception = exception;
        }

        public bool IsComplete => true;
        public bool IsSuccessful => Exception == null;
        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (IsSuccessful)
                DeviceStandIn.Activities.OnUiThread(() => listener.OnSuccess(Result), post: true);
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            if (!IsSuccessful)
                DeviceStandIn.Activities.OnUiThread(() => listener.OnFailure(Exception), post: true);
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            DeviceStandIn.Activities.OnUiThread(() => listener.OnComplete(this), post: true);
            return this;
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>This install's FCM registration token.</summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public class Notification : Java.Lang.Object
        {
        }

        internal RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }

        /// <summary>The stand-in's messages are data messages, which carry no notification part.</summary>
        public Notification GetNotification() => null;
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        private readonly HashSet<string> topics = new HashSet<string>();

        /// <summary>The topics this device receives.</summary>
        public IReadOnlyCollection<string> Topics => topics;

        internal void Clear() => topics.Clear();

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            topics.Add(topic);
            return new Android.Gms.Tasks.Task(null, null);
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        /// <summary>The events logged, in order, with their parameters.</summary>
        public List<KeyValuePair<string, Bundle>> Events { get; } = new List<KeyValuePair<string, Bundle>>();

        public string CurrentScreen { get; private set; }

        public void LogEvent(string name, Bundle parameters)
        {
            lock (Events)
                Events.Add(new KeyValuePair<string, Bundle>(name, parameters));
        }

        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) => CurrentScreen = screenName;

        internal void Clear()
        {
            lock (Events)
                Events.Clear();
            CurrentScreen = null;
        }
    }
}

namespace DeviceStandIn
{
    /// <summary>What Google Play services do for the app: hand it its token and its FCM messages.</summary>
    public static class Fcm
    {
        private const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        /// <summary>The app's services that listen for any of the given intent actions.</summary>
        private static IEnumerable<Firebase.Messaging.FirebaseMessagingService> Services(params string[] actions)
        {
            return Activities.LoadedTypes()
                .Where(t => t.IsSubclassOf(typeof(Firebase.Messaging.FirebaseMessagingService)) && !t.IsAbstract
                            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Intersect(actions).Any()))
                .Select(t => (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(t));
        }

        /// <summary>At process start the install's token goes to the messaging services.</summary>
        internal static void HandOutToken()
        {
            foreach (var service in Services(MessagingEvent))
                service.OnNewToken(Firebase.Iid.FirebaseInstanceId.Instance.Token);
        }

        /// <summary>A push arriving as an FCM data message: a JSON object whose values become the message's data.</summary>
        public static void Deliver(string json)
        {
            var data = new Dictionary<string, string>();
            using (var doc = JsonDocument.Parse(json))
                foreach (var p in doc.RootElement.EnumerateObject())
                    data[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            var message = new Firebase.Messaging.RemoteMessage(data);
            Activities.OnUiThread(() =>
            {
                foreach (var service in Services(MessagingEvent))
                    service.OnMessageReceived(message);
            });
        }
    }
}
