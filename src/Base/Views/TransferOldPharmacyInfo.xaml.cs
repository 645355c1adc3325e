/*
 * Code-behind for the transfer step that collects the previous pharmacy's phone and Rx number,
 * plus an optional photo of the label. The constructor binds the page to itself, fills the camera
 * box and sets up the optional barcode scan icon. The camera command either opens the saved photo
 * for review or takes a new one and refreshes the box through SetupCameraBox. Continue stores the
 * cleaned phone in the shared TransferModel, checks both fields, marks the step finished and asks
 * TransferController for the next page.
 */
using Plugin.Media;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.i18n;
using TorvaNia.Configs;

namespace TorvaNia.Base.Views
{
    public partial class TransferOldPharmacyInfo : BasePage
    {
        /// <summary>
        /// Static, so it applies to every instance of this page; when false, tapping the scan icon
        /// does nothing.
        /// </summary>
        public static bool IsScandit;
        public TransferModel Data { get; set; }
        TransferPages PageID = TransferPages.OldPharmacyInfo;

        public TransferOldPharmacyInfo(TransferModel data)
        {
            Data = data;
            Content.BindingContext = this;
            InitializeComponent();

            SetupCameraBox();

            // The stored phone is filled in only when an Rx number is already present and the
            // stored phone passes validation; otherwise the field keeps its default text.
            if (Data.ImageTransfer != null && !String.IsNullOrEmpty(Data.ImageTransfer.vcOriginatingRxNumber) && Data.ImageTransfer.vcStorePhone != null && Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcStorePhone))
            {
                phone.Text = Validator.Instance.PhoneNumber.Format(Data.ImageTransfer.vcStorePhone);
            }

            rxNumber.HasTappedIcon = AppConfigs.BarcodeScannerEnabled;
            
            if (rxNumber.HasTappedIcon)
            {
                // Reading ScannerClicked builds a new Command and writes the analytics entry, so
                // the entry is logged here at setup rather than on each tap.
                rxNumber.IconTapCommand = ScannerClicked;
            }
            TitleBar.TitleBarText = "Transfer Rx";
        }

        public string Transfer_OldPharmacy_Instruction2
        {
            get
            {
                if (AppConfigs.BarcodeScannerEnabled)
                {
                    return AppResources.Get("Transfer_OldPharmacy_Instruction2");
                } else
                {
                    return AppResources.Get("Transfer_OldPharmacy_Instruction2NoScanner");
                }
            }
        }

        public Command ScannerClicked
        {
            get
            {
                Analytics.LogInfo("Transfer_scanner", "User clicked scanner");

                return new Command(

                #region ***ACTION***

                () =>
                {
                    if( IsScandit)
                    {
                        IScanner barcodeScanner = DependencyService.Get<IScanner>();
                        // The handler is attached before StartScan, so it is in place when the
                        // scan result arrives.
                        barcodeScanner.ScanCompleted += OnScanCompleted;
                        barcodeScanner.StartScan(this, "BarcodeScanner_Title", "BarcodeScanner_Instruction");
                    }
                    

                }

                #endregion

                );

            }
        }

        void OnScanCompleted(object source, EventArgs args)
        {
            IScanner barcodeScanner = DependencyService.Get<IScanner>();
            // Detaching first means each StartScan pairs with exactly one handler, even when scans
            // are repeated.
            barcodeScanner.ScanCompleted -= OnScanCompleted;
            ScannerResult result = (ScannerResult)args;
            if (!result.IsCancel)
            {

                #region ***ACTION***

                // Text is set on the main thread, whichever thread raises ScanCompleted.
                Device.BeginInvokeOnMainThread(() =>
                {
                    rxNumber.Text = result.Barcode;
                });

                #endregion

            }
        }



        public Command CameraClicked
        {
            get
            {
                Analytics.LogInfo("Transfer_camera", "User clicked camera");

                return new Command(


                #region ***ACTION***

                async () =>
                {
                    // With a photo already stored, the tap opens the review page instead of taking
                    // a new photo.
                    if( Data.ImageTransfer.HasTransferImage )
                    {
                        await Navigation.PushAsync( new TransferReviewPhoto( Data ) );
                    }
                    else
                    {
                        if( CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported )
                        {
                            Data.ImageTransfer.bTransferImage = await TransferController.TakeTransferPhoto();
                            // Redraws the box so it switches to the after state once a photo has
                            // been stored.
                            SetupCameraBox();
                        }
                    }
                }


                #endregion


                );
            }
        }



