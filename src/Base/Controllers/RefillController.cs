/*
 * Drives the prescription refill flow. GetNextPage reads the completion flags on a RefillModel and
 * returns the page for the first unfinished step, in this order: Rx numbers and contact, store,
 * autofill, pickup time, review. Once every step is done, it calls ValidateThenSubmitRefill. That
 * method registers or updates the contact, validates the batch, sends push tokens and submits the
 * refill, throwing a UserException at the first failed server call. BackBtnClicked rewinds the
 * flags so that a fresh GetNextPage call lands on an earlier step. The web API and push handler
 * are static, so all calls share them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TorvaNia.RxWebApi;
using System.Threading.Tasks;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.Base.Models;
using TorvaNia.Configs;
using Newtonsoft.Json;
using Plugin.Geolocator;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.Controllers
{
    public class RefillController : IAppProcessController
    {
        /// <summary>
        /// Resolved once, when the class is first used. If no IWebApi is registered with
        /// DependencyService, the mockup implementation is used instead.
        /// </summary>
        static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
        /// <summary>
        /// Resolved once with no fallback. ValidateThenSubmitRefill reads its PushTokens list.
        /// </summary>
        static IPushHandler PushHandler = DependencyService.Get<IPushHandler>();

        /// <summary>
        /// The process argument is ignored, so the flow always restarts from the default
        /// RefillModel.
        /// </summary>
        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await RefillController.GetNextPage();
        }
        /// <summary>
        /// Each call re-evaluates the flags from the top, so a step is shown again whenever its
        /// flag is false. This holds even if later steps were already finished.
        /// </summary>
        public static async Task<ContentPage> GetNextPage(RefillModel data = null)
        {
            //Make sure we have data to work off of.
            data = data ?? await RefillModel.GetDefault();

            // A missing Rx number list counts as unfinished. Both the Rx number and contact flags
            // are reset together, so the first page must complete both before the flow moves on.
            if (data.IsFinishedRxNumber == false || data.RxNumbers == null || data.IsFinishedContact == false)
            {
                data.IsFinishedRxNumber = false;
                data.IsFinishedContact = false;

                return new RefillRxNumbers(data);
            }

            if (data.IsFinishedSelectStore == false || data.SelectedStore == null)
            {
                // The store search is given the refill model as its ProcessModel. This lets
                // StoreLocatorController cast it back to RefillModel and resume this flow after a
                // store is chosen.
                var storeData = new StoreLocatorModel();
                storeData.Process = MainProcesses.Refill;
                storeData.ProcessModel = data;
                storeData.ProcessModel = storeData.ProcessModel == null ? StoreLocatorModel.GetDefault() : storeData.ProcessModel;


                return new StoreSearch(storeData);
            }

            // Autofill has no completion flag here. While ShowAutofill is true, the autofill page
            // is returned before pickup time or review.
            if (data.ShowAutofill)
            {
                return new RefillAutofill(data);
            }

            // Pickup time is only asked for when the feature switch is on and the refill is not
            // being treated as a transfer. Otherwise the flow goes straight to review.
            if ((data.IsFinishedPickupTime == false) && Features.IsEnableRefillPickupTime && (data.bTreatAsTransfer == false))
            {
                return new RefillPickupTime(data);
            }

            if (data.IsFinishedReview == false)
            {
                return new RefillReview(data);
            }

            return await RefillController.ValidateThenSubmitRefill(data);
        }

        /// <summary>
        /// Returns either a contact id or a server error message as the same string.
        /// ValidateThenSubmitRefill tells the two apart by whether the string parses as a Guid. The
        /// first and last names are stored as app properties before any server call.
        /// </summary>
        public static async Task<String> InsertOrGetContactId(RefillModel data)
        {
            MiscUtils.UpdateAppProperty("firstName", data.Contact.nvcFirstName);
            MiscUtils.UpdateAppProperty("lastName", data.Contact.nvcLastName);

            // With no stored id, or a stored id that is not a Guid, a new contact is submitted and
            // its id is saved in the session. A valid Guid id is instead updated in place and
            // returned unchanged.
            if (string.IsNullOrEmpty(SessionSettings.ContactId))
            {
                var result = await WebApi.Contact.SubmitRefillContactInfo(data.Contact);
                if (result.error == true)
                {
                    return result.errorMessage;
                }

                SessionSettings.ContactId = result.data;
                return result.data;
            }
            else if (Guid.TryParse(SessionSettings.ContactId, out Guid contactId) == true)
            {
                var result = await WebApi.Contact.UpdateRefillContactInfo(data.Contact, contactId);

                if (result.error == true)
                {
                    return result.errorMessage;
                }

                return SessionSettings.ContactId;
            }
            else
            {
                var result = await WebApi.Contact.SubmitRefillContactInfo(data.Contact);
                if (result.error == true)
                {
                    return result.errorMessage;
                }

                SessionSettings.ContactId = result.data;

                return result.data;
            }
        }

        /// <summary>
        /// The locale is fixed to "en-US". The result's data is returned without looking at its
        /// error flag.
        /// </summary>
        public static async Task<CompanyStoreMessageResult> CheckForStoreMessages(int iStoreID)
        {
            var result = await WebApi.Store.GetStoreMessagesByID(new StoreMessageInfo() { iStoreID = iStoreID, vcLocale = "en-US" });

            return result.data;
        }

        /// <summary>
        /// Pickup times are requested with bSendUTC set to false. A server error becomes a
        /// UserException titled "Error".
        /// </summary>
        public static async Task<CompanyStorePickupInfo> GetStorePickupInfo(CompanyStore store)
        {
            StorePickupInfo info = new StorePickupInfo()
            {
                iStoreID = store.iStoreID,
                bSendUTC = false
            };

            var result = await WebApi.Store.GetStorePickupTimes(info);

            if (result.error)
            {
                throw new UserException("Error", result.errorMessage);
            }

            return result.data;
        }

        /// <summary>
        /// The steps run in a fixed order: contact id, validation, push tokens, submit. Submission
        /// needs the batch id and RxSet that only validation returns. Any failure sets
        /// RefillResultError, where applicable, and throws, so later steps never run.
        /// </summary>
        public static async Task<ContentPage> ValidateThenSubmitRefill(RefillModel data)
        {
            //First get the contact id
            var contactResult = await RefillController.InsertOrGetContactId(data);

            //Make sure the contact id is valid
            if (Guid.TryParse(contactResult, out Guid contactId) == false)
            {
                // At this point contactResult holds the server's error message rather than an id.
                data.RefillResultError = contactResult;
                throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
            }

            //Validate that the refill request may be submitted
            var validateSubmit = new ValidateRefillSubmit();
            validateSubmit.iSourceStoreID = data.SelectedStore.iStoreID;
            // When no separate refill store is set, the selected store is used as both source and
            // target.
            validateSubmit.iTargetStoreID = data.NewRefillStore != null ? data.NewRefillStore.iStoreID : data.SelectedStore.iStoreID;
            validateSubmit.idPatientToken = data.Contact.idPatientToken;

            // Each entry the user supplied becomes one RxSetInfo. The autofill flag is sent as 1
            // or 0, and iKeyID is always 0.
            foreach (var itemOfList in data.RxNumbers)
            {
                var rxSetIndo = new RxSetInfo();
                rxSetIndo.iKeyID = 0;
                rxSetIndo.vcRefillNumber = itemOfList.RxNumber;
                rxSetIndo.iAutoRefillRequested = itemOfList.IsAutofill ? 1 : 0;
                rxSetIndo.iRxEntryMethod = itemOfList.RxEntryMethod;
                rxSetIndo.vcCompanyStoreID = itemOfList.vcCompanyStoreID;
                validateSubmit.RxNumbers.Add(rxSetIndo);
            }

            var result = await WebApi.Refill.ValidateRefillNew(validateSubmit, contactId);
            if (result.error)
            {
                // The error reads "Failed to validate refill" alone, or gains ", " plus the server
                // message when one is present.
                data.RefillResultError = $"Failed to validate refill";
                if (string.IsNullOrEmpty(result.errorMessage) == false)
                {
                    data.RefillResultError += $", {result.errorMessage}";
                }

                throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
            }

            data.ValidateResult = result.data;

            // An internal transfer ends the flow here with a TransferSubmitted page. Push tokens
            // and SubmitRefill are not called on this path.
            if (data.ValidateResult.bIsInternalTransfer)
            {
                string overrideMessage = string.Empty;
                if (!string.IsNullOrEmpty(result.errorMessage))
                {
                    overrideMessage = result.errorMessage;
                }
                else
                {
                    // The pharmacy phone is preferred, and the store phone is used when it is
                    // empty. If the chosen number does not parse as a long, overrideMessage stays
                    // empty.
                    var store_phone = !string.IsNullOrEmpty(data.SelectedStore.vcPharmacyPhone) ? data.SelectedStore.vcPharmacyPhone : data.SelectedStore.vcStorePhone;
                    if (long.TryParse(store_phone, out long num_phone))
                    {
                        // For example, 5551234567 formats as "(555) 123-4567".
                        var num_phone_str = string.Format("{0:(###) ###-####}", num_phone);
                        overrideMessage = string.Format("The prescriptions requested for refill were originally filled at different stores. We have submitted the refills to the requested pickup store. Please call the store at {0} if you need further assistance.", num_phone_str);
                    }
                }

                return new TransferSubmitted(new TransferModel(), overrideMessage);
            }
            else
            {
                // For a normal refill, a batch id of zero or less is treated as a failed
                // validation, even though the call itself reported no error.
                if (data.ValidateResult.iBatchID <= 0)
                {
                    data.RefillResultError = $"Failed to validate refill";
                    if (string.IsNullOrEmpty(result.errorMessage) == false)
                    {
                        data.RefillResultError += $", {result.errorMessage}";
                    }

                    throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
                }
            }

            if (AppConfigs.EnableUrbanAirship)
            {
                //Make sure we have the most resent token
                PushHandler.RefreshUrbanAirshipToken();
            }

            // Tokens are only sent when at least one is present. They are tied to the validated
            // batch id. A failure here stops the flow before the refill is submitted.
            if (PushHandler.PushTokens.Count > 0)
            {
                var pushTokenInfo = new PushTokenInfo();
                pushTokenInfo.iBatchID = data.ValidateResult.iBatchID;
                pushTokenInfo.PushTokens.AddRange(PushHandler.PushTokens);

                var result2 = await WebApi.Refill.InsertPushTokens(pushTokenInfo, contactId);

                if (result2.error)
                {
                    throw new UserException(AppResources.Get("RefillReview_AlertTitle"), result2.errorMessage);
                }
            }

            SubmitRefillInfo refillInfo = new SubmitRefillInfo();
            refillInfo.iBatchID = data.ValidateResult.iBatchID;
            // The Rx list submitted is the RxSet returned by validation, not the user's original
            // list. The refill date is the chosen pickup time.
            refillInfo.RxNumbers = data.ValidateResult.RxSet;
            refillInfo.dtRefillDate = data.PickupTime;

            var result3 = await WebApi.Refill.SubmitRefill(refillInfo, contactId);

            if (result3.success == true)
            {
                // Clearing the temporary store selection means
                // StoreLocatorController.TryGetCurrentStore falls back to the saved "selectStore"
                // favorite afterwards.
                Application.Current.Properties.Remove("currentSelectedStore");

                return new RefillResult(data, refillInfo, result3.data);
            }
            else
            {
                // The server message is appended after "Failed to submit refill, " even when it is
                // empty.
                data.RefillResultError = $"Failed to submit refill, {result3.errorMessage}";
                throw new UserException(AppResources.Get("RefillReview_AlertTitle"), data.RefillResultError);
            }
        }

        public static async Task<String> MedSyncPostLead(int iRequestBatchID)
        {
            var result = await WebApi.Refill.MedSyncPostLead(iRequestBatchID);

            if (result.error == true)
            { //Something went bad.
                throw new UserException(AppResources.Get("MedSyncInfo_Title"), result.errorMessage) { TextAlignment = 0 };
            }

            // On success, the result's errorMessage field is what the caller receives, not its
            // data.
            return result.errorMessage;
        }

        public static async Task<String> ParseRxNumber(string num)
        {
            BarcodeInfo info = new BarcodeInfo();
            info.vcRefillNumber = num;

            var result = await WebApi.Refill.ParseBarcode(info);

            if (result.error == true)
            { //Something went bad.
                // The parsed form of the number returned by the server replaces the user's input
                // at the call site.
                throw new UserException("Invalid Rx Number!", result.errorMessage) { TextAlignment = 0 };
            }

            return result.data;
        }

        /// <summary>
        /// Each RxNumber in the list is overwritten in place with its parsed value, using one
        /// shared BarcodeInfo. The first failure throws, and entries parsed before it keep their
        /// new values.
        /// </summary>
        public static async Task<bool> ParseRxNumbers(RefillModel data)
        {
            BarcodeInfo info = new BarcodeInfo();
            for (int i = 0; i < data.RxNumbers.Count; i++)
            {
                info.vcRefillNumber = data.RxNumbers[i].RxNumber;

                var result = await WebApi.Refill.ParseBarcode(info);

                if (result.error)
                { //Something went bad.
                    throw new UserException("Invalid Rx Number!", result.errorMessage) { TextAlignment = 0 };
                }

                data.RxNumbers[i].RxNumber = result.data;
            }

            return true;
        }

        #region Navigation
        /// <summary>
        /// Each case rewinds the model's flags, then replaces the current page with a single page
        /// removed. The batch-refill paths instead hand control to AccountController.Validate.
        /// </summary>
        public static async Task BackBtnClicked(RefillPages currentPage, RefillModel data)
        {
            switch (currentPage)
            {
                case RefillPages.RxNumbers:
                    {
                        NavController.GoHome();
                        break;
                    }
                case RefillPages.PickupTime:
                    {
                        if (data.bFromBatchRefill)
                        {
                            var accCheckingPage = await AccountController.Validate(false);
                            NavController.SwitchPage(accCheckingPage, true, 1); //One page to remove: PickupTime
                        }
                        else
                        {
                            // With IsFinishedRxNumber false, GetNextPage's first check matches. It
                            // returns the Rx numbers page and also clears IsFinishedContact.
                            data.IsFinishedPickupTime = false;
                            data.IsFinishedRxNumber = false;

                            NavController.SwitchPage(await GetNextPage(data), false, 1); //Pop to autofill (or RxNumbers page)
                        }
                        break;
                    }
                case RefillPages.Review:
                    {
                        if (data.bFromBatchRefill)
                        {
                            var accCheckingPage = await AccountController.Validate(false);
                            NavController.SwitchPage(accCheckingPage, true, 1); //One page to remove: Review
                        }
                        else
                        {
                            // Marks all earlier steps done and clears pickup time and review, so
                            // GetNextPage returns PickupTime; when the pickup step is skipped the
                            // Rx numbers step is reopened instead.
                            data.IsFinishedSelectStore = true;
                            data.IsFinishedContact = true;
                            // Clearing IsFinishedRxNumber also makes GetNextPage clear
                            // IsFinishedContact, so the whole first step is redone.
                            data.IsFinishedRxNumber = Features.IsEnableRefillPickupTime && !data.bTreatAsTransfer;
                            data.IsFinishedPickupTime = false;
                            data.IsFinishedReview = false;

                            NavController.SwitchPage(await GetNextPage(data), false, 1); //Pop to PickupTime page
                        }
                        break;
                    }
                default:
                    NavController.GoHome();
                    break;
            }
        }
        #endregion
    }
}
