using Xamarin.Forms;
using TorvaNia.Base.Models;
using TorvaNia.Base.ViewModels.Refill;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views.Refill;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;
using TorvaNia.Base.Settings;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Values are implicit from 0, PatientInfo to Submitted. Inserting a member renumbers the later
    /// ones.
    /// </summary>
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
