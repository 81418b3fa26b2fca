using Microsoft.Extensions.Configuration;

namespace AutoScan.BarcodeScanningCommon
{
    public class AutoscanIniFileReader : IAutoscanIniFileReader
    {
        private readonly IConfiguration _settings;

        // Reads the whole stream here, so the caller may close it as soon as this returns.
        public AutoscanIniFileReader(Stream stream)
        {
            _settings = new ConfigurationBuilder().AddIniStream(stream).Build();
        }

        public string? GetValue(string section, string key)
        {
            return _settings[ConfigurationPath.Combine(section, key)];
        }
    }
}
