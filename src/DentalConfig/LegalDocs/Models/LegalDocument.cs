/*
 * One legal document from the signed server payload. Content holds compressed base64 text until
 * LegalDocumentService replaces it with decompressed text.
 */
using System.Text.Json.Serialization;

namespace DentalConfig.LegalDocs.Models
{
    public class LegalDocument
    {
        public required LegalDocumentType Type { get; init; } //"Eula" | "Privacy" | "Cookies" | "Terms"
        public string? Content { get; init; } = null;
        public required string Hash { get; init;  }
        public string? Version { get; init; } = null;
    }
}
