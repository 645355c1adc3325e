using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// One prescription of a refill batch. The request side names the Rx number and how it was
    /// entered (1 typed, 2 scanned, 3 from the profile); the result side tells whether it could
    /// be refilled and the messages to show.
    /// </summary>
    public class RxSetInfo
    {
        public int iKeyID { get; set; }
        public string vcRefillNumber { get; set; }
        public int iAutoRefillRequested { get; set; }
        public int iRxEntryMethod { get; set; }
        public string vcCompanyStoreID { get; set; }
        public int iIsRefillable { get; set; }
        public string vcRXRefillMessage { get; set; }
        public string vcRXInfoMessage { get; set; }
        public string vcRXRefillDetail { get; set; }
        public string vcRXInfoDetail { get; set; }
    }

    public class ValidateRefillSubmit
    {
        public int iSourceStoreID { get; set; }
        public int iTargetStoreID { get; set; }
        public Guid? idPatientToken { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; } = new List<RxSetInfo>();
    }

    public class ValidateRefillResultInfo
    {
        public int iBatchID { get; set; }
        public bool bIsInternalTransfer { get; set; }
        public List<RxSetInfo> RxSet { get; set; }
    }

    /// <summary>
    /// A device's push token; vcPlatform names its source, for example "Firebase" or
    /// "UAChannel_android".
    /// </summary>
    public class PushToken
    {
        public string vcPlatform { get; set; }
        public string vcToken { get; set; }
    }

    public class PushTokenInfo
    {
        public int iBatchID { get; set; }
        public List<PushToken> PushTokens { get; set; } = new List<PushToken>();
    }

    public class SubmitRefillInfo
    {
        public int iBatchID { get; set; }
        public List<RxSetInfo> RxNumbers { get; set; }
        public DateTime dtRefillDate { get; set; }
    }

    /// <summary>
    /// A setting the server attaches to a refill result, for example "medsync" (1 = eligible).
    /// </summary>
    public class RefillSetting
    {
        public string vcKeyName { get; set; }
        public int bIntValue { get; set; }
    }

    public class RefillResultInfo
    {
        public List<RefillSetting> Settings { get; set; } = new List<RefillSetting>();
        public List<RxSetInfo> RXResults { get; set; } = new List<RxSetInfo>();
    }

    public class BarcodeInfo
    {
        public string vcRefillNumber { get; set; }
    }

    public class RefillNameInfo
    {
    }

    public class PrevalidateInfo
    {
    }

    /// <summary>
    /// A prescription transfer from another pharmacy (vcStorePhone, vcOriginatingRxNumber) to
    /// the store iStoreID.
    /// </summary>
    public class TransferInfo
    {
        public string nvcFirstname { get; set; }
        public string nvcLastname { get; set; }
        public DateTime dtDateOfBirth { get; set; }
        public string vcPatientPhone { get; set; }
        public string vcStorePhone { get; set; }
        public string vcOriginatingRxNumber { get; set; }
        public int iStoreID { get; set; }
    }

    /// <summary>
    /// A transfer with a photo of the prescription label (the image bytes go as base64).
    /// </summary>
    public class TransferInfoWithImage : TransferInfo
    {
        public byte[] bTransferImage { get; set; }

        [JsonIgnore]
        public bool HasTransferImage => bTransferImage != null && bTransferImage.Length > 0;
    }
}
