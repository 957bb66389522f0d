using System;
using System.Linq;

namespace DentalConfig.Utils {
	public static class UrlHelper {

		#region validation

		/// <summary>
		/// Flags used by <see cref="CheckUrl(string,UrlCheckFlags)"/> to select which checks to apply.
		/// </summary>
		[Flags]
		public enum UrlCheckFlags {
			/// <summary>
			/// Require an absolute URL (i.e. scheme + authority). Without this flag, relative URLs are accepted.
			/// </summary>
			RequireAbsolute = 1 << 0,

			/// <summary>
			/// Require the scheme to be http or https. Implies <see cref="RequireAbsolute"/>.
			/// </summary>
			RequireHttpOrHttps = 1 << 2,

			/// <summary>
			/// Reject userinfo in the authority (user:pass@host) - default-deny, the standard phishing vector.
			/// </summary>
			ForbidUserInfo = 1 << 3,

			/// <summary>
			/// Reject control characters anywhere in the URL (newlines are an easy log-injection vector).
			/// </summary>
			ForbidControlChars = 1 << 4,

			/// <summary>
			/// Reject query strings on a BASE url.
			/// </summary>
			ForbidQuery = 1 << 5,

			/// <summary>
			/// Reject fragments on a BASE url.
			/// </summary>
			ForbidFragment = 1 << 6,

			/// <summary>
			/// Reject backslashes anywhere in the raw URL string. Many URI parsers normalise '\' to '/',
			/// enabling traversal and layer bypass.
			/// </summary>
			ForbidBackslashInInput = 1 << 7,

#pragma warning disable CA1069 // Enums values should not be duplicated - the composite flag below is a documented union of the others
			/// <summary>
			/// Default secure structural checks for a BASE url: absolute, http/https, no userinfo,
			/// no newlines, no backslashes, no query, no fragment.
			/// </summary>
			SafeHttpBaseUrl = RequireAbsolute | RequireHttpOrHttps
			  | ForbidUserInfo | ForbidControlChars | ForbidBackslashInInput
			  | ForbidQuery | ForbidFragment,
#pragma warning restore CA1069
		}

		/// <summary>
		/// Flags used by <see cref="IsValidUrlSegment(string,UrlPathSegmentCheckFlags)"/> to select which checks to apply.
		/// </summary>
		[Flags]
		public enum UrlPathSegmentCheckFlags {
			/// <summary>
			/// Reject control characters anywhere in the URL segment (newlines are an easy log-injection vector).
			/// </summary>
			ForbidControlChars = 1 << 0,

			/// <summary>
			/// Reject dotted segments ('.' and '..')
			/// </summary>
			ForbidDotSegments = 1 << 1,

			/// <summary>
			/// Reject embedded separators ('\' or '/')
			/// </summary>
			ForbidEmbeddedSeparators = 1 << 2,

			/// <summary>
			/// Default secure structural checks for a path segment: not empty, no dot-segments, no embedded path separators.
			/// </summary>
			SafeUrlPathSegment = ForbidDotSegments
			  | ForbidEmbeddedSeparators,
		}

