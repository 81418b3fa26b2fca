using System.Drawing;

namespace AutoScan.BarcodeScanningCommon
{
    /// <summary>
    /// A barcode engine supplied by a plugin. pageNumber counts from 0, Rectangle.Empty means the
    /// whole page, rotationAngle is in degrees and barcodeFlags 0 means any barcode type.
    /// </summary>
    public interface IRecognizer
    {
        BarcodeDecodeResponse DecodeImage(string fileName, int pageNumber, Rectangle region, int rotationAngle, int barcodeFlags);
    }
}
