using System;
using System.Threading.Tasks;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// The features the company has turned on (Company.GetFeatures, a FeatureMask as text) and the
    /// feature switches from the brand's metadata.
    /// </summary>
    public static class Features
    {
        public static FeatureMask FeatureMask = FeatureMask.None;

        public static bool IsOnePatientPerAccount;

        /// <summary>
        /// The brand's rich-push / message-center switch; it is the flag the push, analytics and
        /// message-center code read (AppConfigs.EnableUrbanAirship).
        /// </summary>
        public static bool IsEnableUrbanAirship
        {
            get { return AppConfigs.EnableUrbanAirship; }
            set { AppConfigs.EnableUrbanAirship = value; }
        }

        public static bool IsEnableRxTransfer { get { return FeatureMask.HasFlag(FeatureMask.RxTransfer); } }
        public static bool IsEnableRxAccount { get { return FeatureMask.HasFlag(FeatureMask.RxAccount); } }
        public static bool IsEnableRefillPickupTime { get { return FeatureMask.HasFlag(FeatureMask.RefillPickupTime); } }
        public static bool IsEnableGrocery { get { return FeatureMask.HasFlag(FeatureMask.Grocery); } }

        /// <summary>
        /// The pharmacy system behind the account is PRILALIO unless it is SynoLin.
        /// </summary>
        public static bool IsPRILALIO { get { return !AppConfigs.IsSynoLin; } }

        public static async Task Initialize()
        {
            try
            {
                var webApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
                var result = await webApi.Company.GetFeatures();
                if (result.error == true)
                {
                    Diagnostics.Analytics.LogError(result.errorMessage, "Features.Initialize");
                    return;
                }

                if (Enum.TryParse(result.data, true, out FeatureMask mask))
                {
                    FeatureMask = mask;
                }
            }
            catch (Exception e)
            {
                Diagnostics.Analytics.LogException(e, "Features.Initialize");
            }
        }
    }
}
