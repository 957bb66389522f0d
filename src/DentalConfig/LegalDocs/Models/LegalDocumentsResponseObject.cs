/*
 * Per-request result returned by LegalDocumentService, holding decompressed documents. Both lists
 * start empty unless assigned.
 */
using System.Collections.Generic;

namespace DentalConfig.LegalDocs.Models
{
    public class LegalDocumentsResponseObject
    {
        public IReadOnlyList<LegalDocument> LegalDocuments { get; init; } = [];
        public IReadOnlyList<string> MissingLegalDocuments { get; init; } = [];
        public DocumentsResponseStatus Status { get; init; }
    }
}
