/*
 * Names the transfer flow's screens: patient and old pharmacy info, photo review, store search,
 * list and detail, review, submitted.
 */
using Xamarin.Forms;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Controllers
{
    public enum TransferPages
    {
        PatientInfo,
        OldPharmacyInfo,
        PhotoReview,
        StoreSearch,
        StoreList,
        StoreDetail,
        Review,
        Submitted
    }
}