		/// <summary>
		/// Checks a URL against the given structural <paramref name="flags"/> - Throws <see cref="ArgumentException"/> on any violation.
		/// Intended as a direct, debug-friendly entry point for a URL - e.g. a backup/log endpoint.
		/// The value is checked in its validated RAW form; subfunctions qualify it for Trusted <see cref="Uri"/> construction.
		/// </summary>
		public static void CheckUrl(string url, UrlCheckFlags flags) {
			ArgumentException.ThrowIfNullOrWhiteSpace(url);
			string raw = url.Trim();

			// Every string check runs on the trimmed raw input before any parsing, so a parser
			// cannot normalise something away first.
			if (flags.HasFlag(UrlCheckFlags.ForbidControlChars) && ContainsCharUnsafeInUrl(raw)) {
				throw new ArgumentException($"Url must not contain control characters.", nameof(url));
			}

			// Backslash MUST undergo raw-string scanning (not the parsed Uri's pieces) -
			// parsing may normalise a backslash to a slash, which could otherwise bypass this check.
			if (flags.HasFlag(UrlCheckFlags.ForbidBackslashInInput)
			  && raw.Contains('\\')) {
				throw new ArgumentException($"Url must not contain backslashes.", nameof(url));
			}

			// Userinfo detection must be scheme-agnostic (covers file:, custom schemes, etc.) since it's a constructed dependent Uri and not always HTTPS.
			// It operates on the VALIDATED raw string, not on the parsed Uri's pieces.
			if (flags.HasFlag(UrlCheckFlags.ForbidUserInfo) && RawUrlContainsUserInfo(raw)) {
				throw new ArgumentException($"Url must not contain user-info.", nameof(url));
			}

			// Any literal '?' or '#' in the trimmed string is rejected, wherever it appears.
			if (flags.HasFlag(UrlCheckFlags.ForbidQuery) && raw.Contains('?')) {
				throw new ArgumentException($"Url must not carry a query string.", nameof(url));
			}

			if (flags.HasFlag(UrlCheckFlags.ForbidFragment)
			  && raw.Contains('#')) {
				throw new ArgumentException($"Url must not carry a fragment.", nameof(url));
			}

			// If no parsing check is recquired, return early
			if ((flags & (UrlCheckFlags.RequireAbsolute | UrlCheckFlags.RequireHttpOrHttps))==0) {
				// Without either parse flag, the string is never parsed, so malformed text passes
				// once the string checks are satisfied.
				return;
			}

			// RAW parse only - the Uri instance is discarded and NEVER used as a security source of truth.
			var uriKind = flags.HasFlag(UrlCheckFlags.RequireAbsolute) ? UriKind.Absolute : UriKind.RelativeOrAbsolute;
			if (!Uri.TryCreate(raw, uriKind, out Uri uri)) {
				throw new ArgumentException(
				  (flags.HasFlag(UrlCheckFlags.RequireAbsolute) ? "Url must be a valid absolute URL." : "Url must be a valid URL."),
				  nameof(url));
			}

			// Check for URL validity/merging/escaping and HTTP-S
			if (flags.HasFlag(UrlCheckFlags.RequireHttpOrHttps)) {
				// RequireHttpOrHttps alone parses with RelativeOrAbsolute, but this branch still
				// rejects relative URLs, so in effect it also requires an absolute URL.
				if (!uri.IsAbsoluteUri) {
					throw new ArgumentException($"Url scheme must be http or https, got a relative URL.", nameof(url));
				} else if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
					throw new ArgumentException($"Url scheme must be http or https, got '{uri.Scheme}'.", nameof(url));
				}
			}
		}

