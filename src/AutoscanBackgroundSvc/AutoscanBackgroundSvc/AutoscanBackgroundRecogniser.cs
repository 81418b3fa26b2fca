/*
 * Runs a scan pass over folders named in the INI [Barcodes] section. ReadyToScan lists the files
 * in ScanFolder. DecodeFile sends each file to the decoder as a request for page 0, the whole
 * page, no rotation and flags 0, and moves the file to DoneFolder at once if it decoded; otherwise
 * it remembers the file. MovedFailed then moves every remembered file to FailedFolder, logs each
 * move and clears the list, so it belongs after the pass's DecodeFile calls. Folder paths are read
 * from the settings each time they are used, not cached.
 */
using AutoScan.BarcodeScanningCommon;
using System.Drawing;
using System.IO.Abstractions;

namespace AutoscanBackgroundSvc
{
    public class AutoscanBackgroundRecogniser : IAutoscanBackgroundRecogniser
    {
        private readonly ILogger<AutoscanBackgroundRecogniser> _logger;
        private readonly IFileSystem _fileSystem;
        private readonly IBarcodeDecoder _decoder;
        private readonly IAutoscanIniFileReader _settings;
        private readonly List<string> _failed = new List<string>();

        public AutoscanBackgroundRecogniser(
            ILogger<AutoscanBackgroundRecogniser> logger,
            IFileSystem fileSystem,
            IBarcodeDecoder decoder,
            IAutoscanIniFileReader settings)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _decoder = decoder;
            _settings = settings;
        }

        private ILogger<AutoscanBackgroundRecogniser> Log
        {
            get { return _logger; }
        }

        private IFileSystem FileSystem
        {
            get { return _fileSystem; }
        }

        private IBarcodeDecoder Decoder
        {
            get { return _decoder; }
        }

        // Files that failed to decode since the last MovedFailed call.
        private List<string> Failed
        {
            get { return _failed; }
        }

        private string ScanFolder
        {
            // A missing key still gives null here; the ! only quiets the compiler's nullable
            // check.
            get { return _settings.GetValue("Barcodes", "ScanFolder")!; }
        }

        private string DoneFolder
        {
            get { return _settings.GetValue("Barcodes", "DoneFolder")!; }
        }

        private string FailedFolder
        {
            get { return _settings.GetValue("Barcodes", "FailedFolder")!; }
        }

        public IEnumerable<string> ReadyToScan()
        {
            // A missing scan folder is not an error: the pass simply sees no files.
            if (!FileSystem.Directory.Exists(ScanFolder))
            {
                return Array.Empty<string>();
            }
            // GetFiles returns full paths of the top-level files only, in no guaranteed order.
            return FileSystem.Directory.GetFiles(ScanFolder);
        }

        public BarcodeDecodeResponse DecodeFile(string fileName)
        {
            var response = Decoder.Decode(new BarcodeDecodeRequest
            {
                FileName = fileName,
                PageNumber = 0,
                Region = Rectangle.Empty,
                RotationAngle = 0,
                BarcodeFlags = 0
            });
            // Ok is the only test of success; a failed file stays in the scan folder until
            // MovedFailed, so ReadyToScan still lists it before then.
            if (response.Ok)
            {
                MoveTo(fileName, DoneFolder);
            }
            else
            {
                Failed.Add(fileName);
            }
            return response;
        }

        public void MovedFailed()
        {
            foreach (var fileName in Failed)
            {
                // MoveTo runs while the message is built, so each line is logged after its move;
                // if a move throws, the loop stops and Clear is never reached.
                Log.LogInformation($"Moved {fileName} to {MoveTo(fileName, FailedFolder)}");
            }
            Failed.Clear();
        }

        // Moves the file into the folder, creating the folder and replacing a file of the same name.
        private string MoveTo(string fileName, string folder)
        {
            // CreateDirectory does nothing when the folder already exists.
            FileSystem.Directory.CreateDirectory(folder);
            // GetFileName drops the source folder; for example, /x/Scan/a.png moved into /x/Done
            // becomes /x/Done/a.png.
            string destination = FileSystem.Path.Combine(folder, FileSystem.Path.GetFileName(fileName));
            FileSystem.File.Move(fileName, destination, true);
            return destination;
        }
    }
}
