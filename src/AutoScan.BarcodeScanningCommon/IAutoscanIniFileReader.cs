/*
 * Reads one setting by section and key; the result may be null.
 */
namespace AutoScan.BarcodeScanningCommon
{
    public interface IAutoscanIniFileReader
    {
        string? GetValue(string section, string key);
    }
}
