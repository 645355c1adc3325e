namespace TorvaNia.Base.Models
{
    /// <summary>
    /// One Rx number of a refill, with how it was entered (RxEntryMethod values) and whether
    /// autofill is asked for it.
    /// </summary>
    public class RxNumberInfo
    {
        public string RxNumber { get; set; }
        public bool IsAutofill { get; set; }
        public string Result { get; set; }
        public int RxEntryMethod { get; set; }
        public string vcCompanyStoreID { get; set; }
    }
}