        public void SetupCameraBox()
        {
            if( Data.ImageTransfer.HasTransferImage )
            {
                CameraBoxControl.LabelText = "";
                CameraBoxControl.InstructionText = AppResources.Get( "CameraBoxView_InstructionAfter" );
                CameraBoxControl.IsAfter = true;
                // The factory opens a new stream over the photo each time the image is loaded.
                var image = Data.ImageTransfer.bTransferImage;
                CameraBoxControl.IconSource = ImageSource.FromStream( () => { return new System.IO.MemoryStream( image ); } );
            }
            else
            {
                CameraBoxControl.LabelText = AppResources.Get( "CameraBoxView_TitleBefore" );
                CameraBoxControl.InstructionText = AppResources.Get( "CameraBoxView_InstructionBefore" );
                CameraBoxControl.IsAfter = false;
                CameraBoxControl.IconSource = null;
            }
        }



        async void Continue_Clicked( System.Object sender, System.EventArgs e )
        {
            #region ***ACTION***

            await ShowActivityIndicator( async () =>
            {
                string sMissingItems = GetMissingItems();
                // GetMissingItems only appends to the base label, so equal lengths mean nothing
                // was missing. For example, an empty phone adds "\n - " plus the phone label,
                // which makes the message longer and sends it to the alert branch.
                if( sMissingItems.Length == AppResources.Get( "Label_MissingRequiredInformation" ).Length )
                {
                    // The cleaned phone is saved to the model before validation, so it is kept
                    // even when the check below fails.
                    Data.ImageTransfer.vcStorePhone = Validator.Instance.PhoneNumber.Clean( phone.Text );
                    if( !Validator.Instance.PhoneNumber.IsValid( Data.ImageTransfer.vcStorePhone ) )
                    {
                        await ShowAlertAsync( AppResources.Get( "Title_InvalidStorePhone" ), AppResources.Get( "Label_InvalidStorePhone" ) );
                    }
                    else if( !Validator.Instance.RxNumber.IsValidForTransfers( Data.ImageTransfer.vcOriginatingRxNumber ) )
                    {
                        await ShowAlertAsync( AppResources.Get( "Title_InvalidRxNumber" ), AppResources.Get( "Label_InvalidRxNumber" ) );
                    }
                    else
                    {
                        // The flag is set before GetNextPage runs, so the controller sees this
                        // step as complete when it picks the next page.
                        Data.IsFinishedOldPharmacyInfo = true;
                        NavController.SwitchPage( TransferController.GetNextPage( Data ), true, 1 );
                    }
                }
                else
                {
                    await ShowAlertAsync( AppResources.Get( "Title_MissingRequiredInformation" ), sMissingItems );
                }
            } );


            #endregion
        }

        string GetMissingItems()
        {
            string sMessage = AppResources.Get( "Label_MissingRequiredInformation" );

            // The phone is read from the entry's text, but the Rx number is read from the model,
            // so the rxNumber entry must write its value into vcOriginatingRxNumber.
            if( string.IsNullOrEmpty( phone.Text ) )
            {
                sMessage += String.Format( "\n - {0}", phone.LabelText );
            }
            if( string.IsNullOrEmpty( Data.ImageTransfer.vcOriginatingRxNumber ) )
            {
                sMessage += String.Format( "\n - {0}", rxNumber.LabelText );
            }

            return sMessage;
        }



        protected override async Task<bool> OnBackActionAsync()
        {
            // TransferController decides the back target, using PageID to identify this step.
            await ShowActivityIndicator( async () =>
            {
                await TransferController.BackBtnClicked( PageID, Data );
            } );

            // Returns true once the controller's back handling has finished.
            return true;
        }

        void Cancel_Clicked( System.Object sender, System.EventArgs e )
        {
            NavController.GoHome();
        }


    }
}