		/// <summary>
		/// Tries to validate and parse the given string as a url.
		/// </summary>
		/// <param name="urlAsString">The string to validate as to whether it contains a valid url,</param>
		/// <param name="allowRelativeUrl">Whether or not to allow relative urls (like "/blobs",
		/// unlike "www.cnn.com/blobs", which is also a valid relative url)</param>
		/// <param name="url">The resulting url, only valid if this method returns
		/// <c>true</c>.</param>
		/// <param name="allowedSchemes">The schemes to accept. If null or empty, all schemes will be accepted.</param>
		public static bool IsValidUrl(string urlAsString, bool allowRelativeUrl, string[] allowedSchemes, out Uri url) {
			var uriKind = allowRelativeUrl ? UriKind.RelativeOrAbsolute : UriKind.Absolute;
			if (!Uri.TryCreate(urlAsString, uriKind, out url)) {
				return false;
			}
			// Relative URLs are only returned as valid when no scheme list is given.
			if (allowedSchemes == null || allowedSchemes.Length == 0) { return true; }

			// With a scheme list, relative URLs are rejected even if allowRelativeUrl is true.
			if (!url.IsAbsoluteUri || string.IsNullOrEmpty(url.Scheme)) {
				return false;
			}
			// Scheme check below needs the parsed instance; if no scheme allow list is given relative urls were accepted.
			// only absolute should be accepted
			var capturedUrl = url;
			// An out parameter cannot be used inside a lambda, which is why a local copy is
			// captured. Scheme comparison ignores case.
			return allowedSchemes.Any(scheme => capturedUrl.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Checks whether a URL segment is a safe single path segment.
		/// </summary>
		/// <param name="segment">The segment to validate.</param>
		/// <param name="flags">Path segment checks to apply.</param>
		public static bool IsValidUrlSegment(string segment, UrlPathSegmentCheckFlags flags) {
			// Blank segments are always rejected, whatever the flags say.
			if (string.IsNullOrWhiteSpace(segment)) { return false; }

			// A single decode pass reveals dot-segment and traversal equivalents.
			string decoded = Uri.UnescapeDataString(segment);

			// Because of the decode pass, "%2e%2e" is rejected here. "%252e%252e" decodes only to
			// "%2e%2e" and passes, and Join then escapes it again, so it stays literal text.
			if (flags.HasFlag(UrlPathSegmentCheckFlags.ForbidDotSegments)) {
				if (decoded == "." || decoded == "..") {
					return false;
				}
			}

			// Join splits on '/' before calling this, so from Join only an encoded "%2F" or a
			// backslash reaches this check.
			if (flags.HasFlag(UrlPathSegmentCheckFlags.ForbidEmbeddedSeparators)) {
				if (decoded.Contains('/') || decoded.Contains('\\')) {
					return false;
				}
			}

			// The SafeUrlPathSegment default does not include ForbidControlChars.
			if (flags.HasFlag(UrlPathSegmentCheckFlags.ForbidControlChars) && ContainsCharUnsafeInUrl(decoded)) {
				return false;
			}

			return true;
		}

		#endregion


		/// <summary>
		/// Appends URL segments to a controlled host URL using one UTF-8 encoding pass per source segment.
		/// Existing path segments are canonically escaped without double encoding.
		/// </summary>
		public static string Join(string host, params string[] pathSegments)
			=> Join(host, UrlCheckFlags.SafeHttpBaseUrl, UrlPathSegmentCheckFlags.SafeUrlPathSegment, pathSegments);

		/// <summary>
		/// Appends URL segments to a controlled host URL using one UTF-8 encoding pass per source segment.
		/// Existing path segments are canonically escaped without double encoding.
		/// </summary>
		public static string Join(string host, UrlCheckFlags hostCheckFlags, params string[] pathSegments)
			=> Join(host, hostCheckFlags, UrlPathSegmentCheckFlags.SafeUrlPathSegment, pathSegments);

		/// <summary>
		/// Appends URL segments to a controlled host URL using one UTF-8 encoding pass per source segment.
		/// Existing path segments are canonically escaped without double encoding.
		/// </summary>
		public static string Join(string host, UrlCheckFlags hostCheckFlags, UrlPathSegmentCheckFlags segmentCheckFlags, params string[] pathSegments) {

			ArgumentException.ThrowIfNullOrWhiteSpace(host);

			// The scheme, query and fragment checks below run whatever hostCheckFlags are passed,
			// so Join always starts from an http or https base without query or fragment.
			CheckUrl(host, hostCheckFlags);
			if (!Uri.TryCreate(host.Trim(), UriKind.Absolute, out Uri baseUri)) {
				throw new ArgumentException("Host must be a valid absolute URL.", nameof(host));
			}

			if (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps) {
				throw new ArgumentException($"Host scheme must be http or https, got '{baseUri.Scheme}'.", nameof(host));
			}
			if (!string.IsNullOrEmpty(baseUri.Query)) {
				throw new ArgumentException("Url already has query parameters. Cannot edit path.", nameof(host));
			}
			if (!string.IsNullOrEmpty(baseUri.Fragment)) {
				throw new ArgumentException("Url already has a path fragment. Cannot edit path.", nameof(host));
			}

			// Canonicalise the base path once (normalises any percent-encoding already present in the host path and ensures we don't carry a trailing slash).
			// We deliberately do NOT re-encode this component - The parsed host has already been validated to match a structureless base URL
			string basePath = baseUri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);
			basePath = String.IsNullOrEmpty(basePath) ? "" : $"/{basePath.TrimEnd('/')}";

			// A null array, null entries and blank entries add nothing to the path.
			foreach (string pathSegment in pathSegments ?? System.Array.Empty<string>()) {
				string segment = pathSegment?.Trim() ?? "";
				if (string.IsNullOrEmpty(segment)) {
					continue;
				}

				// A segment containing '/' is split into several segments, and empty parts are
				// dropped. For example, "/v1//items/" adds "v1" and "items".
				foreach (string part in segment.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries)) {
					if (!IsValidUrlSegment(part, segmentCheckFlags)) {
						throw new ArgumentException($"Path segment '{part}' violates the configured {nameof(segmentCheckFlags)}.", nameof(pathSegments));
					}
					// Unescape ONCE, then escape for UTF-8-safe escapement and path components.
					// This performs exactly ONE encode pass per segment source.
					string unescaped = Uri.UnescapeDataString(part);
					basePath += $"/{Uri.EscapeDataString(unescaped)}";
				}
			}

			// GetLeftPart(Authority) already includes scheme + "://" + userinfo? + host + port.
			return baseUri.GetLeftPart(UriPartial.Authority) + basePath;
		}

