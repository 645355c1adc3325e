// Stands in for the Scandit Barcode Picker SDK (ScanditBarcodePicker.Android). No licence key is
// valid on this device: a picker built under any key reports that it is unlicensed, shows
// "Scandit: no valid licence key" and never starts scanning, so it never calls DidScan itself.
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using ScanditBarcodePicker.Android.Recognition;

namespace ScanditBarcodePicker.Android
{
    public static class ScanditLicense
    {
        public static string AppKey { get; set; }
    }

    public class SymbologySettings
    {
        public short[] ActiveSymbolCounts { get; private set; }

        public void SetActiveSymbolCounts(short[] counts) => ActiveSymbolCounts = counts;
    }

    public class ScanSettings
    {
        private readonly Dictionary<int, SymbologySettings> symbologies = new Dictionary<int, SymbologySettings>();

        public HashSet<int> EnabledSymbologies { get; } = new HashSet<int>();

        private ScanSettings() { }

        public static ScanSettings Create() => new ScanSettings();

        public void SetSymbologyEnabled(int symbology, bool enabled)
        {
            if (enabled)
                EnabledSymbologies.Add(symbology);
            else
                EnabledSymbologies.Remove(symbology);
        }

        public SymbologySettings GetSymbologySettings(int symbology)
        {
            if (!symbologies.TryGetValue(symbology, out var settings))
                symbologies[symbology] = settings = new SymbologySettings();
            return settings;
        }
    }

    public interface IOnScanListener
    {
        void DidScan(IScanSession session);
    }

    public class BarcodePickerOverlay : RelativeLayout
    {
        public BarcodePickerOverlay(Context context) : base(context) { }

        public bool TorchEnabled { get; private set; }
        public int CameraSwitchVisibility { get; private set; }
        public int GuiStyle { get; private set; }

        /// <summary>
        /// These setters only record the value for later reads; this stub overlay draws no torch or
        /// camera-switch button and applies no GUI style, unlike the SDK overlay, where they change
        /// what is shown over the camera.
        /// </summary>
        public void SetTorchEnabled(bool enabled) => TorchEnabled = enabled;
        public void SetCameraSwitchVisibility(int visibility) => CameraSwitchVisibility = visibility;
        public void SetGuiStyle(int guiStyle) => GuiStyle = guiStyle;
    }

    public class BarcodePicker : RelativeLayout
    {
        private IOnScanListener listener;

        public BarcodePicker(Context context, ScanSettings settings) : base(context)
        {
            Settings = settings;
            IsLicensed = Licence.Accepts(ScanditLicense.AppKey);
            OverlayView = new BarcodePickerOverlay(context);
            AddView(OverlayView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        public ScanSettings Settings { get; }
        public BarcodePickerOverlay OverlayView { get; }
        public bool IsLicensed { get; }
        public bool IsScanning { get; private set; }

        /// <summary>An unlicensed picker does not start the camera.</summary>
        public void StartScanning() => IsScanning = IsLicensed;

        public void StopScanning() => IsScanning = false;

        public void SetOnScanListener(IOnScanListener listener) => this.listener = listener;

        internal override string ScreenText => IsLicensed ? (IsScanning ? "Camera: scanning" : "Camera: stopped") : "Scandit: no valid licence key";
    }

    /// <summary>The licence check: no key is valid on this device.</summary>
    internal static class Licence
    {
        internal static bool Accepts(string appKey) => false;
    }
}

namespace ScanditBarcodePicker.Android.Recognition
{
    public interface IScanSession
    {
        IList<Barcode> NewlyRecognizedCodes { get; }
        void StopScanning();
    }

    public class Barcode
    {
        public const int SymbologyEan13 = 0x1;
        public const int SymbologyUpca = 0x4;
        public const int SymbologyCode39 = 0x20;
        public const int SymbologyCode128 = 0x40;
        public const int SymbologyInterleaved2Of5 = 0x80;

        public Barcode(string symbologyName, string data)
        {
            SymbologyName = symbologyName;
            Data = data;
        }

        public string SymbologyName { get; }
        public string Data { get; }
    }
}
