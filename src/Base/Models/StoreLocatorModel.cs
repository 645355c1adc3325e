using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// State of one store search, list and details flow. Process names the flow that asked for a
    /// store and ProcessModel carries that flow's own model, so StoreLocatorController can hand the
    /// chosen store back to it.
    /// </summary>
    public class StoreLocatorModel
    {
        public MainProcesses Process { get; set; }
        public object ProcessModel { get; set; }

        public bool bGotAddress { get; set; }
        public bool bStoreSelected { get; set; }
        public bool bSelectedForDetails { get; set; }

        public CompanyStore[] currentStoreList { get; set; }
        public CompanyStore currentSelectedStore { get; set; }

        /// <summary>
        /// The plain store locator, started from home or the menu, with no owning flow.
        /// </summary>
        public static StoreLocatorModel GetDefault()
        {
            return new StoreLocatorModel { Process = MainProcesses.StoreLocator };
        }
    }
}
