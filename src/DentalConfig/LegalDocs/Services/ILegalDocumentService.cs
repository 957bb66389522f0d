namespace DentalConfig.LegalDocs.Services
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Models;

    /// <summary>
    /// Defines a necessary service to tell the overlay something is up. This should reflect the interfaces of both the API the documents server provides
    /// </summary>
    public interface ILegalDocumentService
    {
        /// <summary>
        /// Fetch legal documents
        /// </summary>
        /// <param name="requests">a list of requests</param>
        /// <param name="cancellationToken">a cancellation token</param>
        /// <returns>the requested documents</returns>
        Task<IReadOnlyList<LegalDocumentsResponseObject>> FetchAsync(IEnumerable<LegalDocumentsRequest> requests, CancellationToken cancellationToken = default);

        /// <summary>
        /// Root address of the documents server that FetchAsync queries.
        /// </summary>
        string BaseUrl { get; }
    }
}
