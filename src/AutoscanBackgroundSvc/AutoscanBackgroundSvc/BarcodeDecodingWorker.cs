/*
 * Runs as a hosted background loop that, every three seconds, asks the injected recogniser for
 * files ready to scan, decodes each one in turn and logs a one-line summary per result. After
 * every pass, whether or not files were found, it calls MovedFailed on the same recogniser. A stop
 * request ends the loop either during the delay or between files.
 */
using AutoScan.BarcodeScanningCommon;
using System.Text;

namespace AutoscanBackgroundSvc
{
    public class BarcodeDecodingWorker : BackgroundService
    {
        private readonly ILogger<BarcodeDecodingWorker> _logger;
        private readonly IAutoscanBackgroundRecogniser _decoder;

        public BarcodeDecodingWorker(
            ILogger<BarcodeDecodingWorker> logger,
            IAutoscanBackgroundRecogniser decoder)
        {
            _logger = logger;
            _decoder = decoder;
        }

        private IAutoscanBackgroundRecogniser Decoder
        {
            get { return _decoder; }
        }

        private ILogger<BarcodeDecodingWorker> Log
        {
            get { return _logger; }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {

            while (!stoppingToken.IsCancellationRequested)
            {
                // With the token passed in, cancellation during the wait throws
                // OperationCanceledException, which ends ExecuteAsync at once.
                await Task.Delay(3000, stoppingToken);
                var filesToBeDecoded = Decoder.ReadyToScan();
                if (filesToBeDecoded!=null && filesToBeDecoded.Any())
                {
                    Log.LogInformation($"Found {filesToBeDecoded.Count()} low level images to scan for barcodes");
                    foreach (var toBeDecoded in filesToBeDecoded)
                    {
                        // Lets a stop request cut a batch short; after the break, MovedFailed
                        // still runs once before the while condition ends the loop.
                        if (stoppingToken.IsCancellationRequested)
                        {
                            break;
                        }
                        BarcodeDecodeResponse? decoded = Decoder.DecodeFile(toBeDecoded);
                        LogDecodeFileResponse(decoded);
                    }
                }
                Decoder.MovedFailed();
            }
        }
        /// <summary>
        /// Builds a line such as "scan1.tif Success 2 Barcodes found: " followed by the AllBarcodes
        /// text, using only the file name without its folder.
        /// </summary>
        private void LogDecodeFileResponse(BarcodeDecodeResponse decoded)
        {
            StringBuilder Message = new StringBuilder(System.IO.Path.GetFileName(decoded.FileName));
            Message.Append(decoded.Ok ? " Success" : " Failure");
            Message.Append($" {decoded.BarcodeCount} Barcodes found: {decoded.AllBarcodes}");
            Log.LogInformation(Message.ToString());
        }
    }
}
