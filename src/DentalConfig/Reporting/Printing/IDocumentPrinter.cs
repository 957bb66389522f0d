/*
 * Printer contract taking a WPF DocumentPaginator and a file name, with deleteIfExists defaulting
 * to true.
 */
namespace DentalConfig.Reporting.Printing
{
    using System.Windows.Documents;

    public interface IDocumentPrinter
    {
        string Name { get; }

        void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true);
    }
}
