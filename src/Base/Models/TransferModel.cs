using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// State of one prescription transfer. TransferController.GetNextPage reads the step flags in
    /// order; ImageTransfer is what the pages bind to and what is sent.
    /// </summary>
    public class TransferModel
    {
        public bool IsFinishedPatientInfo { get; set; }
        public bool IsFinishedOldPharmacyInfo { get; set; }
        public bool IsFinishedSelectStore { get; set; }
        public bool IsSubmitted { get; set; }

        public TransferInfoWithImage ImageTransfer { get; set; }
        public CompanyStore SelectedStore { get; set; }
        public ContactInfo Contact { get; set; }

        public static TransferModel GetDefault()
        {
            return new TransferModel();
        }
    }
}
