/*
 * Runs the store search part of the app. It finds stores by coordinates, ZIP code, device location
 * or geocoded address, and returns the result from the server's store lookup. The navigation
 * handlers switch on the model's Process value, cast ProcessModel to the matching refill, transfer
 * or patient model, adjust its flags and resume that flow through its controller. Store choices
 * are kept as JSON app properties: "selectStore" for a favorite and "currentSelectedStore" for a
 * temporary pick. TryGetCurrentStore reads them back, with the temporary pick taking priority. The
 * search filters live in a static field shared by every caller.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Controllers
{
    public class StoreLocatorController : IAppProcessController
    {
        /// <summary>
        /// Resolved once. If no IWebApi is registered with DependencyService, the mockup
        /// implementation is used.
        /// </summary>
        private static IWebApi webApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();

        /// <summary>
        /// The process is ignored. The synchronously built search page is wrapped in a completed
        /// task.
        /// </summary>
        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await Task.FromResult(StoreLocatorController.ShowStoreSearch());
        }

        #region Navigation
        /// <summary>
        /// Backing out of the list clears bGotAddress before rebuilding the search page. Backing
        /// out of details only clears bStoreSelected and pops.
        /// </summary>
        public static async Task BackBtnClicked(StoreLocatorPages currentPage, StoreLocatorModel data)
        {
            switch (currentPage)
            {
                case StoreLocatorPages.StoreSearch:
                    {
                        await BackStoreSearchClicked(data);
                        break;
                    }
                case StoreLocatorPages.StoreList:
                    {
                        data.bGotAddress = false;
                        NavController.SwitchPage(ShowStoreSearch(data), false, 1);
                        break;
                    }
                case StoreLocatorPages.StoreDetails:
                    {
                        data.bStoreSelected = false;
                        NavController.PopPage();
                        break;
                    }
                default:
                    NavController.GoHome();
                    break;
            }
        }
        /// <summary>
        /// ProcessModel must be the model type matching Process, or the cast throws
        /// InvalidCastException. Each branch replaces the search page with a single page removed.
        /// </summary>
        public static async Task BackStoreSearchClicked(StoreLocatorModel data)
        {
            switch (data.Process)
            {
                case MainProcesses.Refill:
                    {
                        RefillModel rData = (RefillModel)data.ProcessModel;
                        // With a store already chosen, the store step is marked done and
                        // RefillController.GetNextPage moves past it. Without one, the Rx number
                        // step is reopened, which sends the user back to the Rx numbers page.
                        if (rData.SelectedStore != null)
                        {
                            rData.IsFinishedSelectStore = true; //Will have the data we need for the next step!
                        }
                        else
                        {
                            rData.IsFinishedSelectStore = false;
                            rData.IsFinishedRxNumber = false;
                        }

                        var page = await RefillController.GetNextPage(rData);
                        NavController.SwitchPage(page, false, 1);
                        break;
                    }
                case MainProcesses.Transfer:
                    {
                        TransferModel tData = (TransferModel)data.ProcessModel;
                        // Clearing the old pharmacy flag makes TransferController reopen that
                        // step.
                        tData.IsFinishedOldPharmacyInfo = false;

                        var page = TransferController.GetNextPage(tData);
                        NavController.SwitchPage(page, false, 1);
                        break;
                    }
                case MainProcesses.Patient:
                    {
                        // The patient flow carries either an AddPatientModel or, in every other
                        // case, a CreateAccountModel. The create-account model has IsEnteredInfo
                        // cleared so its entry step is shown again.
                        if (data.ProcessModel is AddPatientModel)
                        {
                            AddPatientModel accData = (AddPatientModel)data.ProcessModel;
                            var page = AccountController.ShowAddPatient(accData);
                            NavController.SwitchPage(page, false, 1);
                        }
                        else
                        {
                            CreateAccountModel accData = (CreateAccountModel)data.ProcessModel;
                            accData.IsEnteredInfo = false;

                            var page = await AccountController.CreateAccountControl(accData);
                            NavController.SwitchPage(page, false, 1);
                        }
                        break;
                    }
                default:
                    NavController.GoHome();
                    break;
            }
        }

        /// <summary>
        /// Refill and transfer clear their store-related flag and go home. The patient branches
        /// behave exactly as the back handler does.
        /// </summary>
        public static async Task CancelStoreSearchClicked(StoreLocatorModel data)
        {
            switch (data.Process)
            {
                case MainProcesses.Refill:
                    {
                        RefillModel rData = (RefillModel)data.ProcessModel;
                        rData.IsFinishedSelectStore = false;
                        NavController.GoHome();
                        break;
                    }
                case MainProcesses.Transfer:
                    {
                        TransferModel tData = (TransferModel)data.ProcessModel;
                        tData.IsFinishedOldPharmacyInfo = false;
                        NavController.GoHome();
                        break;
                    }
                case MainProcesses.Patient:
                    {
                        if (data.ProcessModel is AddPatientModel)
                        {
                            AddPatientModel accData = (AddPatientModel)data.ProcessModel;
                            var page = AccountController.ShowAddPatient(accData);
                            NavController.SwitchPage(page, false, 1);
                        }
                        else
                        {
                            CreateAccountModel accData = (CreateAccountModel)data.ProcessModel;
                            accData.IsEnteredInfo = false;

                            var page = await AccountController.CreateAccountControl(accData);
                            NavController.SwitchPage(page, false, 1);
                        }
                        break;
                    }
                default:
                    NavController.GoHome();
                    break;
            }
        }

        /// <summary>
        /// Refill and transfer save the store as the favorite without asking. Patient flows show a
        /// dialog to choose between a favorite and a one-time selection. In every case the chosen
        /// store is copied into the process model before the flow resumes.
        /// </summary>
        public static async Task SaveAsFavorite(StoreLocatorModel data, BasePage page)
        {
            string title = AppResources.Get("StoreDetails_SavePrompt_Title");
            string message = AppResources.Get("StoreDetails_SavePrompt_Message");
            int popCount = 1;

            switch (data.Process)
            {
                case MainProcesses.Refill:
                    {
                        RefillModel rData = (RefillModel)data.ProcessModel;

                        // Saving "selectStore" and removing "currentSelectedStore" makes
                        // TryGetCurrentStore return this favorite from now on.
                        MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                        Application.Current.Properties.Remove("currentSelectedStore");

                        rData.SelectedStore = data.currentSelectedStore;
                        // With SelectedStore set and the flag true, GetNextPage skips the store
                        // step unless the Rx number step is still unfinished.
                        rData.IsFinishedSelectStore = true; //Will have the data we need for the next step!

                        var newPage = await RefillController.GetNextPage(rData);
                        NavController.SwitchPage(newPage, true, popCount);
                        break;
                    }
                case MainProcesses.Transfer:
                    {
                        TransferModel rData = (TransferModel)data.ProcessModel;

                        MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                        Application.Current.Properties.Remove("currentSelectedStore");

                        rData.SelectedStore = data.currentSelectedStore;
                        rData.IsFinishedSelectStore = true; //Will have the data we need for the next step!

                        var newPage = TransferController.GetNextPage(rData);
                        NavController.SwitchPage(newPage, true, popCount);
                        break;
                    }
                case MainProcesses.Patient:
                    {
                        if (data.ProcessModel is AddPatientModel)
                        {
                            AddPatientModel patientData = (AddPatientModel)data.ProcessModel;

                            // Confirming saves the store as the favorite. Declining stores it only
                            // as the current selection, which TryGetCurrentStore prefers over the
                            // favorite.
                            bool selection = await page.ShowDialogWithFontIcon(title, message, "I", "DialogBox_FontIconStyle");

                            if (selection)
                            {
                                MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                                Application.Current.Properties.Remove("currentSelectedStore");
                            }
                            else
                            {
                                MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                            }

                            patientData.SelectedStore = data.currentSelectedStore;

                            var newPage = AccountController.ShowAddPatient(patientData);
                            NavController.SwitchPage(newPage, false, 1);
                        }
                        else if (data.ProcessModel is CreateAccountModel)
                        {
                            CreateAccountModel accountData = (CreateAccountModel)data.ProcessModel;

                            bool selection = await page.ShowDialogWithFontIcon(title, message, "I", "DialogBox_FontIconStyle");

                            if (selection)
                            {
                                MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                                Application.Current.Properties.Remove("currentSelectedStore");
                                // IsStoreSetToFavorite is only set when the user confirmed the
                                // favorite prompt.
                                accountData.IsStoreSetToFavorite = true;
                            }
                            else
                            {
                                MiscUtils.UpdateAppProperty("currentSelectedStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                            }

                            accountData.SelectedStore = data.currentSelectedStore;
                            // These flags mark the store and search address as chosen and reopen
                            // the info entry step before CreateAccountControl builds the next
                            // page.
                            accountData.IsNewStoreSelected = true;
                            accountData.IsGotSearchAddress = true;
                            accountData.IsEnteredInfo = false;

                            var newPage = await AccountController.CreateAccountControl(accountData);
                            NavController.SwitchPage(newPage, true, popCount);
                        }
                        break;
                    }
                default:
                    {
                        // Here the favorite is saved without removing "currentSelectedStore", so
                        // an existing temporary pick still takes priority in TryGetCurrentStore.
                        MiscUtils.UpdateAppProperty("selectStore", JsonConvert.SerializeObject(data.currentSelectedStore));
                        NavController.GoHome();
                        break;
                    }
            }
        }
        #endregion

        #region Data Controller
        public static ContentPage ShowStoreSearch(StoreLocatorModel data = null)
        {
            // A null model is replaced by StoreLocatorModel.GetDefault().
            data = data == null ? StoreLocatorModel.GetDefault() : data;
            return new StoreSearch(data);
        }
        public static void ShowStoreDetail(StoreLocatorModel data)
        {
            // The details page is pushed only when bSelectedForDetails is false.
            if (data.bSelectedForDetails == false)
            {
                NavController.PushPage(new StoreDetails(data));
            }
        }

        public static ContentPage ShowStoreList(StoreLocatorModel data)
        {
            // A null model, null list or empty list throws a UserException instead of showing an
            // empty list page.
            if (data == null || data.currentStoreList == null || data.currentStoreList.Length == 0)
            {
                throw new UserException("Alert", "No Stores!");
            }

            return new StoreList(data);
        }

        /// <summary>
        /// Coordinates are sent as floats with the locale fixed to "en-US". A server error becomes
        /// a UserException titled "Error".
        /// </summary>
        public static async Task<CompanyStore[]> GetStores(float latitude, float longitude)
        {
            StoreLookupInfo info = new StoreLookupInfo();
            info.fLatitude = latitude;
            info.fLongitude = longitude;
            info.vcLocale = "en-US";

            var result = await webApi.Store.GetStores(info);

            if (result.error == true)
            { //Something went bad.
                throw new UserException("Error", result.errorMessage);
            }
            return result.data;
        }

        /// <summary>
        /// The ZIP code is passed to the server as given, with the locale fixed to "en-US".
        /// </summary>
        public static async Task<CompanyStore[]> GetStoresByZip(string vcZIPCode)
        {
            var info = new StoreLookupInfo();
            info.vcZIPCode = vcZIPCode;
            info.vcLocale = "en-US";

            var result = await webApi.Store.GetStoresByZip(info);

            if (result.error == true)
            { //Something went bad.
                throw new UserException("Error", result.errorMessage);
            }
            return result.data;
        }

        /// <summary>
        /// Uses the last known position rather than requesting a new fix. A null position shows the
        /// network message when geolocation is enabled, and the location error otherwise.
        /// </summary>
        public static async Task<CompanyStore[]> GetStoresByCurrentLocation()
        {
            try
            {
                if (CrossGeolocator.Current.IsGeolocationAvailable == true)
                {
                    Position position = await CrossGeolocator.Current.GetLastKnownLocationAsync();
                    if (position != null)
                    {
                        return await StoreLocatorController.GetStores((float)position.Latitude, (float)position.Longitude);
                    }
                    else if (CrossGeolocator.Current.IsGeolocationEnabled == true && position == null)
                    {
                        throw new UserException(AppResources.Get("Network_Not_Available_Title"), AppResources.Get("Network_Not_Available_Message"));
                    }
                    else
                    {
                        throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
                    }
                    
                }

                // Reached only when geolocation is not available on the device.
                throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(ex.Message) == false)
                {
                    throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), ex.Message);
                }
                else
                {
                    throw new UserException(AppResources.Get("StoreSearch_CurrentLocation_ErrorTitle"), AppResources.Get("StoreSearch_CurrentLocation_ErrorMessage"));
                }
            }
        }

        public static async Task<CompanyStore[]> GetStoresByAddress(string address)
        {
            AddressInfo info = new AddressInfo();
            info.vcAddress = address;

            var result = await webApi.Store.GetForwardGeocode(info);

            // Success is judged only by non-null data. The geocoded latitude and longitude then go
            // through GetStores.
            if (result.data != null)
            {
                return await StoreLocatorController.GetStores(result.data.lat, result.data.lng);
            }
            throw new UserException("Alert", "Invalid address!");
        }
        /// <summary>
        /// Null until SetFilters is called. The same array is shared by all callers.
        /// </summary>
        private static StoreLocatorFilter[] StoreLocatorFilters;
        public static StoreLocatorFilter[] GetFilters()
        {
            // Null and empty both yield a new empty array, so callers never receive null.
            if (StoreLocatorFilters == null || StoreLocatorFilters.Length==0)
            {
                return new StoreLocatorFilter[0];
            }

            return StoreLocatorFilters;
        }
        public static void SetFilters(StoreLocatorFilter[] filters)
        {
            // The array is stored by reference, not copied.
            StoreLocatorFilters = filters;
        }


        /// <summary>
        /// The temporary "currentSelectedStore" is checked before the favorite "selectStore". A
        /// deserialization or property error is logged, and null is returned.
        /// </summary>
        public static CompanyStore TryGetCurrentStore()
        {
            CompanyStore storeResult = null;

            try
            {
                if (Application.Current.Properties.ContainsKey("currentSelectedStore") == true)
                {
                    var storeJson = MiscUtils.GetAppStringProperty("currentSelectedStore");
                    storeResult = JsonConvert.DeserializeObject<CompanyStore>(storeJson);
                }
                else if (Application.Current.Properties.ContainsKey("selectStore") == true)
                {
                    var storeJson = MiscUtils.GetAppStringProperty("selectStore");
                    storeResult = JsonConvert.DeserializeObject<CompanyStore>(storeJson);
                }
            }
            catch(Exception ex)
            {
                Analytics.LogException(ex);
            }

            return storeResult;
        }
        #endregion
    }
}
