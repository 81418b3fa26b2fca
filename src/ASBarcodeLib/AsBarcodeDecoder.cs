/*
 * Adapts an injected IRecognizer to IBarcodeDecoder: Decode unpacks the request's file name, page
 * number, region, rotation angle and flags into one DecodeImage call and returns its response
 * unchanged.
 */
using System.Runtime.CompilerServices;
using AutoScan.BarcodeScanningCommon;

namespace ASBarcodeLib
{
    public class AsBarcodeDecoder : IBarcodeDecoder
    {
        private readonly IRecognizer recognizer;
        public AsBarcodeDecoder(IRecognizer recognizerInstance)
        {
            recognizer = recognizerInstance;
        }

        #region IBarcodeDecoder Members
        public BarcodeDecodeResponse Decode(BarcodeDecodeRequest request)
                {
                    return recognizer.DecodeImage(
                        request.FileName, request.PageNumber, request.Region, request.RotationAngle, request.BarcodeFlags);
                }

        #endregion
    }
}