		/// <summary>
		/// Detects Unicode control and invisible format characters that may be used to
		/// disguise parts of a URL in output. These should always be rejected.
		/// </summary>
		public static bool ContainsCharUnsafeInUrl(string value) {
			// Null or empty input counts as clean. Each UTF-16 unit is checked on its own.
			if (string.IsNullOrEmpty(value)) return false;
			foreach (char ch in value) {
				// ASCII control characters (0x00-0x1F, 0x7F)
				if (ch <= 0x1F || ch == 0x7F) return true;
				// C1 controls (0x80-0x9F)
				if (ch >= 0x80 && ch <= 0x9F) return true;
				// Combining Grapheme Joiner
				if (ch == '\u034F') return true;
				// Arabic Letter Mark (bidirectional mark, invisible but can reverse
				// the visual direction of surrounding text)
				if (ch == '\u061C') return true;
				// Bidirectional / formatting invisible codepoints (zero-width space through RLM)
				if (ch >= '\u200B' && ch <= '\u200F') return true;
				// Line separators
				if (ch == '\u2028' || ch == '\u2029') return true;
				// Bidi embedding / override marks
				if (ch >= '\u202A' && ch <= '\u202E') return true;
				// Zero-width joiners and invisible operators
				if (ch >= '\u2060' && ch <= '\u2064') return true;
				// Bidirectional isolates
				if (ch >= '\u2066' && ch <= '\u2069') return true;
				// BOM / ZWNBSP
				if (ch == '\uFEFF') return true;
			}
			return false;
		}

		/// <summary>
		/// Scans the raw url string (after trimming and NOT the parsed/normalised
		/// Uri) for userinfo: a username or username:password between "scheme://" and the
		/// first path/query/fragment delimiter.
		/// The raw string is examined because <c>WebUtility.UrlDecode()</c> and <c>Uri.ToString()</c>
		/// round-trips can normalise or decode segments, which breaks this validation.
		/// </summary>
		public static bool RawUrlContainsUserInfo(string url) {
			if (string.IsNullOrEmpty(url)) { return false; }

			// Locate the authority
			int authorityStart = IndexOfAuthorityStart(url);
			if (authorityStart < 0) { return false; }

			// Scan the authority region until path/query/fragment delimiter. An '@' before the first
			// delimiter indicates userinfo.
			for (int i = authorityStart; i < url.Length; i++) {
				char c = url[i];
				if (c == '/' || c == '?' || c == '#') { return false; }
				if (c == '@') { return true; }
			}
			return false;
		}

		/// <summary>
		/// Index of the first character after "scheme://"
		/// returns -1 if no scheme or authority section is found.
		/// </summary>
		public static int IndexOfAuthorityStart(string url) {
			if (string.IsNullOrEmpty(url)) { return -1; }
			int i = 0;
			// Leading whitespace is skipped, but the returned index refers to the untrimmed
			// string.
			while (i < url.Length && char.IsWhiteSpace(url[i])) { i++; }
			if (i == url.Length) { return -1; }

			// Protocol-relative "//host" has the scheme omitted.
			if (i + 1 < url.Length && url[i] == '/' && url[i + 1] == '/') {
				// "//host" returns 2. Scheme-only forms such as "mailto:a@b" have no "//" and
				// return -1.
				return i + 2;
			}

			// RFC3986 scheme: a letter followed by letters, digits, '+', '-' or '.'.
			static bool IsAlpha(char c) => (c is >= 'a' and <= 'z') || (c is >= 'A' and <= 'Z');
			static bool IsSchemeContinuationChar(char c) => IsAlpha(c) || c is >= '0' and <= '9' || c is '+' or '-' or '.';

			if (!IsAlpha(url[i])) { return -1; }
			int j = i + 1;
			while (j < url.Length && IsSchemeContinuationChar(url[j])) { j++; }
			if (j + 2 < url.Length && url[j] == ':' && url[j + 1] == '/' && url[j + 2] == '/') {
				return j + 3;
			}
			return -1;
		}
	}
}
