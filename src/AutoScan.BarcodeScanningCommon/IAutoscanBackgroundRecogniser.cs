/*
 * The contract AutoscanBackgroundRecogniser implements for listing, decoding and moving scanned
 * files.
 */
namespace AutoScan.BarcodeScanningCommon
{
    public interface IAutoscanBackgroundRecogniser
    {
        IEnumerable<string> ReadyToScan();
        BarcodeDecodeResponse DecodeFile(string fileName);
        void MovedFailed();
    }
}
