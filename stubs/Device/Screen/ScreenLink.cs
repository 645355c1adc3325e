// Stand-in glue (no vendor counterpart): how the Android stand-in tells the text screen what the
// phone shows outside the Forms pages: a native activity came to the front, or a line such as a
// notification or "Opens …" that the phone shows.
using Android.App;

namespace DeviceStandIn
{
    public static class ScreenLink
    {
        /// <summary>The phone shows a message outside the app's pages (notification, app opened…).</summary>
        public static void Show(string line) => Phone.DeviceShows(line);

        /// <summary>The activity in front changed (null when the app has closed).</summary>
        public static void TopChanged(Activity activity) => Phone.ActivityChanged(activity);
    }
}
