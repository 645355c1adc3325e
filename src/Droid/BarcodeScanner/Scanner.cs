using Java.Lang;
using TorvaNia.Base.BarcodeScanner;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using System.Threading.Tasks;

namespace TorvaNia.Droid.BarcodeScanner
{
    /// <summary>
    /// Scanner class. Deals with opening scanning activity and returning the result 
    /// </summary>
    public class Scanner : TorvaNia.Base.BarcodeScanner.IScanner
    {
        /// <summary>
        /// Raised from a background task, not the UI thread, once the scan screen sets Result.
        /// </summary>
        public event ScanCompletedDelegate ScanCompleted;

        /// <summary>
        /// The app key set for Scandit usage.
        /// </summary>
        public static string AppKey;

        /// <summary>
        /// Indicates whether torch should be enabled or disabled.
        /// </summary>
        public static bool TorchEnabled;

        /// <summary>
        /// Indicates whether camera switch should be enabled or disabled.
        /// </summary>
        public static bool SwitchEnabled;

        /// <summary>
        /// Enabled settings.
        /// </summary>
        public static ScanditBarcodePicker.Android.ScanSettings Settings;

        /// <summary>
        /// The result of the scan.
        /// </summary>
        public static ScannerResult Result;

        /// <summary>
        /// Gets the current activity.
        /// </summary> 
        private Activity CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        /// <summary>
        /// Must run before StartScan, because the scan screen throws without Settings. Every listed
        /// symbology gets the same lengthRange.
        /// </summary>
        public void Initialize(string appKey, int[] symbologies, short[] lengthRange)
        {
            AppKey = appKey;
            // The scan screen reads its own copy of the key when it creates the picker.
            ScanActivity.AppKey = AppKey;
            Settings = ScanditBarcodePicker.Android.ScanSettings.Create();

            foreach (int item in symbologies)
            {
                Settings.SetSymbologyEnabled(item, true);
                var symbologySettings = Settings.GetSymbologySettings(item);
                symbologySettings.SetActiveSymbolCounts(lengthRange);
            }
        }

        public void StartScan(Xamarin.Forms.Page parent, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction")
        {
            // Without the reset, the wait below would return the previous scan at once.
            Result = null; // Reset last scan result
            ScanActivity.SetText(titleTextKey, bodyTextKey);
            // Text keys are set first because the new activity reads them in OnCreate.
            CurrentContext.StartActivity(typeof(ScanActivity));

            // Listen for scanner response in case listener is used.
            Task.Run(() =>
            {
                // Wait until result is not null.
                while (Result == null)
                {
                    // Polls every 100 ms, so ScanCompleted fires up to about 100 ms after Result
                    // is set. The wait ends only once Result is assigned.
                    System.Threading.Thread.Sleep(100);
                }

                // Invoke delegate.
                ScanCompleted?.Invoke(this, Result);
            });
        }
    }
}
