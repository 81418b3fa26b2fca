/*
 * Exercises the scan pipeline end to end on real temporary folders. SaveImage writes PNGs of QR
 * codes into the Scan folder under a fresh temporary root. Recogniser wires the real file system,
 * the plugin-loaded decoder and INI settings that put the Scan, Done and Failed folders under that
 * root. The tests cover the settings reader, one full scan pass, the worker's logging, region
 * cropping, and RecogniserLoader's lookup and error listing.
 */
using ASBarcodeLib;
using AutoScan.BarcodeScanningCommon;
using AutoscanBackgroundSvc;
using Microsoft.Extensions.Logging.Testing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System.IO.Abstractions;
using System.Reflection;
using System.Text;
using Xunit;
using ZXing;
using ZXing.Common;

// RecogniserLoader's plugin list is process-wide and unlocked, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoscanTests
{
    public class AutoscanTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own new temporary
        /// folder.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        // The recognizer comes from the plugins beside ASBarcodeLib.dll, as in Program.cs.
        private static IBarcodeDecoder Decoder()
        {
            // Passing empty plugin and class names still yields a recognizer, as the last test
            // also asserts.
            return new AsBarcodeDecoder(RecogniserLoader.GetRecogniser("", ""));
        }

        private AutoscanIniFileReader Settings()
        {
            // The keys match those AutoscanBackgroundRecogniser reads from [Barcodes], and all
            // three folders sit under this test's root.
            string ini = $"[Barcodes]\nScanFolder={_root}/Scan\nDoneFolder={_root}/Done\nFailedFolder={_root}/Failed\n";
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(ini));
            return new AutoscanIniFileReader(stream);
        }

        private AutoscanBackgroundRecogniser Recogniser()
        {
            // Each call builds a new decoder, settings and recogniser, so the failed-file list
            // starts empty.
            return new AutoscanBackgroundRecogniser(new FakeLogger<AutoscanBackgroundRecogniser>(), new FileSystem(), Decoder(), Settings());
        }

        // Saves into the scan folder a white image with a QR code for each text, side by side.
        private string SaveImage(string name, params string[] texts)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 150, Height = 150 } };
            // Gives each text a 200-pixel-wide cell plus a 50-pixel margin; two texts give a
            // 450×200 canvas, and no texts give a plain 50×200 white image, which is used as the
            // blank file.
            using var image = new Image<Rgba32>(200 * texts.Length + 50, 200, Color.White);
            for (int i = 0; i < texts.Length; i++)
            {
                var code = writer.Write(texts[i]);
                using var codeImage = Image.LoadPixelData<Bgra32>(code.Pixels, code.Width, code.Height);
                // Draws code i at x = 50 + 200·i, y = 25, so with two texts the first spans x
                // 50–200 and the second x 250–400.
                image.Mutate(x => x.DrawImage(codeImage, new Point(50 + 200 * i, 25), 1f));
            }
            string path = Path.Combine(_root, "Scan", name);
            // Creates the Scan folder on first use, so ReadyToScan finds it.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            image.SaveAsPng(path);
            return path;
        }

        [Fact]
        public void SettingsReaderKeepsValuesAfterItsStreamIsClosed()
        {
            // Settings disposed its stream before returning, so a value here shows the INI text
            // was read in full during construction.
            Assert.Equal($"{_root}/Failed", Settings().GetValue("Barcodes", "FailedFolder"));
        }

        [Fact]
        public void ScanPassMovesDecodedFilesToDoneAndFailedOnesToFailed()
        {
            string codes = SaveImage("codes.png", "first", "second");
            string blank = SaveImage("blank.png");
            var recogniser = Recogniser();
            // Sorted because GetFiles has no fixed order; blank.png sorts before codes.png.
            Assert.Equal(new[] { blank, codes }, recogniser.ReadyToScan().Order());

            var decoded = recogniser.DecodeFile(codes);
            Assert.True(decoded.Ok);
            // The split is sorted so the test does not depend on the order the plugin reports the
            // codes in.
            Assert.Equal(new[] { "first", "second" }, decoded.AllBarcodes.Split(", ").Order());
            // A decoded file moves at once, without waiting for MovedFailed.
            Assert.True(File.Exists(Path.Combine(_root, "Done", "codes.png")));

            Assert.False(recogniser.DecodeFile(blank).Ok);
            // The blank file moves only here, after which the scan folder is empty.
            recogniser.MovedFailed();
            Assert.True(File.Exists(Path.Combine(_root, "Failed", "blank.png")));
            Assert.Empty(recogniser.ReadyToScan());
        }

        [Fact]
        public async Task WorkerLogsTheBarcodesOfEachFile()
        {
            SaveImage("codes.png", "first", "second");
            var log = new FakeLogger<BarcodeDecodingWorker>();
            var worker = new BarcodeDecodingWorker(log, Recogniser());
            // Looks for a log line that starts with the bare file name, Success and a count of 2.
            Func<bool> logged = () => log.Collector.GetSnapshot().Any(r => r.Message.StartsWith("codes.png Success 2 Barcodes found: "));

            await worker.StartAsync(CancellationToken.None);
            // Polls up to 100 times at 100 ms intervals, about 10 seconds, and stops early once
            // the line appears.
            for (int i = 0; i < 100 && !logged(); i++)
            {
                await Task.Delay(100);
            }
            // Stopped before the assert, so the worker is shut down even when the check fails.
            await worker.StopAsync(CancellationToken.None);
            Assert.True(logged());
        }

        [Fact]
        public void DecodeReadsOnlyTheRequestedRegion()
        {
            string codes = SaveImage("codes.png", "first", "second");
            // The region x 0–225 takes in the first code (x 50–200) but ends before the second
            // (from x 250); the other fields stay 0, meaning page 0, no rotation and flags 0.
            var decoded = Decoder().Decode(new BarcodeDecodeRequest { FileName = codes, Region = new System.Drawing.Rectangle(0, 0, 225, 200) });
            Assert.Equal("first", decoded.AllBarcodes);
        }

        [Fact]
        public void LoaderFindsTheRecognizerByItsNames()
        {
            // Listed names are namespace plus class; lookups accept the plugin file name, the bare
            // class name or both, and an unknown class gives null.
            Assert.Contains("AutoScan.Plugin.ZXingRecognizer", RecogniserLoader.ListRecognizers());
            Assert.NotNull(RecogniserLoader.GetRecogniser("Autoscan.Plugin.ZXing"));
            Assert.NotNull(RecogniserLoader.GetRecogniser("", "ZXingRecognizer"));
            Assert.NotNull(RecogniserLoader.GetRecogniser("Autoscan.Plugin.ZXing", "AutoScan.Plugin.ZXingRecognizer"));
            Assert.Null(RecogniserLoader.GetRecogniser("", "NoSuchRecognizer"));
        }

        [Fact]
        public void LoaderListsAPluginThatFailsToLoad()
        {
            // Empties the process-wide list, so the broken plugin is found before the working one.
            typeof(RecogniserLoader).GetProperty("Plugins", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, new List<PluginInformation>());
            // Named like a plugin but not a valid assembly, so loading it fails.
            File.WriteAllText(Path.Combine(_root, "Autoscan.Plugin.Broken.dll"), "not an assembly");
            RecogniserLoader.RefreshPluginsAt(_root);
            // Reloads the real plugins beside ASBarcodeLib.dll, so the final GetRecogniser call
            // can find a working recognizer.
            RecogniserLoader.RefreshPluginsAt(Path.GetDirectoryName(typeof(RecogniserLoader).Assembly.Location)!);
            // Exactly one error is expected, prefixed with the plugin's file name without .dll.
            Assert.StartsWith("Autoscan.Plugin.Broken: ", Assert.Single(RecogniserLoader.ListRecognizerErrors()));
            Assert.NotNull(RecogniserLoader.GetRecogniser("", ""));
        }
    }
}
