// Stands in for ZXing.Net.Mobile.Forms' scanner page: the camera view that reads barcodes. It
// scans while on screen; the host shows it a code (RaiseScanResult, decoded with ZXing.Net).
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        bool isScanning;

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => isScanning;
            set
            {
                isScanning = value;
                Console.WriteLine(value ? "[scanner] scanning" : "[scanner] stopped");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        // Host: the camera sees this code; it counts only while scanning.
        public void RaiseScanResult(Result result)
        {
            if (IsScanning)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }
}
