/*
 * Turns a legal document's content string into a processed string.
 */
namespace DentalConfig.LegalDocuments.Services
{
    public interface ILegalDocumentPreprocessor
    {
        string Process(string content);
    }
}
