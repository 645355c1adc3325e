/*
 * A plain data holder for one prescription row with its store address and prescriber details; it
 * has no behaviour of its own.
 */
using System;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// One prescription of a patient's profile, with its filling store and prescriber. The
    /// is* flags are 0 or 1.
    /// </summary>
    public class PatientProfile
    {
        public string drugName { get; set; }
        public string rxNum { get; set; }
        public string sigText { get; set; }
        public string ndc { get; set; }
        public string imageUrl { get; set; }
        public int isAutofill { get; set; }
        public int isInProgress { get; set; }
        public int isRefillable { get; set; }
        public int isReadyAndWaiting { get; set; }
        public int refillsRemaining { get; set; }
        /// <summary>
        /// Nullable. The history row shows no date when this is null or DateTime.MinValue.
        /// </summary>
        public DateTime? lastSold { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime expires { get; set; }
        public string patientPay { get; set; }
        /// <summary>
        /// Held as a string, unlike the numeric iStoreID.
        /// </summary>
        public string facilityID { get; set; }
        public int iStoreID { get; set; }
        public string vcPharmacyPhone { get; set; }
        public string nvcAddress1 { get; set; }
        public string nvcAddress2 { get; set; }
        public string nvcCity { get; set; }
        public string nvcState { get; set; }
        public string vcZip { get; set; }
        public string prescriberFirstName { get; set; }
        public string prescriberLastName { get; set; }
        public string prescriberPhone { get; set; }
        public string prescriberCity { get; set; }
        public string prescriberState { get; set; }
        public string prescriberZip { get; set; }
    }
}
