using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ScanditBarcodePicker.Android;
using ScanditBarcodePicker.Android.Recognition;
using System;
using Xamarin.Forms.Platform.Android;
using static ScanditBarcodePicker.Android.BarcodePicker;


namespace TorvaNia.Droid.BarcodeScanner
{
    using Base.BarcodeScanner;
    using Base.i18n;
    using Base.Models;


    /// <summary>
    /// Full-screen scanner. It never returns an Android activity result. Every exit instead sets
    /// ScannerRx.Result: the scanned data with false on a scan, or an empty string with true on any
    /// close path.
    /// </summary>
    [Activity(Label = "ScanRxActivity")]
    public class ScanRxActivity : Android.App.Activity, IOnScanListener, IDialogInterfaceOnCancelListener
    {
        /// <summary>
        /// Tags the camera request, so OnRequestPermissionsResult handles only results carrying
        /// this code and passes all others to the base class.
        /// </summary>
        private const int CameraPermissionRequest = 0;
        private BarcodePicker barcodePicker;

        //Flag to keep from trying a second request without the user selecting "Don't Ask Again"
        private bool deniedCameraAccess;

        // The App Key can be found in the Scandit Dashboard.
        public static string AppKey;

        /// <summary>
        /// These are AppResources keys, not display text. They are static, so keys set through
        /// SetText stay in effect for later scanner instances until set again.
        /// </summary>
        private static string TitleTextKey = "BarcodeScanner_Title";
        private static string BodyTextKey = "BarcodeScanner_Instruction";

        /// <summary>
        /// Call this before the activity starts. OnCreate reads both keys once when it builds the
        /// overlay, so later calls do not change a scanner that is already open.
        /// </summary>
        public static void SetText(string titleTextKey, string bodyTextKey)
        {
            TitleTextKey = titleTextKey;
            BodyTextKey = bodyTextKey;
        }

        // Initializer must be done in OnCreate.
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // hide title bar
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            // hide status bar
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            // The license key must be set before the BarcodePicker is constructed in the next
            // call. So AppKey has to be assigned before this activity is launched.
            ScanditLicense.AppKey = AppKey; //For Android, we need to set this in the oncreate life method.
            // This must stay after RequestWindowFeature, because it calls SetContentView and
            // Android rejects window features once content is set. Despite its name, it only
            // builds the picker; OnResume starts the camera.
            InitializeAndStartBarcodeScanning(TitleTextKey, BodyTextKey);
        }

        // Remember to call stopScanning() when the activity pauses.
        protected override void OnPause()
        {
            base.OnPause();

            GC.Collect(); // This is suggested by docs https://docs.scandit.com/stable/android/index.html#Reusing-an-Existing-License-Key
            barcodePicker.StopScanning();
            // OnRequestPermissionsResult reads this flag, so a grant that arrives while paused
            // does not start the camera in the background.
            paused = true;
        }

