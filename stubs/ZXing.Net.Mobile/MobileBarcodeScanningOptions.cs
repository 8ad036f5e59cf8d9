// Stand-in for ZXing.Mobile.MobileBarcodeScanningOptions: what the scanner looks for and how often.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>
        /// There is no camera here; frames come from whoever calls ProcessFrame.
        /// </summary>
        public bool? UseFrontCameraIfAvailable { get; set; }

        /// <summary>
        /// Empty or null means every format ZXing knows.
        /// </summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        /// <summary>
        /// Milliseconds after a found code during which frames are not decoded.
        /// </summary>
        public int DelayBetweenContinuousScans { get; set; }
    }
}
