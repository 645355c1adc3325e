using System;
using System.Net.Http;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using TorvaNia.Droid;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

[assembly: Dependency(typeof(WebApi))]
namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The web API clients, one per controller, all on one HttpClient and the base URL of the
    /// current production level. Registered with DependencyService, so the controllers'
    /// DependencyService.Get&lt;IWebApi&gt;() finds it.
    /// </summary>
    public class WebApi : IWebApi
    {
        /// <summary>
        /// Sent with every POST as X-ProductionLevel; the debug screen changes it, then calls
        /// UpdateUrls.
        /// </summary>
        public static ApiProductionLevel ProductionLevel = AppConfigs.ProductionLevel;

        public IAccount Account { get; private set; }
        public ICompany Company { get; private set; }
        public IContact Contact { get; private set; }
        public IDownload Download { get; private set; }
        public IPatient Patient { get; private set; }
        public IRefill Refill { get; private set; }
        public IStore Store { get; private set; }

        public WebApi()
        {
            UpdateUrls();
        }

        /// <summary>
        /// The base URL of the current production level; it ends with "/".
        /// </summary>
        static string GetBaseUrl()
        {
            switch (ProductionLevel)
            {
                case ApiProductionLevel.Staging:
                    return AppConfigs.StagingUrl;
                case ApiProductionLevel.Debug:
                    return AppConfigs.DebugUrl;
                default:
                    return AppConfigs.ProductionUrl;
            }
        }

        /// <summary>
        /// The host of the API, whose certificate the pinning checks.
        /// </summary>
        public static string GetBaseUrlDomain()
        {
            return new Uri(GetBaseUrl()).Host;
        }

        /// <summary>
        /// Rebuilds the clients for the current production level and the "UseProxy" setting
        /// (use the device's proxy, for debugging). With public key pinning on, the connection
        /// goes through PinningHandler.
        /// </summary>
        public void UpdateUrls()
        {
            string baseUrl = GetBaseUrl();
            HttpClientHandler handler = AppConfigs.EnablePublicKeyPinning ? new PinningHandler() : new HttpClientHandler();
            handler.UseProxy = Application.Current != null && MiscUtils.GetAppBoolProperty("UseProxy");
            var httpClient = new HttpClient(handler);

            Account = new Account(baseUrl, httpClient);
            Company = new Company(baseUrl, httpClient);
            Contact = new Contact(baseUrl, httpClient);
            Download = new Download(baseUrl, httpClient);
            Patient = new Patient(baseUrl, httpClient);
            Refill = new Refill(baseUrl, httpClient);
            Store = new Store(baseUrl, httpClient);
        }
    }
}
