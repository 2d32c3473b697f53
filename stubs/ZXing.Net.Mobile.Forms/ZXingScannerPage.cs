// Stands in for ZXing.Net.Mobile.Forms' ZXingScannerPage: the camera scanner page; the device feeds it what the camera reads through SendScanResult.
using ZXing.Mobile;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null) => Options = options;

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }

        public bool IsScanning { get; set; } = true;

        // Focus is the camera's; there is nothing to move here.
        public void AutoFocus() { }

        public void SendScanResult(Result result)
        {
            if (IsScanning)
                OnScanResult?.Invoke(result);
        }
    }
}
