// Stand-in for the real recognizer plugins, which are outside code: it reads the image with
// SixLabors.ImageSharp and the barcodes with ZXing.Net.
using System.Runtime.Loader;
using AutoScan.BarcodeScanningCommon;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using ZXing;

namespace AutoScan.Plugin
{
    public class ZXingRecognizer : IRecognizer
    {
        // The plugin is loaded with Assembly.LoadFile, which does not find its own dependencies,
        // so they are loaded from the plugin's folder.
        static ZXingRecognizer()
        {
            var assembly = typeof(ZXingRecognizer).Assembly;
            var folder = Path.GetDirectoryName(assembly.Location)!;
            AssemblyLoadContext.GetLoadContext(assembly)!.Resolving += (context, name) =>
            {
                var path = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };
        }

        public BarcodeDecodeResponse DecodeImage(string fileName, int pageNumber, System.Drawing.Rectangle region, int rotationAngle, int barcodeFlags)
        {
            var response = new BarcodeDecodeResponse { FileName = fileName };
            try
            {
                using var file = Image.Load<Rgba32>(fileName);
                using var page = file.Frames.CloneFrame(pageNumber);
                page.Mutate(x =>
                {
                    if (!region.IsEmpty)
                    {
                        x.Crop(new Rectangle(region.X, region.Y, region.Width, region.Height));
                    }
                    x.Rotate(rotationAngle);
                });
                var pixels = new byte[page.Width * page.Height * 4];
                page.CopyPixelDataTo(pixels);
                var reader = new BarcodeReaderGeneric();
                reader.Options.TryHarder = true;
                if (barcodeFlags != 0)
                {
                    reader.Options.PossibleFormats = Enum.GetValues<BarcodeFormat>().Where(f => ((int)f & barcodeFlags) == (int)f).ToList();
                }
                var results = reader.DecodeMultiple(new RGBLuminanceSource(pixels, page.Width, page.Height, RGBLuminanceSource.BitmapFormat.RGBA32)) ?? Array.Empty<Result>();
                response.Ok = results.Length > 0;
                response.BarcodeCount = results.Length;
                response.AllBarcodes = string.Join(", ", results.Select(r => r.Text));
            }
            catch (ImageFormatException)
            {
            }
            catch (IOException)
            {
            }
            return response;
        }
    }
}
