using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// A pharmacy store. Phones are digits only; vcFilters holds the lowercase names of the
    /// services the store offers (for example "pharmacy"); fDistance is in miles from the search
    /// point.
    /// </summary>
    public class CompanyStore
    {
        public int iStoreID { get; set; }
        public string nvcStoreName { get; set; }
        public string nvcAddress1 { get; set; }
        public string nvcCity { get; set; }
        public string nvcState { get; set; }
        public string vcZip { get; set; }
        public string vcStorePhone { get; set; }
        public string vcPharmacyPhone { get; set; }
        public float? fLatitude { get; set; }
        public float? fLongitude { get; set; }
        public float fDistance { get; set; }
        public List<string> vcFilters { get; set; }
        public CompanyStoreDetail[] Details { get; set; }
    }

    /// <summary>
    /// One titled block of store details, such as opening hours.
    /// </summary>
    public class CompanyStoreDetail
    {
        public string nvcTitle { get; set; }
        public string nvcDescription { get; set; }
    }

    public class StoreInfo
    {
        public int iStoreID { get; set; }
    }

    /// <summary>
    /// A store search, by GPS position (GetStores) or by zip code (GetStoresByZip).
    /// </summary>
    public class StoreLookupInfo
    {
        public float fLatitude { get; set; }
        public float fLongitude { get; set; }
        public string vcZIPCode { get; set; }
        public string vcLocale { get; set; }
    }

    public class StorePickupInfo
    {
        public int iStoreID { get; set; }
        public bool bSendUTC { get; set; }
    }

    /// <summary>
    /// The pickup times a store offers for a refill.
    /// </summary>
    public class CompanyStorePickupInfo
    {
        public List<System.DateTime> PickupTimes { get; set; }
    }

    public class AddressInfo
    {
        public string vcAddress { get; set; }
    }

    public class GPS
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class GPSInfo
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class StoreMessageInfo
    {
        public int iStoreID { get; set; }
        public string vcLocale { get; set; }
    }

    /// <summary>
    /// A store notice. messageType 1 with allowRefills 1 warns but lets the user go on.
    /// </summary>
    public class CompanyStoreMessageResult
    {
        public int messageType { get; set; }
        public int allowRefills { get; set; }
        public string messageHeader { get; set; }
        public string messageBody { get; set; }
    }
}
