/*
 * Turns an image path into PNG bytes, optionally scaled down, and caches them in two injected
 * dictionaries. One maps a key built from the path and width to an MD5 content hash, and the other
 * maps that hash to the bytes, so identical outputs are stored once. GetResizedBitmapSource checks
 * the key map first and, only on a miss, calls CacheResizedImage, which loads, resizes, encodes,
 * hashes and stores the image. Both build the key through GetImageKey, which keeps their lookups
 * and stores aligned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Services.UI;

public class ResizedImageCacheService : IResizedImageCacheService
{
    private readonly IErrorReportingService _errorReportingService;
    private readonly IBitmapFactory _bitmapFactory;
    /// <summary>
    /// Entries are added and overwritten here but never removed.
    /// </summary>
    private readonly IDictionary<string, byte[]> _fileContentCache;
    private readonly IDictionary<string, string?> _fileHashCache;

    public ResizedImageCacheService(
        IErrorReportingService ErrorReportingService,
        IBitmapFactory BitmapFactory,
        [FromKeyedServices("IResizedImageCacheService.FileContentCache")] IDictionary<string, byte[]> FileContentCache,
        [FromKeyedServices("IResizedImageCacheService.FileHashCache")] IDictionary<string, string?> FileHashCache)
    {
        _errorReportingService = ErrorReportingService;
        _bitmapFactory = BitmapFactory;
        _fileContentCache = FileContentCache;
        _fileHashCache = FileHashCache;
    }
    public System.Windows.Media.Imaging.BitmapSource? GetResizedBitmapSource(string path, int? desiredWidth)
    {
        if(string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // A relative path is keyed as given, since it cannot be turned into an absolute Uri.
        var imageKey = GetImageKey(path, desiredWidth);

        byte[]? imageOutput;

        // A key mapped to null, which a failed load records, falls to the else branch, so that
        // image is reloaded on every request instead of being remembered as missing.
        if (_fileHashCache.TryGetValue(imageKey, out var fileContentHash) &&
            !string.IsNullOrWhiteSpace(fileContentHash))
        {
            // A hash whose content entry is absent yields null here rather than causing the image
            // to be rebuilt.
            if (fileContentHash is null ||
                !_fileContentCache.TryGetValue(fileContentHash, out var possibleFileContent) ||
                possibleFileContent is null)
            {
                return null;
            }

            imageOutput = possibleFileContent;
        }
        else
        {
            var cachedImageResult = CacheResizedImage(path, desiredWidth);
            if (cachedImageResult == null ||
                cachedImageResult.FileContent == null)
            {
                return null;
            }

            // Cache misses are logged only for resized requests.
            if (desiredWidth.HasValue)
            {
                _errorReportingService.AddSessionEvent($"ResizedImageCacheService.GetResizedBitmapSource: cache miss on {path}, width={desiredWidth}, imageKey={imageKey}, contenthash={cachedImageResult.FileContentHash}");
            }

            imageOutput = cachedImageResult.FileContent;
        }

        return _bitmapFactory.CreateSourceFromBytes(imageOutput);
    }

    public CacheResizedImageResult CacheResizedImage(string path, int? desiredWidth)
    {
        // An empty path returns null, whereas every other failure returns a result whose content
        // and hash are null.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        var imageKey = GetImageKey(path, desiredWidth);

        try
        {
            using Bitmap originalBitmap = _bitmapFactory.CreateFromPath(path);

            if (originalBitmap == null)
            {
                // The key is set to null rather than removed; GetResizedBitmapSource treats that
                // as not cached.
                _fileHashCache[imageKey] = null;
                return new CacheResizedImageResult(null, null, imageKey, false);
            }

            // only resize if the desired width is specified and the image is larger than it
            using Bitmap finalImage = desiredWidth.HasValue
                ? ResizeImage(originalBitmap, desiredWidth.Value * 2)
                : originalBitmap;

            using MemoryStream outputStream = new MemoryStream();

            // The image is always re-encoded as PNG whatever the source format, so the hash covers
            // the encoded output, and sources that encode to identical bytes share one content
            // entry.
            finalImage.Save(outputStream, ImageFormat.Png);

            var imageOutput = outputStream.ToArray();

            var imageHash = ComputeMD5Hash(imageOutput);

            _fileHashCache[imageKey] = imageHash;

            var isNewFile = false;

            // When the hash already exists, the earlier byte array stays and IsNewFile is false,
            // although the key map above has still been updated.
            if (!_fileContentCache.ContainsKey(imageHash))
            {
                _fileContentCache[imageHash] = imageOutput;

                isNewFile = true;
            }

            return new CacheResizedImageResult(imageOutput, imageHash, imageKey, isNewFile);
        }
        catch(Exception ioException)
        {
            // Exceptions from loading, resizing or saving are logged and swallowed. The key map is
            // left untouched, so the next request tries again.
            ErrorReporting.AddSessionEvent($"ResizedImageCacheService.CacheResizedImage: Error loading image for path={path} and desiredWidth={desiredWidth} with exception={ioException.Message}");
        }

        return new CacheResizedImageResult(null, null, imageKey, false);
    }

    /// <summary>
    /// Absolute paths are reduced to Uri.AbsolutePath, so C:\img\a.png becomes C:/img/a.png, and
    /// with width 100 the key text is C:/img/a.png_100. ASCII encoding turns non-ASCII characters
    /// into '?' before hashing, and the key is 32 hex characters plus ".png".
    /// </summary>
    private string GetImageKey(string path, int? desiredWidth)
    {
        path = Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri.AbsolutePath : path;
        var key = desiredWidth.HasValue ? $"{path}_{desiredWidth}" : path;
        var keyBytes = Encoding.ASCII.GetBytes(key);
        return $"{ComputeMD5Hash(keyBytes)}.png";
    }

    private Bitmap ResizeImage(Bitmap originalBitmap, int width)
    {
        // The caller passes twice the desired width, so with desiredWidth 100 an image shrinks
        // only when it is wider than 200. Narrower images are never enlarged, and the original
        // object is returned as is.
        if (originalBitmap.Width <= width)
            return originalBitmap;

        var calculatedSize = CalculateSizeKeepingAspectRatio(originalBitmap.Size, width);

        var resultingBitmap = new Bitmap(calculatedSize.Width, calculatedSize.Height);

        using Graphics gr = Graphics.FromImage(resultingBitmap);
        // These settings favour quality over speed for the downscale.
        gr.CompositingQuality = CompositingQuality.HighQuality;
        gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
        gr.SmoothingMode = SmoothingMode.HighQuality;
        gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

        gr.DrawImage(originalBitmap, 0, 0, calculatedSize.Width, calculatedSize.Height);

        return resultingBitmap;
    }

    private Size CalculateSizeKeepingAspectRatio(Size original, int desiredWidth)
    {
        // The height comes from the aspect ratio and is truncated: resizing 300×200 to width 100
        // gives a ratio of 1.5 and a height of 66.
        var aspectRatio = (double)original.Width / (double)original.Height;

        var width = desiredWidth;
        var height = (int)(desiredWidth / aspectRatio);

        return new Size(width, height);
    }

    private string ComputeMD5Hash(byte[] bytes)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        // MD5 yields 16 bytes, which BitConverter writes as uppercase hex pairs joined by dashes;
        // stripping the dashes leaves 32 characters.
        return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToUpperInvariant();
    }
}
