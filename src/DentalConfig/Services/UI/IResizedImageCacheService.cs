namespace DentalConfig.Services.UI
{
    using System.Windows.Media.Imaging;

    public interface IResizedImageCacheService
    {
        /// <summary>
        /// Keys are prefixed with the interface name so they stay distinct from other cache
        /// entries; e.g. this one is "IResizedImageCacheService.FileContentCache".
        /// </summary>
        public const string FileContentCacheKey = nameof(IResizedImageCacheService) + ".FileContentCache";
        public const string FileHashCacheKey = nameof(IResizedImageCacheService) + ".FileHashCache";

        /// <summary>
        /// Caches a resized image (or gets it from cache)
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="desiredWidth">Desired width of image. Desired height is ignored</param>
        /// <returns>Result of caching containing the hash (key) and source</returns>
        CacheResizedImageResult CacheResizedImage(string path, int? desiredWidth);

        /// <summary>
        /// Gets the resized bitmap source.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="desiredWidth">Desired width of image. Desired height is ignored</param>
        /// <returns>Resized bitmap</returns>
        BitmapSource GetResizedBitmapSource(string path, int? desiredWidth);
    }
}
