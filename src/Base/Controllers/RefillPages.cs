/*
 * Enumerates the refill flow's pages: store selection, contact details, Rx number entry or
 * scanning, autofill, pickup time, review, result and store lookup.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Controllers
{
    public enum RefillPages
    {
        SelectStore,
        ContactInfo,
        RxNumbers,
        Scanner,
        Autofill,
        PickupTime,
        Review,
        Result,
        Locator,
        StoreList,
        StoreDetail
    }
}
