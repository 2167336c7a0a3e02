using System;
using System.Linq;
using ZXing;
using System.Drawing;
using ZXing.Common;
using System.IO;
using System.Drawing.Imaging;

namespace WinIso2Usb.Utils
{
    /// <summary>
    /// The static fields back instance properties, so setting a property on any instance changes
    /// the defaults that every static overload without those parameters uses.
    /// </summary>
    public class QRCodeHelper
    {
        public enum QRErrorCorrectionLevel
        {
            L,
            M,
            Q,
            H
        }

        /// <summary>
        /// The shorter overloads read these defaults when they are called, so a change made through
        /// an instance property affects later calls only.
        /// </summary>
        private static string characterSet = "UTF-8";
        private static bool disableECI = true;
        private static QRErrorCorrectionLevel errorCorrectionLevel = QRErrorCorrectionLevel.H;

        /// <summary>
        /// Character set
        /// </summary>
        public string CharacterSet
        {
            get { return characterSet; }
            set { characterSet = value; }
        }

        /// <summary>
        /// Disable ECI
        /// </summary>
        public bool DisableECI
        {
            get { return disableECI; }
            set { disableECI = value; }
        }

        public QRErrorCorrectionLevel ErrorCorrectionLevel
        {
            get { return errorCorrectionLevel; }
            set { errorCorrectionLevel = value; }
        }
        /// <summary>
        /// Generate image from text (using default parameters: CharacterSet=UTF-8, DisableECI=true, ErrorCorrectionLevel=H, Margin=0)
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <returns>Bitmap contain QRCode from text</returns>
        public static Bitmap GenerateQRCodeToImage(string text, int width, int height)
        {
            // The margin here is 0, but the file overload without a margin uses 1.
            return GenerateQRCodeToImage(text, width, height, 0, characterSet, disableECI, errorCorrectionLevel);
        }

        /// <summary>
        /// Generate image from text (using default parameters: CharacterSet=UTF-8, DisableECI=true, ErrorCorrectionLevel=H)
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <param name="margin">White Margin</param>
        /// <returns>Bitmap contain QRCode from text</returns>
        public static Bitmap GenerateQRCodeToImage(string text, int width, int height, int margin)
        {
            return GenerateQRCodeToImage(text, width, height, margin, characterSet, disableECI, errorCorrectionLevel);
        }

        /// <summary>
        /// Generate image from text
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <param name="margin">White Margin</param>
        /// <param name="characterSet">Character Set</param>
        /// <param name="disableECI">Disable ECI</param>
        /// <param name="errorLevel">Levels of error correction</param>        
        /// <returns>Bitmap contain QRCode from text</returns>
        public static Bitmap GenerateQRCodeToImage(string text, int width, int height, int margin, string characterSet, bool disableECI, QRErrorCorrectionLevel errorLevel)
        {
            try
            {
                // Null or empty text throws here. The catch below logs it, and the caller receives
                // null instead of an exception.
                if (string.IsNullOrEmpty(text))
                {
                    throw new Exception("input text can't be empty");
                }

                BarcodeWriter writer = new BarcodeWriter();
                writer.Format = ZXing.BarcodeFormat.QR_CODE;
                var encOption = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    DisableECI = disableECI,
                    CharacterSet = characterSet,
                    Width = width,
                    Height = height,
                    Margin = margin
                };
                // This starts at H, so both the H value and any value the switch does not list end
                // up as H.
                ZXing.QrCode.Internal.ErrorCorrectionLevel errorCorrectionLevel1 = ZXing.QrCode.Internal.ErrorCorrectionLevel.H;
                switch (errorLevel)
                {
                    case QRErrorCorrectionLevel.L:
                        errorCorrectionLevel1 = ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
                        break;
                    case QRErrorCorrectionLevel.M:
                        errorCorrectionLevel1 = ZXing.QrCode.Internal.ErrorCorrectionLevel.M;
                        break;
                    case QRErrorCorrectionLevel.Q:
                        errorCorrectionLevel1 = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q;
                        break;
                    default:
                        break;
                }
                encOption.ErrorCorrection = errorCorrectionLevel1;
                writer.Options = encOption;

                Bitmap map = writer.Write(text);
                return map;
            }
            catch (Exception ex)
            {
                // Any failure, including ZXing rejecting the options or the text, becomes a null
                // return. Only the message is logged.
                LogWrapper.Logger.Error("Generate QRCode to Image Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generate QR Code Image to file (using default parameters: CharacterSet=UTF-8, DisableECI=true, ErrorCorrectionLevel=H, Margin=1)
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <param name="fileName">Output file name</param>
        /// <returns>True if success</returns>
        public static bool GenerateQRCodeToFile(string text, int width, int height, string fileName)
        {
            // The margin here is 1, unlike the image overload without a margin, which uses 0.
            return GenerateQRCodeToFile(text, width, height, 1, characterSet, disableECI, errorCorrectionLevel, fileName);
        }

        /// <summary>
        /// Generate QR Code Image to file (using default parameters: CharacterSet=UTF-8, DisableECI=true, ErrorCorrectionLevel=H)
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <param name="margin">White Margin</param>
        /// <param name="fileName">Output file name</param>
        /// <returns>True if success</returns>
        public static bool GenerateQRCodeToFile(string text, int width, int height, int margin, string fileName)
        {
            return GenerateQRCodeToFile(text, width, height, margin, characterSet, disableECI, errorCorrectionLevel, fileName);
        }

        /// <summary>
        /// Generate QR Code to Image File
        /// </summary>
        /// <param name="text">QRCode text</param>
        /// <param name="width">Output image width in pixel</param>
        /// <param name="height">Output image height in pixel</param>
        /// <param name="margin">White Margin</param> 
        /// <param name="characterSet">Character Set</param>
        /// <param name="disableECI">Disable ECI</param>
        /// <param name="errorLevel">Levels of error correction</param>            
        /// <param name="fileName">Output file name</param>
        /// <returns>True if success</returns>
        public static bool GenerateQRCodeToFile(string text, int width, int height, int margin, string characterSet, bool disableECI, QRErrorCorrectionLevel errorLevel, string fileName)
        {
            try
            {
                // A bare file name such as "qr.bmp" has an empty directory part, so nothing is
                // created. The directory is created before the image is generated, so it stays
                // even when generation fails.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)) && !Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                }

                Image img = GenerateQRCodeToImage(text, width, height, margin, characterSet, disableECI, errorLevel);
                // Null means the failure was already logged inside GenerateQRCodeToImage.
                if (img == null)
                {
                    return false;
                }
                // The file is always written as BMP, whatever its extension. For example,
                // "out.png" still gets BMP content.
                img.Save(fileName, ImageFormat.Bmp);
                return true;

            }
            catch (Exception ex)
            {
                // False also covers failures in directory creation and in saving.
                LogWrapper.Logger.Error("Generate QRCode to Image File Error: " + ex.Message);
                return false;
            }
        }
    }
}
