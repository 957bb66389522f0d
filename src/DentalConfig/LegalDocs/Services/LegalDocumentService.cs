/*
 * Downloads legal documents with one HTTP GET per request, run concurrently, and turns each signed
 * response into a LegalDocumentsResponseObject. For each request, the builder forms the URL and
 * the response body is read as a JWS string. ValidateAsync checks its signature against keys from
 * the public key service, and the "Content" claim is deserialised into LegalDocumentsResponseDto.
 * Each document's Content is then base64-decoded and decompressed. An HTTP error status, a bad
 * signature or a parse failure is thrown as an exception out of FetchAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig.LegalDocs.Infrastructure;
using DentalConfig.LegalDocs.Models;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace DentalConfig.LegalDocs.Services
{
    public class LegalDocumentService : ILegalDocumentService
    {
        private readonly HttpClient _client;
        private readonly LegalDocumentsEndpointBuilder _builder;
        private readonly IPublicKeyService _publicKeyService;

        internal const string JwsClaimLegaldocs = "Content";

        public LegalDocumentService(HttpClient client, LegalDocumentsEndpointBuilder builder, IPublicKeyService publicKeyService)
        {
            _client = client;
            _builder = builder;
            _publicKeyService = publicKeyService;
        }

        /// <summary>
        /// Downloads legal documents for each request, including unpacking compression and signature validation.
        /// </summary>
        public async Task<IReadOnlyList<LegalDocumentsResponseObject>> FetchAsync(
            IEnumerable<LegalDocumentsRequest> requests, CancellationToken ct = default)
        {
            // Same product, different branding/language/channel — parallel

            var tasks = requests.Select(r => FetchSingleAsync(r, ct));
            // WhenAll enumerates the Select here, so all downloads start at once and results keep
            // request order. If any request fails, awaiting rethrows the first exception and no
            // results are returned.
            return await Task.WhenAll(tasks);
        }
        
        /// <summary>
        /// Exposes the builder's URL so callers can name the source in error messages.
        /// </summary>
        public string BaseUrl
        {
            get { return _builder.BaseUrl; }
        }

        private async Task<LegalDocumentsResponseObject> FetchSingleAsync(
            LegalDocumentsRequest request, CancellationToken ct)
        {
            var url = _builder.Build(request.Product,
                request.ProductVersion,
                request.BrandingId,
                request.ChannelId,
                request.LanguageId,
                request.LicenseModel,
                request.EngineBuild,
                request.Docs);

            // 1. Download
            using var response = await _client.GetAsync(url, ct);

            // ── Extract Jws token from server response ──
            response.EnsureSuccessStatusCode();
            // Non-success status codes have already thrown, so only successful bodies reach
            // validation; the whole body is treated as the token.
            string jws = await response.Content.ReadAsStringAsync(ct);

            // ── Validate Jws token and extract payload ──
            //  1. Validate Signature
            //  2. Extract & deserialise Content
            //  3. Decompress & parse legal doc(s)
            LegalDocumentsResponseDto docsResponse = await ParseResponse(jws);
            // Decompression happens only after the signature check has passed.
            IReadOnlyList<LegalDocument> parsedDocs = ParseDocuments(docsResponse);
            return new LegalDocumentsResponseObject
            {
                LegalDocuments = parsedDocs,
                MissingLegalDocuments = docsResponse.MissingLegalDocuments,
                Status = docsResponse.Status,
            };
        }

        private async Task<LegalDocumentsResponseDto> ParseResponse(string jws)
        {
            JsonWebToken payload = await ValidateAsync(jws);
            // The Content claim is taken as a JsonElement and re-read from its raw text with
            // default serializer options, so property names must match the DTO exactly, e.g.
            // "LegalDocs".
            return JsonSerializer.Deserialize<LegalDocumentsResponseDto>(payload.GetPayloadValue<JsonElement>(JwsClaimLegaldocs).GetRawText());
        }

        // ── helpers ──────────────────────────────────────────────

        private IReadOnlyList<LegalDocument> ParseDocuments(LegalDocumentsResponseDto docsResponse)
        {
            List<LegalDocument> docs = [];
            // A missing LegalDocs array yields an empty list, so callers can enumerate the result
            // without a null check.
            if (docsResponse.LegalDocs is null)
            {
                return docs;
            }

            // Each document is copied with only Content replaced by its decompressed text; Hash,
            // Type and Version pass through unchanged.
            return docsResponse.LegalDocs.Select(d => new LegalDocument
            {
                Hash = d.Hash,
                Type = d.Type,
                Version = d.Version,
                Content = DecompressStringClaim(d.Content) // Unpack Compression
            }).ToList();
        }

        /// <summary>
        /// The claim text is base64 of compressed bytes: it is decoded, decompressed with the
        /// project's Compressor, then read as UTF-8. Input that is not valid base64 throws
        /// FormatException.
        /// </summary>
        public static string DecompressStringClaim(string compressedString)
        {
            byte[] compressedData = Convert.FromBase64String(compressedString);
            byte[] decompressed = Compression.Compressor.DecompressBytes(compressedData);
            return Encoding.UTF8.GetString(decompressed);
        }
        
        public async Task<JsonWebToken> ValidateAsync(string token)
        {
            // Only the signing key is checked; lifetime, audience and issuer checks are turned
            // off. Keys are fetched from the public key service on every call.
            var validationParams = new TokenValidationParameters
            {
                IssuerSigningKeys = _publicKeyService.GetKeys(),
                ValidateIssuerSigningKey = true,
                ValidateLifetime = false,
                ValidateAudience = false,
                ValidateIssuer = false
            };

            // ValidateTokenAsync (not the sync version) is required
            // for non-HMAC algorithms including EdDSA
            var handler = new JsonWebTokenHandler();
            TokenValidationResult result = await handler.ValidateTokenAsync(token, validationParams);

            if (!result.IsValid)
            {
                // A failed validation becomes a SecurityTokenException carrying the inner message,
                // which may be null. This aborts that request and so the whole FetchAsync.
                throw new SecurityTokenException(result.Exception?.Message);
            }

            // The cast gives ParseResponse access to the payload claims of the validated token.
            return (JsonWebToken)result.SecurityToken;
        }
    }
}
