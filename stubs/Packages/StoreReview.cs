// Stands in for Plugin.StoreReview (not served here): opening the app's page in the store,
// which the device screen shows. Only the members the app calls.
using PackagesStandIn;

namespace Plugin.StoreReview
{
    public class StoreReviewImplementation
    {
        public void OpenStoreReviewPage(string appId)
        {
            DeviceActions.Report($"Opened the store review page of {appId}");
        }
    }
}
