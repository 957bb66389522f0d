/*
 * Declares bit-flag sets of URL checks: UrlCheckFlags for whole URLs and UrlPathSegmentCheckFlags
 * for single path segments. Each named check has its own bit, so checks combine with |, and
 * Default (0) selects none.
 */
using DentalConfig.Services.Config;
using DentalConfig.Services.Logging;
using System;

namespace DentalConfig.Utils
{
    [Flags]
    public enum UrlCheckFlags
    {
        Default = 0,
        RequireAbsolute = 1 << 0,
        RequireHttpOrHttps = 1 << 1,
        ForbidUserInfo = 1 << 2,
        ForbidBackslashInInput = 1 << 3,
        ForbidQuery = 1 << 4,
        ForbidFragment = 1 << 5,
        ForbidControlChars = 1 << 6,
        /// <summary>
        /// Combines every individual flag above: 1+2+4+8+16+32+64 = 127.
        /// </summary>
        SafeHttpBaseUrl = RequireAbsolute | RequireHttpOrHttps | ForbidUserInfo | ForbidBackslashInInput | ForbidQuery | ForbidFragment | ForbidControlChars
    }

    [Flags]
    public enum UrlPathSegmentCheckFlags
    {
        Default = 0,
        ForbidDotSegments = 1 << 0,
        ForbidEmbeddedSeparators = 1 << 1,
        ForbidControlChars = 1 << 2,
        /// <summary>
        /// Combines all three segment checks: 1|2|4 = 7.
        /// </summary>
        SafeUrlPathSegment = ForbidDotSegments | ForbidEmbeddedSeparators | ForbidControlChars
    }
}
