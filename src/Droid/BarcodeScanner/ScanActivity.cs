/*
 * Shows a full-screen Scandit barcode picker with a custom overlay and reports the outcome through
 * the static Scanner.Result, which Scanner.StartScan polls until it is no longer null.
 * Scanner.Initialize must run first: it supplies AppKey and Scanner.Settings, and OnCreate throws
 * a UserException without those settings. The camera starts in OnResume once permission is
 * granted, or later from the permission callback, and stops in OnPause. A scan stores the code
 * data with the flag false; the back key, dialog cancel and both close controls store an empty
 * string with the flag true.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using ScanditBarcodePicker.Android;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using Android.Content.PM;
using System;
using ScanditBarcodePicker.Android.Recognition;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using RelativeLayout = Android.Widget.RelativeLayout;
using Color = Xamarin.Forms.Color;


namespace TorvaNia.Droid.BarcodeScanner
{
    [Activity(Label = "ScanActivity")]
    public class ScanActivity : Activity, IOnScanListener, IDialogInterfaceOnCancelListener
    {
        /// <summary>
        /// Identifies this activity's camera request in OnRequestPermissionsResult; results
        /// carrying any other request code go to the base class.
        /// </summary>
        const int CameraPermissionRequest = 0;

        BarcodePicker barcodePicker;

        /// <summary>
        /// Starts true and becomes false only in OnResume, so a permission grant that arrives while
        /// the activity is in the background does not start the camera.
        /// </summary>
        bool paused = true;
        /// <summary>
        /// Once the camera is refused, OnResume makes no further request, so the user is not
        /// prompted again on every resume of this instance.
        /// </summary>
        bool deniedCameraAccess = false;

        /// <summary>
        /// These keys are static and shared by all instances; SetText replaces them before the
        /// activity starts and OnCreate reads them.
        /// </summary>
        static string TitleTextKey = "BarcodeScanner_Title";
        static string BodyTextKey = "BarcodeScanner_Instruction";

        /// <summary>
        /// Copied into ScanditLicense in OnCreate, before the BarcodePicker is constructed.
        /// </summary>
        public static string AppKey;

        public static void SetText(string titleTextKey, string bodyTextKey)
        {
            TitleTextKey = titleTextKey;
            BodyTextKey = bodyTextKey;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features must be requested before SetContentView, which runs inside
            // InitializeAndStartBarcodeScanning.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            ScanditLicense.AppKey = AppKey;
            InitializeAndStartBarcodeScanning(TitleTextKey, BodyTextKey);
        }

        protected override void OnPause()
        {
            base.OnPause();
            System.GC.Collect();
            // Releases the camera while the activity is hidden; OnResume starts it again.
            barcodePicker.StopScanning();
            paused = true;
        }

        protected override void OnResume()
        {
            base.OnResume();

            paused = false;

            // Check for camera permission
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // Runtime permissions exist only from API 23 (M); on older versions the permission
                // is granted at install time, so the else branch starts scanning directly.
                if (CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted)
                {
                    if (!deniedCameraAccess)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, CameraPermissionRequest);
                    }
                }
                else
                {
                    barcodePicker.StartScanning();
                }
            }
            else
            {
                barcodePicker.StartScanning();
            }
        }

        /// <summary>
        /// Called through IDialogInterfaceOnCancelListener; it stops the camera and reports a
        /// cancelled scan.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            barcodePicker.StopScanning();
            Finish();
            CancelScanner();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Finish();
            CancelScanner();
        }


        /// <summary>
        /// Uses only the first newly recognized code; if two codes appear in one frame, index 0 is
        /// kept and the other is dropped. Frames with no new codes do nothing. Stopping the picker
        /// and finishing run on the UI thread, and Result is assigned last, so the polling task in
        /// Scanner.StartScan fires only after the activity is closing.
        /// </summary>
        public void DidScan(IScanSession session)

        {
            if (session.NewlyRecognizedCodes.Count > 0)
            {
                Barcode code = session.NewlyRecognizedCodes[0];
                System.Console.WriteLine("barcode scanned: {0}, '{1}'", code.SymbologyName, code.Data);
                GC.Collect();
                session.StopScanning();
                RunOnUiThread(() =>
                {
                    barcodePicker.StopScanning();
                    Finish();

                    Scanner.Result = new ScannerResult(code.Data, false);
                });
            }

        }

        /// <summary>
        /// Marks the scan as cancelled, with empty data and the flag true, which ends the wait loop
        /// in Scanner.StartScan.
        /// </summary>
        public void CancelScanner()
        {
            Finish();
            Scanner.Result = new ScannerResult(string.Empty, true);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == CameraPermissionRequest)
            {
                // An empty grantResults array, as when the request is interrupted, counts as a
                // denial.
                if (grantResults.Length != 0 && grantResults[0] == Permission.Granted)
                {
                    deniedCameraAccess = false;
                    if (!paused)
                    {
                        barcodePicker.StartScanning();
                    }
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
        /// OnCreate always passes both keys, so the defaults do not apply there. The overlay is
        /// built before the listener is attached and before the picker becomes the content view.
        /// </summary>
        private void InitializeAndStartBarcodeScanning(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            if (Scanner.Settings == null)
            {
                throw new UserException(AppResources.Get("Label_ErrorTitle"), AppResources.Get("Label_ErrorBarcdoeNotInit"));
            }

            barcodePicker = new BarcodePicker(this, Scanner.Settings);
            SetupOverlay(titleTextKey, bodyTextKey);
            barcodePicker.SetOnScanListener(this);
            SetContentView(barcodePicker);
        }

        /// <summary>
        /// Converts density-independent units to pixels and truncates the result; for example, 20
        /// dp at density 2.625 gives 52.5, which becomes 52.
        /// </summary>
        int ToPixel(float dip)
        {
            return (int)(dip * Resources.DisplayMetrics.Density);
        }

        private void SetupOverlay(string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            barcodePicker.OverlayView.SetTorchEnabled(Scanner.TorchEnabled);
            barcodePicker.OverlayView.SetCameraSwitchVisibility(Scanner.SwitchEnabled ? 2 : 0);
            barcodePicker.OverlayView.SetGuiStyle(0);
            // The overlay stacks a 60 dp title bar at the top, a 60 dp instruction band directly
            // below it, the instruction text over that band, and a close button at the bottom.
            var overlay = barcodePicker.OverlayView;
            var title = new TextView(BaseContext);
            title.Text = AppResources.Get(titleTextKey);
            title.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            // The colour and style keys used here must exist in Application.Current.Resources,
            // because the ResourceDictionary indexer throws for a missing key.
            title.SetTextColor(((Color)Xamarin.Forms.Application.Current.Resources["TitleBarLabelColor"]).ToAndroid());
            title.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);

            var titleLayout = new RelativeLayout.LayoutParams(
                WindowManagerLayoutParams.WrapContent,
                WindowManagerLayoutParams.WrapContent);

            titleLayout.AddRule(LayoutRules.CenterHorizontal);
            titleLayout.AddRule(LayoutRules.CenterVertical);
                        
            var closeIcon = new ImageView(BaseContext);

            var closeIconLayout = new RelativeLayout.LayoutParams(
                WindowManagerLayoutParams.WrapContent,
                ToPixel(20));

            closeIconLayout.AddRule(LayoutRules.CenterInParent);

            // Horizontal padding of 20 dp on each side, together with full bar height, gives the
            // close area a larger touch target than the icon itself.
            var closeIconContainer = new RelativeLayout(BaseContext);
            closeIconContainer.SetPadding(ToPixel(20), 0, ToPixel(20), 0);
            closeIconContainer.SetValue(Xamarin.Forms.AutomationProperties.HelpTextProperty, "back button");
            closeIconContainer.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);

            var closeIconContainerLayout = new RelativeLayout.LayoutParams(
               WindowManagerLayoutParams.WrapContent,
               WindowManagerLayoutParams.MatchParent);

            closeIconContainerLayout.AddRule(LayoutRules.AlignParentLeft);
            closeIconContainerLayout.AddRule(LayoutRules.CenterVertical);

            closeIconContainer.AddView(closeIcon, closeIconLayout);
            // Tapping the close area ends the session as cancelled, the same as the back key.
            closeIconContainer.Click += (sender, e) =>
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };

            var titleBarLayout = new RelativeLayout(BaseContext);
            titleBarLayout.SetBackgroundColor(((Color)Xamarin.Forms.Application.Current.Resources["TitleBarColor"]).ToAndroid());

            var titleBarLayoutSize = new RelativeLayout.LayoutParams(
               WindowManagerLayoutParams.MatchParent,
               ToPixel(60));

            titleBarLayoutSize.AddRule(LayoutRules.CenterHorizontal);
            titleBarLayoutSize.AddRule(LayoutRules.AlignParentTop);

            titleBarLayout.AddView(title, titleLayout);
            titleBarLayout.AddView(closeIconContainer, closeIconContainerLayout);
            overlay.AddView(titleBarLayout, titleBarLayoutSize);
                      
            // A Xamarin.Forms BoxView is turned into a native Android view with a renderer, and
            // UpdateLayout is called before the view is added to the overlay.
            var instructionBoxView = new BoxView();
            instructionBoxView.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionOverlayStyle"];
            var renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(instructionBoxView, Android.App.Application.Context);
            var view = renderer.View;
            renderer.Tracker.UpdateLayout();

            var instructionLayout = new RelativeLayout.LayoutParams(
               WindowManagerLayoutParams.MatchParent,
               ToPixel(60));

            instructionLayout.AddRule(LayoutRules.CenterHorizontal);
            instructionLayout.AddRule(LayoutRules.AlignParentTop);
            // A 60 dp top margin places the band directly under the 60 dp title bar.
            instructionLayout.TopMargin = ToPixel(60);

            overlay.AddView(view, instructionLayout);

            var instructionText = new TextView(BaseContext);
            instructionText.Text = AppResources.Get(bodyTextKey);
            instructionText.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            instructionText.SetTextColor(((Color)Xamarin.Forms.Application.Current.Resources["BarcodeInstructionColor"]).ToAndroid());

            var instructionTextLayout = new RelativeLayout.LayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            instructionTextLayout.AddRule(LayoutRules.CenterHorizontal);
            instructionTextLayout.AddRule(LayoutRules.AlignParentTop);
            // An 80 dp top margin puts the text 20 dp inside the instruction band.
            instructionTextLayout.TopMargin = ToPixel(80);

            overlay.AddView(instructionText, instructionTextLayout);

            // A Xamarin.Forms Button is rendered natively in the same way as the BoxView; its
            // Clicked handler cancels the scan.
            var btn = new Button();
            btn.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["BarcodeBottomButton"];
            btn.Text = AppResources.Get("Btn_CloseScanner");
            btn.Clicked += (sender, e) =>
            {
                barcodePicker.StopScanning();
                Finish();
                CancelScanner();
            };

            var renderer2 = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(btn, Android.App.Application.Context);
            var view2 = renderer2.View;
            renderer2.Tracker.UpdateLayout();

             // The width is 85 percent of the screen's pixel width, so a 1080 px wide screen gives
             // 918 px; the height is 45 dp, placed 20 dp above the bottom edge.
             var btnLayout = new RelativeLayout.LayoutParams((int)(Resources.DisplayMetrics.WidthPixels * .85), ToPixel(45));

            btnLayout.AddRule(LayoutRules.CenterHorizontal);
            btnLayout.AddRule(LayoutRules.AlignParentBottom);
            btnLayout.BottomMargin = ToPixel(20);

            overlay.AddView(view2, btnLayout);
        }
    }
}
