/*
 * Serves every IWebApi call from memory, with no network. Each interface property holds one
 * mockup, created with the WebApiMockup and kept for its life. Each mockup answers through the
 * three static helpers below, which return tasks that are already complete, so awaiting any call
 * here finishes at once on the calling thread. The only state that changes between calls is
 * RefillMockup's batch counter, which belongs to one WebApiMockup. The demo store list is static
 * and shared by all of them. Nothing sent in is stored, so data written through one call is never
 * seen by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi.Mockup
{
    /// <summary>
    /// A demo web API in memory, used when no IWebApi is registered. It answers the refill and
    /// store calls with a few demo stores and accepts every prescription; the other calls answer
    /// "not available in demo".
    /// </summary>
    public class WebApiMockup : IWebApi
    {
        public IAccount Account { get; } = new AccountMockup();
        public ICompany Company { get; } = new CompanyMockup();
        public IContact Contact { get; } = new ContactMockup();
        public IDownload Download { get; } = new DownloadMockup();
        public IPatient Patient { get; } = new PatientMockup();
        /// <summary>
        /// Getter-only and set once, so every read of Refill returns the same RefillMockup, and its
        /// batch numbers keep rising for as long as this WebApiMockup lives.
        /// </summary>
        public IRefill Refill { get; } = new RefillMockup();
        public IStore Store { get; } = new StoreMockup();

        public void UpdateUrls()
        {
        }

        /// <summary>
        /// The demo's only error text. Fail and NoDownload both use it, so a caller cannot tell
        /// refused calls apart by their message.
        /// </summary>
        internal const string NotAvailable = "Not available in demo";

        /// <summary>
        /// Wraps data in a successful response inside a completed task. Data may be null, and
        /// StoreMockup passes null for store messages, so a success here does not promise a value.
        /// </summary>
        internal static Task<ApiResponse<T>> Ok<T>(T data)
        {
            return Task.FromResult(new ApiResponse<T> { success = true, data = data });
        }

        /// <summary>
        /// Every refused call ends here, with ApiResponse.ErrorResponse called with code 0 and the
        /// demo text.
        /// </summary>
        internal static Task<ApiResponse<T>> Fail<T>()
        {
            return Task.FromResult(ApiResponse<T>.ErrorResponse(0, NotAvailable));
        }

        /// <summary>
        /// Every file download in the demo gets this result: false first, an empty string second
        /// and the demo text last, built fresh on each call.
        /// </summary>
        internal static Task<DownloadResult> NoDownload()
        {
            return Task.FromResult(new DownloadResult(false, string.Empty, NotAvailable));
        }
    }

    /// <summary>
    /// Every account call fails, SubmitLogin included, so the demo never yields a UserAccount or a
    /// session id.
    /// </summary>
    class AccountMockup : IAccount
    {
        public Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> AddPatient(AddPatientInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info) => WebApiMockup.Fail<UserAccount>();
        public Task<ApiResponse<string>> UpdatePassword(PasswordInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> UpdatePassword(PasswordInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> UpdateEmail(EmailInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RecoverPassword(RecoverInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RecoverLogin(EmailInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RecoverUserName(EmailInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> VerifySession(Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account) => WebApiMockup.Fail<LanritorTensAccount>();
        public Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info) => WebApiMockup.Fail<int>();
    }

    class CompanyMockup : ICompany
    {
        /// <summary>
        /// Only the name is set, and every other CompanyInfo member keeps its default.
        /// GetBrandByCompanyID returns this same answer whatever company is asked for.
        /// </summary>
        public Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info) => WebApiMockup.Ok(new CompanyInfo { nvcName = "Demo Pharmacy" });
        public Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info) => WebApiMockup.Fail<HelpInfo>();
        /// <summary>
        /// Empty lists rather than null, so callers can loop over pages and documents without a
        /// null check.
        /// </summary>
        public Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info) => WebApiMockup.Ok(new List<CompanyPage>());
        public Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info) => GetBrand(info);
        public Task<DownloadResult> GetImage(ImageInfo imageInfo, string fileName) => WebApiMockup.NoDownload();
        public Task<DownloadResult> GetCompanyDocument(int dID, string fileName) => WebApiMockup.NoDownload();
        public Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments() => WebApiMockup.Ok(new List<CompanyDocument>());
        /// <summary>
        /// The feature string is the enum member's name, so parsing it back with Enum.Parse gives
        /// FeatureMask.None.
        /// </summary>
        public Task<ApiResponse<string>> GetFeatures() => WebApiMockup.Ok(FeatureMask.None.ToString());
    }

    /// <summary>
    /// Writes succeed but keep nothing. SubmitRefillContactInfo hands out a new Guid on every call
    /// and UpdateRefillContactInfo echoes the contactId it was given, yet GetRefillContactInfo
    /// still fails for any of them.
    /// </summary>
    class ContactMockup : IContact
    {
        public Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId) => WebApiMockup.Fail<ContactInfo>();
        public Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId) => WebApiMockup.Ok(string.Empty);
        public Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId) => WebApiMockup.Ok(contactId.ToString());
        public Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info) => WebApiMockup.Ok(Guid.NewGuid().ToString());
        public Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId) => WebApiMockup.Ok(string.Empty);
    }

    class DownloadMockup : IDownload
    {
        public Task<DownloadResult> Get(PatientStatementInfo info, string fileName) => WebApiMockup.NoDownload();
    }

    class PatientMockup : IPatient
    {
        public Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId) => WebApiMockup.Fail<CompanyRefillContactName[]>();
        public Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<TxProfile[]>();
        public Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<RxProfile[]>();
        public Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<PatientStatement[]>();
        public Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId) => WebApiMockup.Fail<PatientCCDetail>();
        public Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account) => WebApiMockup.Fail<List<AccountPatient>>();
        public Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient) => WebApiMockup.Fail<PatientProfileResult>();
        public Task<ApiResponse<NDCInfoResults>> GetMediSpanDrugDetails(NDCInfo info) => WebApiMockup.Fail<NDCInfoResults>();
        public Task<ApiResponse<string>> RXCancelRequest(RXCancelRequestInfo info) => WebApiMockup.Fail<string>();
    }

    /// <summary>
    /// Accepts every Rx number: validation copies the request into a new batch, and submission
    /// reports each Rx as refillable.
    /// </summary>
    class RefillMockup : IRefill
    {
        /// <summary>
        /// The last batch id handed out. It starts at 0, so the first validation gets batch 1, the
        /// next gets 2, and so on, and it is never reset while this RefillMockup lives.
        /// </summary>
        int lastBatchID;

        public Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId) => WebApiMockup.Ok(string.Empty);
        public Task<ApiResponse<CompanyStore>> PrevalidateRefill(PrevalidateInfo info, Guid contactId) => WebApiMockup.Fail<CompanyStore>();
        /// <summary>
        /// Both validation calls share one path and one counter here, so calling ValidateRefill and
        /// then ValidateRefillNew on a fresh mockup gives batches 1 and 2.
        /// </summary>
        public Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(ValidateRefillSubmit info, Guid contactId) => ValidateRefillNew(info, contactId);
        /// <summary>
        /// Reports how many tokens arrived without storing them. A null PushTokens list throws
        /// NullReferenceException instead of giving a failed response.
        /// </summary>
        public Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId) => WebApiMockup.Ok(info.PushTokens.Count);

        public Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(ValidateRefillSubmit info, Guid contactId)
        {
            // ToList copies the Rx numbers, so later changes to the request do not reach the
            // result, and a null RxNumbers throws ArgumentNullException. For two Rx numbers on a
            // fresh mockup, the answer is batch 1 with both numbers in their original order.
            return WebApiMockup.Ok(new ValidateRefillResultInfo
            {
                iBatchID = ++lastBatchID,
                bIsInternalTransfer = false,
                RxSet = info.RxNumbers.ToList()
            });
        }

        public Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId)
        {
            // Settings and RXResults are added to without being created here, so a new
            // RefillResultInfo must already hold both lists. The one setting names medsync with
            // the value 0.
            var result = new RefillResultInfo();
            result.Settings.Add(new RefillSetting { vcKeyName = "medsync", bIntValue = 0 });
            // A null RxNumbers is taken as empty, which still answers success but with no results.
            // Each Rx keeps only its refill number, is always marked refillable, and its detail
            // shows dtRefillDate in the current culture's short date and short time pattern.
            foreach (var rx in info.RxNumbers ?? new List<RxSetInfo>())
            {
                result.RXResults.Add(new RxSetInfo
                {
                    vcRefillNumber = rx.vcRefillNumber,
                    iIsRefillable = 1,
                    vcRXRefillMessage = "Refill requested",
                    vcRXRefillDetail = "Your refill will be ready at " + info.dtRefillDate.ToString("g") + "."
                });
            }
            return WebApiMockup.Ok(result);
        }

        public Task<ApiResponse<string>> SubmitTransfer(TransferInfo info, Guid contactId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> PrevalidateTransfer(TransferInfo info, Guid contactId) => WebApiMockup.Fail<string>();
        public Task<ApiResponse<string>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId) => WebApiMockup.Fail<string>();
        /// <summary>
        /// The barcode text is taken as the Rx number itself. It is trimmed, and null gives an
        /// empty string, so "  1234 " comes back as "1234".
        /// </summary>
        public Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info) => WebApiMockup.Ok((info.vcRefillNumber ?? string.Empty).Trim());
        /// <summary>
        /// Echoes the batch id it was given.
        /// </summary>
        public Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID) => WebApiMockup.Ok(iRequestBatchID);
    }

    /// <summary>
    /// Three demo stores; searches return all of them, nearest first.
    /// </summary>
    class StoreMockup : IStore
    {
        /// <summary>
        /// Shared by every StoreMockup and listed by fDistance (0.5, 1.9 and 9.2), which gives the
        /// nearest-first order without sorting. GetStores hands out this very array of mutable
        /// objects, so a caller that edits a store changes it for every later call.
        /// </summary>
        static readonly CompanyStore[] Stores =
        {
            new CompanyStore { iStoreID = 1, nvcStoreName = "Demo Pharmacy Main Street", nvcAddress1 = "100 Main Street", nvcCity = "Springfield", nvcState = "IL", vcZip = "62701", vcStorePhone = "2175550100", vcPharmacyPhone = "2175550101", fLatitude = 39.8017f, fLongitude = -89.6437f, fDistance = 0.5f, vcFilters = new List<string> { "pharmacy" } },
            new CompanyStore { iStoreID = 2, nvcStoreName = "Demo Pharmacy Oak Avenue", nvcAddress1 = "25 Oak Avenue", nvcCity = "Springfield", nvcState = "IL", vcZip = "62702", vcStorePhone = "2175550200", vcPharmacyPhone = "2175550201", fLatitude = 39.8222f, fLongitude = -89.6501f, fDistance = 1.9f, vcFilters = new List<string> { "pharmacy" } },
            new CompanyStore { iStoreID = 3, nvcStoreName = "Demo Pharmacy Lake Road", nvcAddress1 = "8 Lake Road", nvcCity = "Chatham", nvcState = "IL", vcZip = "62629", vcStorePhone = "2175550300", vcPharmacyPhone = "2175550301", fLatitude = 39.6761f, fLongitude = -89.7043f, fDistance = 9.2f, vcFilters = new List<string> { "pharmacy" } },
        };

        public Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info) => GetStoreByID(info);
        /// <summary>
        /// An unknown id is still a success, with null data: asking for store 4 gives success true
        /// and no store. GetStore leads here as well.
        /// </summary>
        public Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info) => WebApiMockup.Ok(Stores.FirstOrDefault(s => s.iStoreID == info.iStoreID));
        /// <summary>
        /// The lookup is ignored. Both searches return all three stores whatever zip or position is
        /// given.
        /// </summary>
        public Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info) => WebApiMockup.Ok(Stores);
        public Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info) => WebApiMockup.Ok(Stores);

        public Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(StorePickupInfo info)
        {
            // Slots start tomorrow at 9:00 local time. Range(0, 9) adds 0 to 8 hours, giving nine
            // hourly times from 9:00 to 17:00, whatever store was asked for.
            DateTime start = DateTime.Today.AddDays(1).AddHours(9);
            return WebApiMockup.Ok(new CompanyStorePickupInfo { PickupTimes = Enumerable.Range(0, 9).Select(h => start.AddHours(h)).ToList() });
        }

        /// <summary>
        /// Any address geocodes to the first store's position. Value is read because the store
        /// coordinates are nullable, and both are set in the list above.
        /// </summary>
        public Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info) => WebApiMockup.Ok(new GPS { lat = Stores[0].fLatitude.Value, lng = Stores[0].fLongitude.Value });
        public Task<ApiResponse<string>> GetReverseGeocode(GPSInfo info) => WebApiMockup.Fail<string>();
        /// <summary>
        /// Both message calls succeed with null data, so callers must accept a success that carries
        /// no result.
        /// </summary>
        public Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessages(StoreMessageInfo info) => WebApiMockup.Ok<CompanyStoreMessageResult>(null);
        public Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessagesByID(StoreMessageInfo info) => WebApiMockup.Ok<CompanyStoreMessageResult>(null);
    }
}