        // Remember to call startScanning() when the activity resumes.
        protected override void OnResume()
        {
            base.OnResume();
            // This is cleared before the permission check, so a grant delivered after this resume
            // can start scanning straight away.
            paused = false;

            // Runtime camera permission exists only from API 23. Below that, permission is granted
            // at install.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                // The permission dialog pauses and resumes this activity. Without
                // deniedCameraAccess, a denial would trigger a new request on every resume. The
                // flag is per instance, so a new scanner asks again.
                if (CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                {
                    // Requesting permission as necessary
                    if (!deniedCameraAccess)
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, CameraPermissionRequest);
                }
                else
                {
                    barcodePicker.StartScanning();
                }
            }
            else
            {
                //just start because we are not restricted
                barcodePicker.StartScanning();
            }
        }

        /// <summary>
        /// The dialog can be cancelled if no connection could be established to the license
        /// verification server for a long time, or if the app key is invalid (if e.g. the bundle identifier is different 
        /// from the one registered in the license key for this app key), or if the license key doesn't allow using the 
        /// barcode recognition on the current platform (e.g. using a free license key on a device, ...).
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            // This is the license dialog path. It closes the scanner and reports the same
            // cancelled result as the other exits.
            barcodePicker.StopScanning();
            Finish();
            CancelScanner();
        }

        /// <summary>
        /// Going back reports a cancelled result, so the shared screens receive a result instead of
        /// none.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
            CancelScanner();
        }

        public void CancelScanner()
        {
            // Route back to Xamarin Forms if user goes back in Android
            Finish();

            // Back, the license dialog and both close buttons all produce this same shape: empty
            // data with the flag true.
            ScannerRx.Result = new ScannerResult(String.Empty, true);

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == CameraPermissionRequest)
            {
                // grantResults can be empty when the request is interrupted, so check its length
                // before indexing.
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    deniedCameraAccess = false;
                    // If the activity is paused, do not start; OnResume starts the camera once the
                    // permission is granted.
                    if (!paused)
                        barcodePicker.StartScanning();
                }
                else
                {
                    deniedCameraAccess = true;
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        /// <summary>
        /// Starts as true, so a permission result arriving before the first OnResume cannot start
        /// scanning.
        /// </summary>
        private bool paused = true;

        /// <summary>
        /// Shared code must set ScannerRx.Settings before launching. Otherwise OnCreate throws a
        /// UserException and the activity never shows.
        /// </summary>
        private void InitializeAndStartBarcodeScanning(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            // Create the barcode picker instance using the settings from above.
            if ( ScannerRx.Settings == null )
            {
                throw new UserException(AppResources.Get("Label_ErrorTitle"), AppResources.Get("Label_ErrorBarcdoeNotInit"));
            }
            // barcodePicker must exist before SetupOverlay, which dereferences it throughout.
            barcodePicker = new BarcodePicker(this, ScannerRx.Settings);

            SetupOverlay(titleTextKey, bodyTextKey);

            // Register self as a listener to get informed whenever a new code has been recognized.
            barcodePicker.SetOnScanListener(this);

            // Set the picker as content view. Alternatively you can use it as any other view-
            // See also the BarcodePicker.setLayoutParams() method.
            SetContentView(barcodePicker);
        }


        /// <summary>
        /// Only the first newly recognized code in a session is used; others in the same batch are
        /// dropped. A count of 0 does nothing. UI work is marshalled with RunOnUiThread.
        /// </summary>
        public void DidScan(IScanSession session)
        {
            if (session.NewlyRecognizedCodes.Count > 0)
            {
                Barcode barcode = session.NewlyRecognizedCodes[0];
                Console.WriteLine("barcode scanned: {0}, '{1}'", barcode.SymbologyName, barcode.Data);

                GC.Collect(); // This is suggested by docs https://docs.scandit.com/stable/android/index.html#Reusing-an-Existing-License-Key

                // Stop the session at once, so no further codes are delivered before the UI-thread
                // block runs.
                session.StopScanning();
                RunOnUiThread(() =>
                {
                    barcodePicker.StopScanning();
                    Finish();

                    // The flag false marks a real scan. The data comes from the barcode captured
                    // by the closure.
                    ScannerRx.Result = new ScannerResult(barcode.Data, false);
                });
            }
        }

        /// <summary>
        /// Converts dp to pixels, truncating. For example, 20dp at density 2.75 gives 55px, and
        /// 60dp at 1.5 gives 90px.
        /// </summary>
        int ToPixel(float dip)
        {
            return (int)(dip * Resources.DisplayMetrics.Density);
        }

        private void SetupOverlay(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            barcodePicker.OverlayView.SetTorchEnabled(ScannerRx.TorchEnabled);
            barcodePicker.OverlayView.SetCameraSwitchVisibility(
                    ScannerRx.SwitchEnabled ? 2 : 0);

            barcodePicker.OverlayView.SetGuiStyle(0);
            BarcodePickerOverlay barcodeRL = barcodePicker.OverlayView;


            TextView titleText = new TextView(BaseContext);
            titleText.Text = AppResources.Get(titleTextKey);
            titleText.SetTypeface(Android.Graphics.Typeface.DefaultBold, Android.Graphics.TypefaceStyle.Bold);
            // The resource lookups here cast from Xamarin.Forms Application resources. They throw
            // if a key is missing or Application.Current is not running.
            titleText.SetTextColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TitleBarLabelColor"]).ToAndroid());
            titleText.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
            RelativeLayout.LayoutParams bl_rp1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            bl_rp1.AddRule(LayoutRules.CenterHorizontal);
            bl_rp1.AddRule(LayoutRules.CenterVertical);

            ImageView imageView = new ImageView(BaseContext);
            // The close area is 20dp high, centered in the 60dp bar.
            RelativeLayout.LayoutParams image_rp1 = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, ToPixel(20));
            image_rp1.AddRule(LayoutRules.CenterInParent);

            //adding a icon button to close the scanner
            RelativeLayout closeButtonView = new RelativeLayout(BaseContext);
            // 20dp side padding widens the tap target of the close area.
            closeButtonView.SetPadding(ToPixel(20), 0, ToPixel(20), 0);
            // Gives the close area an accessibility help text and keeps it in the accessibility
            // tree.
            Xamarin.Forms.Platform.Android.NativeBindingExtensions.SetValue(closeButtonView, Xamarin.Forms.AutomationProperties.HelpTextProperty, "back button");
            Xamarin.Forms.Platform.Android.NativeBindingExtensions.SetValue(closeButtonView, Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);

            RelativeLayout.LayoutParams close_rp1 = new RelativeLayout.LayoutParams(
               RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.FillParent);
            close_rp1.AddRule(LayoutRules.AlignParentLeft);
            close_rp1.AddRule(LayoutRules.CenterVertical);
            closeButtonView.AddView(imageView, image_rp1);


            // Taps here follow the same close path as back and report a cancelled result.
            closeButtonView.Click += delegate
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };

            //our title and exit button views
            RelativeLayout bl_rl = new RelativeLayout(BaseContext);
            bl_rl.SetBackgroundColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TitleBarColor"]).ToAndroid());
            // The title bar is 60dp high and pinned to the top of the overlay.
            RelativeLayout.LayoutParams bl_rp = new RelativeLayout.LayoutParams(
               RelativeLayout.LayoutParams.FillParent, ToPixel(60));
            bl_rp.AddRule(LayoutRules.CenterHorizontal);
            bl_rp.AddRule(LayoutRules.AlignParentTop);

            bl_rl.AddView(titleText, bl_rp1); //full width title
            bl_rl.AddView(closeButtonView, close_rp1);

            barcodeRL.AddView(bl_rl, bl_rp);

            global::Xamarin.Forms.BoxView boxView = new global::Xamarin.Forms.BoxView();
            boxView.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionOverlayStyle"];
            // The Forms BoxView is rendered natively, so the instruction box uses the app's shared
            // Forms style.
            var renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(boxView, Android.App.Application.Context);

            Android.Views.View instructionBox = renderer.View;
            renderer.Tracker.UpdateLayout();

            RelativeLayout.LayoutParams instructionBox_RP = new RelativeLayout.LayoutParams(
                RelativeLayout.LayoutParams.FillParent, ToPixel(60));
            instructionBox_RP.AddRule(LayoutRules.CenterHorizontal);
            instructionBox_RP.AddRule(LayoutRules.AlignParentTop);
            // The 60dp top margin places the box directly under the 60dp title bar.
            instructionBox_RP.TopMargin = ToPixel(60);

            barcodeRL.AddView(instructionBox, instructionBox_RP);

            TextView txt_instruction = new TextView(BaseContext);

            txt_instruction.Text = AppResources.Get(bodyTextKey);
            txt_instruction.SetTypeface(Android.Graphics.Typeface.DefaultBold, Android.Graphics.TypefaceStyle.Bold);

            txt_instruction.SetTextColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionColor"]).ToAndroid());

            RelativeLayout.LayoutParams txtinstruct_rp = new RelativeLayout.LayoutParams(
               RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            txtinstruct_rp.AddRule(LayoutRules.CenterHorizontal);
            txtinstruct_rp.AddRule(LayoutRules.AlignParentTop);
            // 80dp puts the instruction 20dp into the instruction box, which spans 60dp to 120dp.
            txtinstruct_rp.TopMargin = ToPixel(80);

            barcodeRL.AddView(txt_instruction, txtinstruct_rp);

            Xamarin.Forms.Button xamarinButton = new Xamarin.Forms.Button();

            xamarinButton.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeBottomButton"];
            xamarinButton.Text = AppResources.Get("Btn_CloseScanner");
            xamarinButton.Clicked += delegate
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };



            var buttonRenderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(xamarinButton, Android.App.Application.Context);
            Android.Views.View button = buttonRenderer.View;

            buttonRenderer.Tracker.UpdateLayout();

            RelativeLayout.LayoutParams button_rp = new RelativeLayout.LayoutParams(
                (int)(this.Resources.DisplayMetrics.WidthPixels * 0.85), ToPixel(45));
            button_rp.AddRule(LayoutRules.CenterHorizontal);
            button_rp.AddRule(LayoutRules.AlignParentBottom);
            button_rp.BottomMargin = ToPixel(20);

            barcodeRL.AddView(button, button_rp);
        }

    }

}
