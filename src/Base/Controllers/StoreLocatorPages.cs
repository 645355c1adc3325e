/*
 * Names the four store locator screens: search, list, map and details.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using TorvaNia.RxWebApi;


namespace TorvaNia.Base.Controllers
{
    public enum StoreLocatorPages
    {
        StoreSearch,
        StoreList,
        StoreMap,
        StoreDetails
    }
}
