using System;

namespace TorvaNia.Base.BarcodeScanner
{
    /// <summary>
    /// What a scan screen hands back through ScanCompleted: the barcode read, or an empty barcode
    /// with IsCancel set when the screen was closed without a read.
    /// </summary>
    public class ScannerResult : EventArgs
    {
        public string Barcode { get; }
        public bool IsCancel { get; }

        public ScannerResult(string barcode, bool isCancel)
        {
            Barcode = barcode;
            IsCancel = isCancel;
        }
    }
}
