/*
 * Turns one BarcodeDecodeRequest into a BarcodeDecodeResponse; AutoscanBackgroundRecogniser
 * decodes files through it.
 */
namespace AutoScan.BarcodeScanningCommon
{
    public interface IBarcodeDecoder
    {
        BarcodeDecodeResponse Decode(BarcodeDecodeRequest request);
    }
}
