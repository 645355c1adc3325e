/*
 * Review page of the transfer flow, built around the shared TransferModel. The constructor fills
 * the summary texts from Data.ImageTransfer and Data.SelectedStore. Each edit handler clears one
 * "finished" flag and lets TransferController.GetNextPage choose the page from the model. Submit
 * gets a contact id, sends the transfer, marks it submitted and moves on. All the work runs inside
 * ShowActivityIndicator, and errors are raised as UserException.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls.SelectedStoreViewConverter;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    /// <summary>
    /// Last step of a transfer: shows what was entered, each part opening its step again when
    /// tapped, and submits the transfer.
    /// </summary>
    public partial class TransferInfoReview : BasePage
    {
        readonly TransferModel Data;
        /// <summary>
        /// Passed to BackBtnClicked so the controller knows which step back was pressed on.
        /// </summary>
        TransferPages PageID = TransferPages.Review;

        public TransferInfoReview(TransferModel data)
        {
            Data = data;
            InitializeComponent();
            TitleBar.TitleBarText = "Transfer Rx";

            var info = Data.ImageTransfer;
            // Three lines: the full name, the formatted birth date and the formatted phone number.
            PatientText.Text = $"{info.nvcFirstname} {info.nvcLastname}\n{Validator.Instance.Date.Format(info.dtDateOfBirth)}\n{Validator.Instance.PhoneNumber.Format(info.vcPatientPhone)}";
            OldPharmacyText.Text = $"{AppResources.Get("Label_Phone")}: {Validator.Instance.PhoneNumber.Format(info.vcStorePhone)}\n{AppResources.Get("Label_RxNumber")}: {info.vcOriginatingRxNumber}";
            PhotoImage.IsVisible = info.HasTransferImage;
            NoPhotoText.IsVisible = !info.HasTransferImage;
            if (info.HasTransferImage)
            {
                // The factory makes a new MemoryStream over the same bytes each time it is called,
                // so the image can be loaded more than once.
                PhotoImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(info.bTransferImage));
            }
            // The store converter is called directly, with no parameter or culture.
            StoreText.Text = (string)new StoreToStringConverter().Convert(Data.SelectedStore, typeof(string), null, null);
        }

        async void PatientReview_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // The flag is cleared before GetNextPage reads the model. The edit navigations
                // pass false where the one after submit passes true.
                Data.IsFinishedPatientInfo = false;
                NavController.SwitchPage(TransferController.GetNextPage(Data), false, 1);
            });
        }

        /// <summary>
        /// The old pharmacy page also holds the label photo.
        /// </summary>
        async void OldPharmacyReview_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedOldPharmacyInfo = false;
                NavController.SwitchPage(TransferController.GetNextPage(Data), false, 1);
            });
        }

        async void StoreReview_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedSelectStore = false;
                NavController.SwitchPage(TransferController.GetNextPage(Data), false, 1);
            });
        }

        /// <summary>
        /// Saves the contact, then sends the transfer to the chosen store, with the label photo
        /// when there is one.
        /// </summary>
        async void Submit_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // The result is a string that is either a Guid or a message. Anything that does
                // not parse as a Guid is shown to the user as the error text.
                var contactResult = await TransferController.InsertOrGetContactId(Data);
                if (Guid.TryParse(contactResult, out Guid contactId) == false)
                {
                    throw new UserException(AppResources.Get("TransferReview_AlertTitle"), contactResult);
                }

                // The store id is copied onto ImageTransfer because that object is what gets sent.
                Data.ImageTransfer.iStoreID = Data.SelectedStore.iStoreID;
                var api = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
                // The image variant is used only when a label photo was taken.
                var result = Data.ImageTransfer.HasTransferImage
                    ? await api.Refill.SubmitTransferWithImage(Data.ImageTransfer, contactId)
                    : await api.Refill.SubmitTransfer(Data.ImageTransfer, contactId);
                if (result.error)
                {
                    throw new UserException(AppResources.Get("TransferReview_AlertTitle"), result.errorMessage);
                }

                // This is reached only on success, and it is set before GetNextPage so the
                // controller sees the transfer as submitted.
                Data.IsSubmitted = true;
                NavController.SwitchPage(TransferController.GetNextPage(Data), true, 1);
            });
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel goes home at once, without the activity indicator.
            NavController.GoHome();
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await TransferController.BackBtnClicked(PageID, Data);
            });
            // Always returns true, once the controller's back handling has finished.
            return true;
        }
    }
}
