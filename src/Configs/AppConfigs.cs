using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Configs
{
    /// <summary>
    /// Build settings of this app, read from the settings file shipped with it
    /// (Configs/AppConfigs.json, embedded); each public static field takes the value of the
    /// entry of the same name. Initialize then loads the brand from the web API.
    /// </summary>
    public static class AppConfigs
    {
        public static string ProductionUrl;
        public static string StagingUrl;
        public static string DebugUrl;
        public static ApiProductionLevel ProductionLevel;

        public static bool EnablePublicKeyPinning;
        public static bool EnableUrbanAirship;

        public static bool IsUnitedBrands;
        public static string AndroidAppKey;
        public static string AndroidStoreURL;
        public static string IOSAppKey;
        public static string IOSStoreURL;

        public static bool ShowHomeGroupLabels;

        public static bool IsRateAppEnabled;
        public static int EventsUntilPromptMin;
        public static int EventsUntilPromptMax;

        public static bool IsSynoLin;
        public static bool EnableFirstNameForRefill;
        public static bool IsBiometricsEnabled;
        public static bool IsUsingScandit;
        public static bool IsPrescriptionsFilledRefillable;
        public static bool EnableInternalTransfers;
        public static bool EnableCancelInProcess;

        // Also set from the brand's metadata (HomeController.ImportSettings).
        public static bool BarcodeScannerEnabled;
        public static bool IsSpecialPatientProfile;
        public static bool IsNdcDrugImageEnabled;
        public static TimeSpan PatientProfileLimit;

        /// <summary>
        /// This device and app version, sent with the brand request.
        /// </summary>
        public static BrandInfo BrandInfo;

        static AppConfigs()
        {
            var assembly = typeof(AppConfigs).Assembly;
            var name = assembly.GetManifestResourceNames().First(n => n.EndsWith("AppConfigs.json"));
            JObject settings;
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                settings = JObject.Parse(reader.ReadToEnd());
            }

            foreach (var field in typeof(AppConfigs).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (settings.TryGetValue(field.Name, out JToken value))
                {
                    field.SetValue(null, value.ToObject(field.FieldType));
                }
            }
        }

        /// <summary>
        /// Loads the brand (Company.GetBrand) and hands it to HomeController.ImportSettings. A
        /// failed request becomes the start-up error shown on the home page, over an empty brand;
        /// a brand that asks for an upgrade becomes the forced-upgrade alert.
        /// </summary>
        public static async Task Initialize()
        {
            const string deviceKey = "DeviceID";
            if (!Application.Current.Properties.ContainsKey(deviceKey))
            {
                Application.Current.Properties[deviceKey] = Guid.NewGuid().ToString();
            }

            BrandInfo = new BrandInfo
            {
                uidDeviceID = Guid.Parse(Application.Current.Properties[deviceKey].ToString()),
                vcAppVersion = typeof(AppConfigs).Assembly.GetName().Version.ToString(3),
            };

            // The alerts are those of this start.
            HomeController.SetStartupError(null);
            HomeController.SetForceUpgrade(null);

            CompanyInfo brand = null;
            try
            {
                var webApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
                var result = await webApi.Company.GetBrand(BrandInfo);
                if (result.error == true || result.data == null)
                {
                    HomeController.SetStartupError(new UserException("Error", result.errorMessage));
                }
                else
                {
                    brand = result.data;
                }
            }
            catch (Exception e)
            {
                HomeController.SetStartupError(e);
            }

            try
            {
                HomeController.ImportSettings(brand ?? new CompanyInfo());
            }
            catch (Exception e)
            {
                HomeController.SetStartupError(e);
            }

            if (brand != null && !string.IsNullOrEmpty(brand.vcForceUpgradeMessage))
            {
                HomeController.SetForceUpgrade(brand.vcForceUpgradeMessage);
            }
        }
    }
}
