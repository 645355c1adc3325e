/*
 * Shows the refill's prescriptions for autofill editing on a working copy, and writes that copy
 * back to the refill model only when the user continues. Either way, the page then hands control
 * to whichever page the refill controller picks next.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class RefillAutofill : BasePage
    {
        public RefillModel Data { get; set; }

        public RxNumberInfo[] TempRxNumbers { get; set; }


        public RefillAutofill(RefillModel data)
        {
            Data = data;
            BindingContext = this;
            // Each entry is copied field by field, so edits bound to TempRxNumbers leave
            // Data.RxNumbers untouched unless OnContinue runs.
            TempRxNumbers = new RxNumberInfo[Data.RxNumbers.Count];
            for (int i = 0; i < TempRxNumbers.Length; i++)
            {
                RxNumberInfo rx = Data.RxNumbers[i];
                TempRxNumbers[i] = new RxNumberInfo() { RxNumber = rx.RxNumber, IsAutofill = rx.IsAutofill, Result = rx.Result, RxEntryMethod = rx.RxEntryMethod, vcCompanyStoreID = rx.vcCompanyStoreID };
            }
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("PrescriptionItem_AutofillLabel");
        }

        private void OnContinue(object s, EventArgs e)
        {
            // Replacing the list hands Data the edited copies; exiting without this keeps the
            // original entries.
            Data.RxNumbers = new List<RxNumberInfo>(TempRxNumbers);
            Exit(s, e);
        }

        private async void Exit(object s, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Cleared on both paths, so GetNextPage does not route back to this page.
                Data.ShowAutofill = false;
                NavController.SwitchPage(await RefillController.GetNextPage(Data), true, 1);
            });
        }
    }
}
