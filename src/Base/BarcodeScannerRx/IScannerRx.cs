/*
 * Same members as IScanner, declared as a separate contract, and reusing its ScanCompletedDelegate
 * for the completion event.
 */
using Xamarin.Forms;
using TorvaNia.Base.BarcodeScanner;

namespace TorvaNia.Base.BarcodeScannerRx
{
    public interface IScannerRx
    {
        void Initialize(string appKey, int[] symbologies, short[] lengthRange);
        void StartScan(Page parentPage, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction");
        event ScanCompletedDelegate ScanCompleted;

    }
}
