/*
 * Turns server-supplied company metadata into process-wide settings, and builds the home page and
 * side menu from those settings. ImportSettings walks the metadata entries and matches each key
 * without regard to case. It pushes each value into static fields here, into AppConfigs and
 * Features, or into ProcessControllerFactory and StoreLocatorController. GetHomePage and
 * GetSideMenu read the chosen styles to pick a page or menu class. GetHomePage also reads the
 * startup error and upgrade message to decide which prompts the new page shows when it appears.
 * All state is static, so each call uses whatever has been imported or set by then.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaNia.Base.Views.Home;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using TorvaNia.Configs;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Newtonsoft.Json;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Serves as the process controller for the home process. Its only instance member returns a
    /// freshly built home page; everything else is static and needs no instance.
    /// </summary>
    public class HomeController : IAppProcessController
    {
        /// <summary>
        /// Home page layout used by GetHomePage. It stays StyleA until a mobileHomeStyle entry is
        /// imported.
        /// </summary>
        public static HomePageStyle CurrentHomePageStyle = HomePageStyle.StyleA;
        /// <summary>
        /// Side menu layout used by GetSideMenu. It starts as StyleC, but an imported sidemenuStyle
        /// entry with an unknown value sets it to StyleA, not back to StyleC.
        /// </summary>
        public static HomePageStyle CurrentSideMenuStyle = HomePageStyle.StyleC;
        /// <summary>
        /// A non-null value means an upgrade is required, and GetHomePage then attaches a repeating
        /// upgrade alert to the page.
        /// </summary>
        public static string ForceUpgradeMessage = null;
        /// <summary>
        /// A non-null value means startup failed. GetHomePage then attaches an alert with a
        /// translated message and leaves out the rating prompt.
        /// </summary>
        public static Exception StartupError = null;
        /// <summary>
        /// Last imported company record. The upgrade alert reads its platform-specific upgrade
        /// URLs, so it has to be set before that alert runs.
        /// </summary>
        public static CompanyInfo CompanyInfo;
        /// <summary>
        /// Stays 0 until a mobileHomeBannerRatio entry is imported.
        /// </summary>
        public static double BannerRatio;

        /// <summary>
        /// Wraps the synchronous GetHomePage in a completed task to fit the asynchronous controller
        /// contract; a new page is built on every call.
        /// </summary>
        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await Task.FromResult<Page>(GetHomePage());
        }

        /// <summary>
        /// Only records the message; it affects the next GetHomePage call, not a page already on
        /// screen.
        /// </summary>
        public static void SetForceUpgrade(string message)
        {
            ForceUpgradeMessage = message;
        }

        /// <summary>
        /// Like SetForceUpgrade, this only records the exception for the next GetHomePage call.
        /// </summary>
        public static void SetStartupError(Exception e)
        {
            StartupError = e;
        }

        /// <summary>
        /// Stores info for later reads and applies its metadata entries in list order, so when a
        /// key appears twice the later entry wins. A null MetaData list leaves every setting
        /// untouched, including the notification flags. JSON-valued keys are parsed with
        /// Newtonsoft. Malformed JSON throws out of this method, and the entries after it are not
        /// applied.
        /// </summary>
        public static void ImportSettings(CompanyInfo info) 
        {
            CompanyInfo = info;
            if (info.MetaData != null) {
                // The notification defaults are set before the loop so that rxNotifications and
                // healthNotifications entries can override them. Without those keys, rx
                // notifications end up off and health notifications on.
                info.bRxNotifications = false;
                info.bHealthNotifications = true;
                foreach (var md in info.MetaData)
                {
                    // Each entry is tested against every key in turn, and since all the keys
                    // differ, at most one block acts on a given entry. String.Compare with
                    // ignoreCase true lets "MOBILEHOMESTYLE" match here.
                    if (String.Compare(md.vcKeyName, "mobileHomeStyle", true) == 0) // case insensitive string match
                    {
                        // The value is upper-cased, so "b" and "B" both select StyleB. Any other
                        // value, such as "D", falls through to StyleA.
                        switch (md.vcStringValue.ToUpper()) {
                            case "A":
                                CurrentHomePageStyle = HomePageStyle.StyleA;
                                break;
                            case "B":
                                CurrentHomePageStyle = HomePageStyle.StyleB;
                                break;
                            case "C":
                                CurrentHomePageStyle = HomePageStyle.StyleC;
                                break;
                            default: // default to Style A
                                CurrentHomePageStyle = HomePageStyle.StyleA;
                                break;
                        }
                    } // end mobileHomeStyle

                    if (String.Compare(md.vcKeyName, "sidemenuStyle", true) == 0) // case insensitive string match
                    {
                        switch (md.vcStringValue.ToUpper())
                        {
                            case "A":
                                CurrentSideMenuStyle = HomePageStyle.StyleA;
                                break;
                            case "B":
                                CurrentSideMenuStyle = HomePageStyle.StyleB;
                                break;
                            case "C":
                                CurrentSideMenuStyle = HomePageStyle.StyleC;
                                break;
                            default: // default to Style A
                                CurrentSideMenuStyle = HomePageStyle.StyleA;
                                break;
                        }
                    } // end sidemenuStyle

                    if (String.Compare(md.vcKeyName, "mobileHomeBannerRatio", true) == 0) // case insensitive string match
                    {
                        // The value is taken as is, with no range check.
                        BannerRatio = md.fNumericValue;
                    } // end banner ratio

                    if (String.Compare(md.vcKeyName, "onePatientPerAccount", true) == 0) // case insensitive string match
                    {
                        // Flag entries read bIntValue: exactly 1 turns the feature on, and any
                        // other value, including 2, turns it off.
                        Features.IsOnePatientPerAccount = md.bIntValue == 1;
                    } // end onePatientPerAccount
                    
                    if (String.Compare(md.vcKeyName, "enableRichPush", true) == 0) // case insensitive string match
                    {
                        // enableRichPush and enableMessageCenter write the same Features flag, so
                        // whichever of the two comes later in MetaData decides its value.
                        Features.IsEnableUrbanAirship = md.bIntValue == 1;
                    } // end enableRichPush

                    if (String.Compare(md.vcKeyName, "enableMessageCenter", true) == 0) // case insensitive string match
                    {
                        Features.IsEnableUrbanAirship = md.bIntValue == 1;
                    } // end enableMessageCenter

                    if (String.Compare(md.vcKeyName, "patientProfileTimeout", true) == 0) // case insensitive string match
                    {
                        // The timeout is in milliseconds, taken from fNumericValue when that is
                        // positive and otherwise from bIntValue; for example, 300000 gives five
                        // minutes. If both are zero or negative, the existing limit is kept.
                        if(md.fNumericValue > 0) {
                            AppConfigs.PatientProfileLimit = TimeSpan.FromMilliseconds(md.fNumericValue);
                        } else if(md.bIntValue > 0) {
                            AppConfigs.PatientProfileLimit = TimeSpan.FromMilliseconds(md.bIntValue);
                        }
                    } // end patientProfileTimeout  

                    if (String.Compare(md.vcKeyName, "disableBarcodeScanner", true) == 0) // case insensitive string match
                    {
                        // This flag is inverted: a bIntValue of 0 enables the scanner, and any
                        // other value disables it.
                        AppConfigs.BarcodeScannerEnabled = md.bIntValue == 0;
                    } // end disableBarcodeScanner

                    if (String.Compare(md.vcKeyName, "feedbackEmail", true) == 0) // case insensitive string match
                    {
                        info.feedbackEmail = md.vcStringValue;
                    } // end feedback email

                    if (String.Compare(md.vcKeyName, "ratingEmail", true) == 0) // case insensitive string match
                    {
                        info.ratingEmail = md.vcStringValue;
                    } // end rating email

                    if (String.Compare(md.vcKeyName, "supportNumber", true) == 0) // case insensitive string match
                    {
                        // Two forms are kept: the raw value for display and a tel: form for
                        // dialing through a URL, so "123" becomes "tel:123".
                        info.supportNumber = "tel:" + md.vcStringValue;
                        info.supportNumberRaw = md.vcStringValue;
                    } // end support number 

                    if (String.Compare(md.vcKeyName, "supportNumberPrompt", true) == 0) // case insensitive string match
                    {
                        info.supportNumberPrompt = md.vcStringValue;
                    } // end support number prompt

                    if (String.Compare(md.vcKeyName, "passwordRequirements", true) == 0) // case insensitive string match
                    {
                        info.passwordRequirements = md.vcStringValue;
                    } // end passwordRequirements

                    if (String.Compare(md.vcKeyName, "hipaaUrl", true) == 0) // case insensitive string match
                    {
                        info.hipaaUrl = md.vcStringValue;
                    } // end hipaaUrl

                    if (String.Compare(md.vcKeyName, "specialPatientProfile", true) == 0) // case insensitive string match
                    {
                        AppConfigs.IsSpecialPatientProfile = md.bIntValue == 1;
                    } // end special patient profile

                    if (String.Compare(md.vcKeyName, "enableDrugImage", true) == 0) // case insensitive string match
                    {
                        AppConfigs.IsNdcDrugImageEnabled = md.bIntValue == 1;
                    } // end enable drug images

                    if (String.Compare(md.vcKeyName, "customAppProcesses", true) == 0) // case insensitive string match
                    {
                        // JSON-valued keys like this one are parsed into arrays and handed to
                        // ProcessControllerFactory, which holds the process, group and URL data
                        // that the menus later read.
                        AppProcess[] customProcesses = JsonConvert.DeserializeObject<AppProcess[]>(md.vcStringValue);
                        ProcessControllerFactory.AddCustomProcesses(customProcesses);
                    } // end custom processes

                    if (String.Compare(md.vcKeyName, "homePageGroups", true) == 0) // case insensitive string match
                    {
                        string[] homePageGroups = JsonConvert.DeserializeObject<string[]>(md.vcStringValue);
                        ProcessControllerFactory.SetHomePageGroups(homePageGroups);
                    } // end homePageGrops

                    if (String.Compare(md.vcKeyName, "sideMenuGroups", true) == 0) // case insensitive string match
                    {
                        string[] sideMenuGroups = JsonConvert.DeserializeObject<string[]>(md.vcStringValue);
                        ProcessControllerFactory.SetSideMenuGroups(sideMenuGroups);
                    } // end sideMenuGrops

                    if (String.Compare(md.vcKeyName, "overrideURLs", true) == 0) // case insensitive string match
                    {
                        OverrideURL[] overrides = JsonConvert.DeserializeObject<OverrideURL[]>(md.vcStringValue);
                        ProcessControllerFactory.SetOverrideURLs(overrides);
                    } // end override urls

                    if (String.Compare(md.vcKeyName, "openAppURLs", true) == 0) // case insensitive string match
                    {
                        OpenAppURL[] urls;
                        // When AppConfigs.IsUnitedBrands is set, the entry's JSON is ignored.
                        // Instead a single open-app target for the "Grocery" process is built from
                        // the app keys and store URLs in AppConfigs.
                        if (AppConfigs.IsUnitedBrands)
                        {
                            urls = new OpenAppURL[1];
                            urls[0] = new OpenAppURL
                            {
                                ProcessKey = "Grocery",
                                AndroidAppKey = AppConfigs.AndroidAppKey,
                                AndroidStoreURL = AppConfigs.AndroidStoreURL,
                                IOSAppKey = AppConfigs.IOSAppKey,
                                IOSStoreURL = AppConfigs.IOSStoreURL
                            };
                        }
                        else
                        {
                            urls = JsonConvert.DeserializeObject<OpenAppURL[]>(md.vcStringValue);
                        }
                        ProcessControllerFactory.SetOpenAppURLs(urls);
                    } // end open app  urls

                    if (String.Compare(md.vcKeyName, "storeLocatorFilters", true) == 0) // case insensitive string match
                    {
                        StoreLocatorFilter[] filters = JsonConvert.DeserializeObject<StoreLocatorFilter[]>(md.vcStringValue);
                        StoreLocatorController.SetFilters(filters);
                    } // end storeLocator filters

                    if (String.Compare(md.vcKeyName, "rxNotifications", true) == 0) // case insensitive string match
                    {
                        // Overrides the default set before the loop; only a value of 1 enables it.
                        info.bRxNotifications = (md.bIntValue == 1);
                    } // end rxNotifications

                    if (String.Compare(md.vcKeyName, "healthNotifications", true) == 0) // case insensitive string match
                    {
                        info.bHealthNotifications = (md.bIntValue == 1);
                    } // end healthNotifications

                    if (String.Compare(md.vcKeyName, "customMenuAOrderUpdate", true) == 0) // case insensitive string match
                    {
                        string[] orderUpdate = JsonConvert.DeserializeObject<string[]>(md.vcStringValue);
                        ProcessControllerFactory.SetMenuAOrder(orderUpdate);
                    } // custom_menu_order

                    if (String.Compare(md.vcKeyName, "customProcessOverride", true) == 0) // case insensitive string match
                    {
                        AppProcess[] customProcessOverride = JsonConvert.DeserializeObject<AppProcess[]>(md.vcStringValue);
                        ProcessControllerFactory.OverrideProcess(customProcessOverride);
                    } // custom_process_update
                }
            }
        }

        /// <summary>
        /// Builds a new home page of the current style on every call and attaches Appearing
        /// handlers that decide which prompt is shown. If a startup error and an upgrade message
        /// are both set, both handlers are attached. The rating prompt is attached only when
        /// neither is set. Appearing fires each time the page comes back into view, so these
        /// prompts can run again.
        /// </summary>
        public static Page GetHomePage() 
        {
            ContentPage page = null;

            // Any value outside the three styles falls back to HomePageA.
            switch (CurrentHomePageStyle) {
                case HomePageStyle.StyleA:
                    page = new HomePageA();
                    break;
                case HomePageStyle.StyleB:
                    page = new HomePageB();
                    break;
                case HomePageStyle.StyleC:
                    page = new HomePageC();
                    break;
                default:
                    page = new HomePageA();
                    break;
            }
            if(StartupError != null || ForceUpgradeMessage != null) { 
                // Error Prompts
                if(StartupError != null) { 
                    page.Appearing += async (sender, e) => 
                    {
                        // ShowAlert is reached through IHomePage, so each home page class needs to
                        // implement that interface for the prompt to appear.
                        var homePage = page as IHomePage;
                        // Translate the exception to a friendly message
                        string header;
                        string description;
                        // Fills the alert's header and description from the stored exception.
                        UserException.TranslateException(StartupError, out header, out description);
                        await homePage.ShowAlert(header, description);
                    };

                }
                
                if(ForceUpgradeMessage != null) {
                    page.Appearing += async (sender, e) => 
                    {
                        var homePage = page as IHomePage;
                        // The loop re-reads ForceUpgradeMessage after each alert. While it stays
                        // non-null, every dismissal shows the alert again and opens the upgrade
                        // URL for the platform. On platforms other than iOS and Android, only the
                        // alert repeats.
                        while(ForceUpgradeMessage != null) {
                            await homePage.ShowAlert("Upgrade Required!", ForceUpgradeMessage);
                            
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                NavController.OpenURL(CompanyInfo.vcUpgradeURLiOS);
                            } else if (Device.RuntimePlatform == Device.Android) {
                                NavController.OpenURL(CompanyInfo.vcUpgradeURLAndroid);
                            }
                        }
                    };
                } 
            } else {
                // With no startup error and no upgrade pending, each appearance asks RateApp
                // whether the rating dialog is due.
                page.Appearing += async (sender, e) => 
                {
                    // Rating Dialog
                    var homePage = page as IHomePage;
                    if(TorvaNia.Base.Services.RateApp.NeedToShowRatingPrompt()) 
                    {
                        int result = await homePage.ShowAppRateDialog();
                       
                        bool isRatedOrFeedback;
                        // HandleDialogAnswer acts on the dialog result and reports through
                        // isRatedOrFeedback whether rating or feedback went through. When it did
                        // not, the user is told feedback is unavailable.
                        TorvaNia.Base.Services.RateApp.HandleDialogAnswer(result, out isRatedOrFeedback);
                        if (!isRatedOrFeedback)
                        {
                            await homePage.ShowAlert("Cannot Leave Feedback", "We are sorry, but leaving feedback is unavailable at this time.");
                        }
                    }
                };
            }
            
            return page;
        }

        /// <summary>
        /// Delegates to ProcessControllerFactory, the same object ImportSettings configures with
        /// homePageGroups and related entries.
        /// </summary>
        public static List<AppProcess> GetHomeMenuItems()
        {
            return ProcessControllerFactory.GetHomePageProcesses();
        }

        /// <summary>
        /// Returns a new menu on each call, chosen by CurrentSideMenuStyle; values outside the
        /// three styles get MenuA.
        /// </summary>
        public static IMenu GetSideMenu() {
            switch (CurrentSideMenuStyle) {
                case HomePageStyle.StyleA:
                    return new MenuA();
                case HomePageStyle.StyleB:
                    return new MenuB();
                case HomePageStyle.StyleC:
                    return new MenuC();
                default:
                    return new MenuA();
            }
        }

        /// <summary>
        /// Delegates to ProcessControllerFactory, which ImportSettings configures through
        /// sideMenuGroups.
        /// </summary>
        public static List<AppProcess> GetSideMenuItems()
        {
            return ProcessControllerFactory.GetSideMenuProcesses();
        }
    }
}
