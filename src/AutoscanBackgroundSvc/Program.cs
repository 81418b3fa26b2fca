/*
 * Builds and runs a Windows-service host. It reads the AutoScan.inf settings file from the
 * AutoscanNG folder under common application data and loads a barcode recogniser plug-in. It then
 * registers these, the decoder, loggers and file system in the container and starts
 * BarcodeDecodingWorker as the hosted service. Startup stops with an exception if the settings
 * file or a recogniser is missing.
 */
using ASBarcodeLib;
using AutoScan.BarcodeScanningCommon;
using AutoscanBackgroundSvc;
using System.IO.Abstractions;
IHost host = Host.CreateDefaultBuilder(args)
 .ConfigureServices(services =>
 {
     string CommonAppDataLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AutoscanNG");
     string iniPath = Path.Combine(CommonAppDataLocation, "AutoScan.inf");
     if (!File.Exists(iniPath))
     {
         throw new FileNotFoundException(iniPath);
     }
     // The stream is disposed when this block ends, so the reader must take what it needs from it
     // in its constructor.
     using (FileStream fileStream = new FileStream(iniPath, FileMode.Open, FileAccess.Read))
     {
         var inifilereader = new AutoscanIniFileReader(fileStream);
         services.AddSingleton<IAutoscanIniFileReader>(inifilereader);
     }
     IRecognizer? recogniser = RecogniserLoader.GetRecogniser("", "");
     // A null result means no plug-in recogniser could be loaded, so the service refuses to start.
     if (recogniser == null)
     {
         throw new NotSupportedException("No barcode recognizers found. (Requires AutoScan.Plugin supporting IRecognizer interface");
     }
     services.AddSingleton<IRecognizer>(recogniser);
     var asbarcodedecoder = new AsBarcodeDecoder(recogniser);
     services.AddSingleton<IBarcodeDecoder>(asbarcodedecoder);
     services.AddSingleton<ILogger<BarcodeDecodingWorker>, Logger<BarcodeDecodingWorker>>();
     services.AddSingleton<ILogger<AutoscanBackgroundRecogniser>, Logger<AutoscanBackgroundRecogniser>>();
     services.AddSingleton<IFileSystem, FileSystem>();
     services.AddSingleton<IBarcodeDecoder, AsBarcodeDecoder>();
     services.AddSingleton<AutoScan.BarcodeScanningCommon.IAutoscanBackgroundRecogniser, AutoscanBackgroundRecogniser>();
     // The worker gets its recogniser and logger from the registrations above.
     services.AddHostedService<BarcodeDecodingWorker>();
 })
 .UseWindowsService()
 .Build();

await host.RunAsync();
