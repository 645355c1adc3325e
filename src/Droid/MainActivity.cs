/*
 * Android entry activity. The order of steps matters: Forms and the plugins are initialised first;
 * then the Android services are registered with DependencyService before any Get call and before
 * App is created; the analytics statics are set; both scanners are initialised with the same
 * symbologies and lengths; notifications are started; and only then is the Forms App loaded.
 */
using Android.App;
using Android.OS;
using Firebase.Analytics;
using Plugin.CurrentActivity;
using ScanditBarcodePicker.Android.Recognition;
using TorvaNia.Base.BarcodeScanner;
using TorvaNia.Base.BarcodeScannerRx;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using TorvaNia.Droid.BarcodeScanner;
using TorvaNia.Droid.Helpers;
using TorvaNia.Droid.i18n;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TorvaNia.Droid
{
    /// <summary>
    /// The app's start: sets up Forms and the plugins, registers the Android implementations of
    /// the shared services, then shows the Forms application.
    /// </summary>
    [Activity(Label = "TorvaNia", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The barcodes the scanners read Rx numbers from, and the lengths they accept.
        /// </summary>
        private static readonly int[] RxSymbologies = { Barcode.SymbologyCode128, Barcode.SymbologyCode39, Barcode.SymbologyInterleaved2Of5 };
        /// <summary>
        /// Lengths 6 through 12 inclusive. Both scanners share this array.
        /// </summary>
        private static readonly short[] RxNumberLengths = { 6, 7, 8, 9, 10, 11, 12 };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Forms.Init must run before anything that uses Xamarin.Forms, DependencyService
            // included.
            Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);

            // Each Register pairs an interface with its Android class. Get then hands out an
            // instance of that class.
            DependencyService.Register<IAnalytics, DroidAnalytics>();
            DependencyService.Register<IPushHandler, PushHandler_droid>();
            DependencyService.Register<IMessageCenter, MessageCenter>();
            DependencyService.Register<IUtils, Utils>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IScanner, Scanner>();
            DependencyService.Register<IScannerRx, ScannerRx>();
            DependencyService.Register<IAndroidMethods, AndroidMethods>();

            // These statics are set before any analytics call can reach DroidAnalytics.
            DroidAnalytics.MainActivity = this;
            DroidAnalytics.Analytics = FirebaseAnalytics.GetInstance(this);

            // No Scandit key ships with the app.
            DependencyService.Get<IScanner>().Initialize(null, RxSymbologies, RxNumberLengths);
            // The Rx scanner gets the same null key, symbologies and lengths as the general
            // scanner.
            DependencyService.Get<IScannerRx>().Initialize(null, RxSymbologies, RxNumberLengths);
            // The config flag is copied into a static, so the old-pharmacy page reads it without
            // consulting AppConfigs.
            TransferOldPharmacyInfo.IsScandit = AppConfigs.IsUsingScandit;

            // The flags are combined with |, so both notification services are set up.
            DependencyService.Get<IPushHandler>().InitNotifications(NotificationServices.UrbanAirship | NotificationServices.Firebase);

            // The App is loaded last, so every service it asks for is already registered.
            LoadApplication(new App());
        }
    }
}
