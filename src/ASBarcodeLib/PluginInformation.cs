/*
 * Holds one plugin's name, version, load error text (empty unless set) and the recognizers it
 * supplies.
 */
using System.Collections.Generic;
using AutoScan.BarcodeScanningCommon;

namespace ASBarcodeLib
{
    public class PluginInformation
    {
        public string PluginName { get; set; }
        public string PluginVersion { get; set; }
        public string PluginErrorMessage { get; set; } = string.Empty;
        public List<IRecognizer> Recognizers { get; } = new List<IRecognizer>();
    }
}
