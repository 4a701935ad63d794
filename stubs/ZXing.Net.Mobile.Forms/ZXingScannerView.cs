// Stand-in for the ZXing.Net.Mobile.Forms package, which NuGet does not serve here: the camera
// scanner view. The camera is a device, so the phone hands over what it scanned through
// RaiseScanResult; the view reports it as a ZXing.Result while it is scanning and analysing.
using System.Text;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        // The stand-in phone has no torch.
        public bool HasTorch => false;

        public bool IsTorchOn { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        public bool IsScanning { get; set; }

        /// <summary>
        /// Returns false when the view is not scanning or not analysing, so nothing was reported.
        /// </summary>
        public bool RaiseScanResult(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return false;
            }

            OnScanResult?.Invoke(new Result(text, Encoding.UTF8.GetBytes(text), new ResultPoint[0], format));
            return true;
        }
    }
}
