/*
 * Defines the client-side contract for the web API: shared enums for page type, server environment
 * and feature flags, and IWebApi, which exposes one sub-interface per API controller. Every call
 * is async, and most return ApiResponse<T> wrapping the payload. The three file fetches instead
 * return DownloadResult and take a file name. Many calls take a session or contact Guid as a
 * second argument beside their info object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;
using Xamarin;
using TorvaNia.Base.Models;
using TorvaNia.RxWebApi;
using System.Runtime.InteropServices;
using Xamarin.Forms.Shapes;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Values are implicit, 0 to 3 in declaration order, so reordering members changes their
    /// numbers.
    /// </summary>
    public enum PageType
    {
        Mobile,
        WebDesktop,
        WebMobile,
        MobileSmall
    }

    /// <summary>
    /// Values are fixed explicitly, so Production stays 0 and default(ApiProductionLevel) is
    /// Production.
    /// </summary>
    public enum ApiProductionLevel
    {
        Production = 0,
        Staging = 1,
        Debug = 2,
    }

    /// <summary>
    /// Bit flags are combined with |, so RxTransfer | AutoRefill is 1 + 4 = 5, and a feature is on
    /// when (mask &amp; flag) != 0. None is 0, so HasFlag(FeatureMask.None) is true for every mask.
    /// </summary>
    [Flags]
    public enum FeatureMask // Defines the available features in the mobile app
    {
        None = 0,
        RxTransfer = 1,
        RxAccount = 2,
        AutoRefill = 4,
        RefillPickupTime = 8,
        Grocery = 16,
        Offers = 32,
        HomeDelivery = 64,
        /// <summary>
        /// The eight feature bits use 1 through 128, so every combination fits in the low byte.
        /// </summary>
        DisableWebUI = 128,
    }

    /// <summary>
    /// Groups one client per API controller; callers reach endpoints through these properties, for
    /// example Account.SubmitLogin.
    /// </summary>
    public interface IWebApi
    {
        IAccount Account { get; }
        ICompany Company { get; }
        IContact Contact { get; }
        IDownload Download { get; }
        IPatient Patient { get; }
        IRefill Refill { get; }
        IStore Store { get; }

        void UpdateUrls();
    }

    /// <summary>
    /// Account endpoints mostly take one info object, and the ApiResponse payload type carries the
    /// result, such as a UserAccount from SubmitLogin.
    /// </summary>
    public interface IAccount // Interface that defines API Controller "Account" 
    {
        Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info);
        Task<ApiResponse<string>> AddPatient(AddPatientInfo info);
        Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info);
        Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info);
        /// <summary>
        /// Two overloads exist: this one also sends a session Guid, while the next sends only the
        /// info object.
        /// </summary>
        Task<ApiResponse<string>> UpdatePassword(PasswordInfo info, Guid sessionId);
        Task<ApiResponse<string>> UpdatePassword(PasswordInfo info);
        Task<ApiResponse<string>> UpdateEmail(EmailInfo info, Guid sessionId);
        Task<ApiResponse<string>> RecoverPassword(RecoverInfo info);
        Task<ApiResponse<string>> RecoverLogin(EmailInfo info);
        Task<ApiResponse<string>> RecoverUserName(EmailInfo info);
        Task<ApiResponse<string>> VerifySession(Guid sessionId);
        Task<ApiResponse<string>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info);
        Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account);
        Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info);
    }

    /// <summary>
    /// Company endpoints mostly take a BrandInfo; GetFeatures returns its payload as a string.
    /// </summary>
    public interface ICompany
    {
        Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info);
        Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info);
        Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info);
        Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info);
        /// <summary>
        /// File fetches return DownloadResult rather than ApiResponse and take a file name along
        /// with the request data.
        /// </summary>
        Task<DownloadResult> GetImage(ImageInfo imageInfo, string fileName);
        Task<DownloadResult> GetCompanyDocument(int dID, string fileName);
        Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments();
        Task<ApiResponse<string>> GetFeatures();
    }

    /// <summary>
    /// Every contact call except SubmitRefillContactInfo takes a contact Guid.
    /// </summary>
    public interface IContact // Interface that defines API Controller "Contact" 
    {
        Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId);
        Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId);
        Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId);
        Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info);

        Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId);

    }

    /// <summary>
    /// Most patient calls take a session Guid, but ValidatePatientPIN, SendAuthenticationPIN,
    /// GetPatientsForUser, GetPatientProfile, GetMediSpanDrugDetails and RXCancelRequest take none.
    /// </summary>
    public interface IPatient // Interface that defines API Controller "Patient" 
    {
        Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId);
        Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info); 
        Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId);
        Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId); // remove rx patient from mytxprofile.
        Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info);
        /// <summary>
        /// Collection results mix arrays and List&lt;T&gt;, so code moving between endpoints must
        /// adapt the collection type.
        /// </summary>
        Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId); 
        Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId);
        Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId);
        Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId);
        Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId);
        Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId);
        Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId);
        /// <summary>
        /// Takes the whole UserAccount instead of a session Guid.
        /// </summary>
        Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account);
        Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient);
        Task<ApiResponse<NDCInfoResults>> GetMediSpanDrugDetails(NDCInfo info);
        Task<ApiResponse<string>> RXCancelRequest(RXCancelRequestInfo info);
    }

    /// <summary>
    /// All refill calls except ParseBarcode and MedSyncPostLead take a contact Guid.
    /// </summary>
    public interface IRefill // Interface that defines API Controller "Refill" 
    {
        Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId);
        Task<ApiResponse<CompanyStore>> PrevalidateRefill(PrevalidateInfo info, Guid contactId);
        Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(ValidateRefillSubmit info, Guid contactId);
        Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId);
        /// <summary>
        /// Has the same signature and result type as ValidateRefill, so a caller can switch between
        /// them without other changes.
        /// </summary>
        Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(ValidateRefillSubmit info, Guid contactId);
        Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId);
        /// <summary>
        /// Transfer submission takes either TransferInfo or TransferInfoWithImage;
        /// PrevalidateTransfer takes the plain TransferInfo.
        /// </summary>
        Task<ApiResponse<string>> SubmitTransfer(TransferInfo info, Guid contactId);
        Task<ApiResponse<string>> PrevalidateTransfer(TransferInfo info, Guid contactId);
        Task<ApiResponse<string>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId);
        /// <summary>
        /// Needs no contact Guid, and the parsed result comes back as a string payload.
        /// </summary>
        Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info);
        /// <summary>
        /// Takes a bare int batch id instead of an info object.
        /// </summary>
        Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID);
    }

    /// <summary>
    /// Single download endpoint for patient statements, returning DownloadResult like the ICompany
    /// file fetches.
    /// </summary>
    public interface IDownload // Interface that defines API Controller "Download" 
    {
        Task<DownloadResult> Get(PatientStatementInfo info, string fileName);
    }

    #region Store Endpoints
    /// <summary>
    /// Store endpoints take only info objects, with no session or contact Guid. Lookups come in
    /// pairs, such as GetStore and GetStoreByID, or GetStores and GetStoresByZip.
    /// </summary>
    public interface IStore
    {
        Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info);
        Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info);
        Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info);
        Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info);
        Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(StorePickupInfo info);
        /// <summary>
        /// Forward geocoding turns an address into a GPS payload, while reverse geocoding turns GPS
        /// info into a string.
        /// </summary>
        Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info);
        Task<ApiResponse<string>> GetReverseGeocode(GPSInfo info);
        Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessages(StoreMessageInfo info);
        Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessagesByID(StoreMessageInfo info);
    }
    #endregion Store Endpoints
}
