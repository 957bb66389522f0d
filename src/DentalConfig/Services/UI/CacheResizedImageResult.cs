/*
 * Carries the PNG bytes, content hash, cache key and first-storage flag from one caching attempt.
 */
using System.Diagnostics.CodeAnalysis;

namespace DentalConfig.Services.UI
{
    public record CacheResizedImageResult(byte[] FileContent, string FileContentHash, string CacheImageKey, bool IsNewFile);
}
