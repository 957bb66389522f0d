using System.Collections.Generic;

namespace DentalConfig.LegalDocs.Models;

/// <summary>
/// Represents how first download is parsed (prior to decompression and verification).
/// </summary>
public class LegalDocumentsResponseDto
{
    /// <summary>
    /// Each entry's Content is still base64-compressed here. A null list becomes an empty one after
    /// parsing.
    /// </summary>
    public IReadOnlyList<LegalDocument> LegalDocs { get; set; }

    public IReadOnlyList<string> MissingLegalDocuments { get; set;}

    public DocumentsResponseStatus Status { get; set; }
}
