/*
 * Scanner contract: configure once with Initialize, then call StartScan over a page; results come
 * back through the ScanCompleted event.
 */
using System;
using Xamarin.Forms;

namespace TorvaNia.Base.BarcodeScanner
{
    public delegate void ScanCompletedDelegate(object source, EventArgs args);

    public interface IScanner
    {
        void Initialize(string appKey, int[] symbologies, short[] lengthRange);
        void StartScan(Page parentPage, string titleTextKey = "BarcodeScanner_Title", string bodyTextKey = "BarcodeScanner_Instruction");
        event ScanCompletedDelegate ScanCompleted;

    }
}
