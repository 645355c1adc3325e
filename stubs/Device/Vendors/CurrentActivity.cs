// Stands in for Plugin.CurrentActivity: after Init it follows the activity in front.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            private bool following;

            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
                if (following)
                    return;
                following = true;
                DeviceStandIn.Activities.Resumed += a => Activity = a;
            }
        }

        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
