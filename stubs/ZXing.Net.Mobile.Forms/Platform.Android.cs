// Stands in for ZXing.Net.Mobile.Forms.Android's Platform: Init makes the Forms scanner page usable on the device; the page
// here needs no native camera view, the device feeds it what the camera reads (ZXingScannerPage.SendScanResult).
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}
