// Stand-in for ZXing.Net.Mobile (ZXing.Mobile.MobileBarcodeScanner, MobileBarcodeScanningOptions, ZXing.Result):
// there is no camera; Scan(options) returns what the test hook MobileBarcodeScanner.NextScanText says the camera reads
// (null: the user backs out of the scanner, as a null result). Scanning needs the camera permission
// (Android.App.Device.DeniedPermissions).
using System;
using System.Threading.Tasks;
using Android.App;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; } = true;
    }

    public class MobileBarcodeScanner
    {
        // Test hook: the barcode text the camera reads on the next scans; null means the scan is cancelled.
        public static string NextScanText { get; set; }

        public static bool IsInitialized { get; private set; }

        public static void Initialize(Application app)
        {
            IsInitialized = true;
        }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            if (!Device.IsPermissionGranted(Android.Manifest.Permission.Camera))
            {
                throw new UnauthorizedAccessException("The camera permission is not granted.");
            }

            var text = NextScanText;
            return Task.FromResult(text == null ? null : new Result(text, BarcodeFormat.CODE_128));
        }
    }
}

namespace ZXing
{
    public enum BarcodeFormat
    {
        CODE_128 = 16,
        EAN_13 = 128,
        QR_CODE = 2048,
    }

    public class Result
    {
        public Result(string text, BarcodeFormat format)
        {
            Text = text;
            BarcodeFormat = format;
        }

        public string Text { get; }

        public BarcodeFormat BarcodeFormat { get; }

        public override string ToString() => Text;
    }
}
