using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// The state of one refill: what the user entered in each step and which steps are finished.
    /// RefillController.GetNextPage reads the flags to pick the next page.
    /// </summary>
    public class RefillModel
    {
        public bool IsFinishedRxNumber { get; set; }
        public bool IsFinishedContact { get; set; }
        public bool IsFinishedSelectStore { get; set; }
        public bool IsFinishedPickupTime { get; set; }
        public bool IsFinishedReview { get; set; }

        public bool ShowAutofill { get; set; }
        public bool bTreatAsTransfer { get; set; }
        public bool bFromBatchRefill { get; set; }

        public List<RxNumberInfo> RxNumbers { get; set; }
        public ContactInfo Contact { get; set; }
        public CompanyStore SelectedStore { get; set; }
        public CompanyStore NewRefillStore { get; set; }
        public DateTime PickupTime { get; set; }

        public string RefillResultError { get; set; }
        public ValidateRefillResultInfo ValidateResult { get; set; }

        /// <summary>
        /// A new refill: the names saved by the last refill, the current store, and the autofill
        /// step when the AutoRefill feature is on.
        /// </summary>
        public static async Task<RefillModel> GetDefault()
        {
            return await Task.FromResult(new RefillModel
            {
                Contact = new ContactInfo
                {
                    nvcFirstName = MiscUtils.GetAppStringProperty("firstName"),
                    nvcLastName = MiscUtils.GetAppStringProperty("lastName")
                },
                SelectedStore = StoreLocatorController.TryGetCurrentStore(),
                ShowAutofill = Features.FeatureMask.HasFlag(FeatureMask.AutoRefill)
            });
        }
    }
}
