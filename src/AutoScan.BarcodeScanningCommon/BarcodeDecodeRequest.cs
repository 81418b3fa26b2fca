/*
 * Carries one decode call's arguments: file, page, region, rotation and barcode-type flags, with
 * an empty file name by default.
 */
using System.Drawing;

namespace AutoScan.BarcodeScanningCommon
{
    public class BarcodeDecodeRequest
    {
        public string FileName { get; set; } = string.Empty;
        public int PageNumber { get; set; }
        public Rectangle Region { get; set; }
        public int RotationAngle { get; set; }
        public int BarcodeFlags { get; set; }
    }
}
