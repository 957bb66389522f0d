/*
 * Builds a QR code image for a notification, returning null when the QR setting is off or the
 * content is blank. It reuses the caller's cached image through the ref parameter; otherwise it
 * generates the image, stores it in that cache and returns it. If generation fails, the error is
 * reported together with the content. The cache stays null in that case, so null is returned and a
 * later call tries again.
 */
using System.Windows.Media;
using QRCoder;

namespace DentalConfig.Utils;

internal static class QRCodeHelper
{
    public static ImageSource? TryGenerate(string qrCodeContent, ref ImageSource? cachedImage,
        string errorExceptionName)
    {
        if (!ConfigBase.ApplicationSettings.SolverenNotificationQRCodeEnabled || string.IsNullOrWhiteSpace(qrCodeContent))
        {
            return null;
        }

        if (cachedImage is not null)
        {
            return cachedImage;
        }

        try
        {
            cachedImage = Generate(qrCodeContent);
        }
        catch (Exception ex)
        {
            ErrorReporting.HandleException(new Exception(errorExceptionName, ex), true, $"QRCodeContent:{qrCodeContent}");
        }

        return cachedImage;
    }

    private static ImageSource Generate(string qrCodeContent)
    {
        var modifiedQrCodeContent = qrCodeContent;

        var qrCodeMaxLetters = ConfigBase.ApplicationSettings.SolverenNotificationQRCodeMaxLetters;
        if (modifiedQrCodeContent.Length > qrCodeMaxLetters)
        {
            // Content longer than the configured maximum is cut to that length, so 150 characters
            // with a limit of 100 keeps the first 100.
            modifiedQrCodeContent = modifiedQrCodeContent.Substring(0, qrCodeMaxLetters);
        }

        using var qrGenerator = new QRCodeGenerator();
        using var qrCodeData = qrGenerator.CreateQrCode(modifiedQrCodeContent, QRCodeGenerator.ECCLevel.H,
            true, false, QRCodeGenerator.EciMode.Utf8, ConfigBase.ApplicationSettings.SolverenNotificationQRCodeVersion);

        using var qrCode = new QRCode(qrCodeData);
        var qrCodeImage = qrCode.GetGraphic(ConfigBase.ApplicationSettings.SolverenNotificationQRCodePixelPerModule);
        if (qrCodeImage is { Width: > 0 })
        {
            var result = qrCodeImage.ToBitmapSource();
            // The bitmap is disposed once it has been converted, so only the converted image
            // source leaves the method.
            qrCodeImage.Dispose();
            return result;
        }

        // A null or zero-width image ends up here, and the exception is caught and reported by
        // TryGenerate.
        throw new Exception("qrCodeImage is null or empty");
    }
}
