// Stand-in for ZXing.Mobile.MobileBarcodeScanningOptions: which formats the scanner looks for and whether it tries rotated pictures.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool AutoRotate { get; set; }
    }
}
