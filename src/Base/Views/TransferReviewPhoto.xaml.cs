/*
 * Shows the transfer photo held in the shared TransferModel and lets the user confirm, cancel or
 * retake it. Confirm, cancel and the back action all hand the model to
 * TransferController.BackBtnClicked with this page's ID, while retake pops this page, may capture
 * a new photo and then switches to the page the controller picks.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using Plugin.Media;

using Xamarin.Forms;


namespace TorvaNia.Base.Views
{
    public partial class TransferReviewPhoto : BasePage
    {

        readonly TransferModel Data;
        /// <summary>
        /// Tells TransferController which page an action came from.
        /// </summary>
        TransferPages PageID = TransferPages.PhotoReview;

        public TransferReviewPhoto(TransferModel data)
        {
            Data = data;
            InitializeComponent();
            TitleBar.TitleBarText = "Transfer Rx";
            // The factory opens a new stream over the photo each time the image is loaded.
            var image = data.ImageTransfer.bTransferImage;
            ReviewPhoto.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(image));
            // Height matches the screen width, and Fill stretches the photo to that box.
            ReviewPhoto.HeightRequest = Services.Screen.Width;
            ReviewPhoto.Aspect = Aspect.Fill;

        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await TransferController.BackBtnClicked(PageID, Data);
        }

        async void ConfirmUsePhoto(object sender, EventArgs e)
        {
            await TransferController.BackBtnClicked(PageID, Data);            
        }

        async void RetakePhoto(object sender, EventArgs e)
        {
            // If no camera is usable, the old photo is kept and the flow still advances.
            await Navigation.PopAsync();

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                Data.ImageTransfer.bTransferImage = await TransferController.TakeTransferPhoto();
            }

            NavController.SwitchPage(TransferController.GetNextPage(Data), true);

        }

        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () => await TransferController.BackBtnClicked(PageID, Data), null);
            return true;
        }

    }
}
