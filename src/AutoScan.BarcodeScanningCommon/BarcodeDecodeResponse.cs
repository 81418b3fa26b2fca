namespace AutoScan.BarcodeScanningCommon
{
    public class BarcodeDecodeResponse
    {
        public string FileName { get; set; } = string.Empty;
        // True when at least one barcode was read.
        public bool Ok { get; set; }
        public int BarcodeCount { get; set; }
        // The barcodes' texts joined with ", ".
        public string AllBarcodes { get; set; } = string.Empty;
    }
}
