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
    public class ScannerRx : TorvaNia.Base.BarcodeScannerRx.IScannerRx
    {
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
        /// Must run before StartScan. Every listed symbology gets the same lengthRange.
        /// </summary>
        public void Initialize(string appKey, int[] symbologies, short[] lengthRange)
        {
            AppKey = appKey;
            // ScanRxActivity receives its own copy of the key.
            ScanRxActivity.AppKey = AppKey;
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
            ScanRxActivity.SetText(titleTextKey, bodyTextKey);
            // Text keys are set first so they are in place before ScanRxActivity starts.
            CurrentContext.StartActivity(typeof(ScanRxActivity));

            // Listen for scanner response in case listener is used.
            Task.Run(() =>
            {
                // Wait until result is not null.
                while (Result == null)
                {
                    // Polls ScannerRx.Result every 100 ms. ScanCompleted is raised on this
                    // background task only after that field becomes non-null.
                    System.Threading.Thread.Sleep(100);
                }

                // Invoke delegate.
                ScanCompleted?.Invoke(this, Result);
            });
        }
    }
}
