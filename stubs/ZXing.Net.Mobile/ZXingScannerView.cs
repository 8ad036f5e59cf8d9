// Stand-in for ZXing.Net.Mobile.Forms.ZXingScannerView: a plain view with no camera; a host or test
// passes frames to ProcessFrame, which decodes them with the served ZXing.Net and raises
// OnScanResult with what it found.
using System;
using System.Diagnostics;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        DateTime lastFound = DateTime.MinValue;

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        /// <summary>
        /// Decodes a grey frame, one luminance byte a pixel, row by row (the Y plane of a camera frame).
        /// </summary>
        public Result ProcessFrame(byte[] luminance, int width, int height) =>
            ProcessFrame(new PlanarYUVLuminanceSource(luminance, width, height, 0, 0, width, height, false));

        /// <summary>
        /// Decodes a frame while scanning and analysing, and raises OnScanResult when a code is
        /// found; frames within DelayBetweenContinuousScans of the last code are skipped.
        /// </summary>
        public Result ProcessFrame(LuminanceSource frame)
        {
            if (!IsScanning || !IsAnalyzing || (DateTime.UtcNow - lastFound).TotalMilliseconds < Options.DelayBetweenContinuousScans)
                return null;
            var reader = new BarcodeReaderGeneric();
            if (Options.PossibleFormats != null && Options.PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = Options.PossibleFormats;
            var result = reader.Decode(frame);
            if (result != null)
            {
                lastFound = DateTime.UtcNow;
                Trace.WriteLine($"ZXingScannerView found {result.BarcodeFormat}: {result.Text}");
                OnScanResult?.Invoke(result);
            }
            return result;
        }
    }
}
