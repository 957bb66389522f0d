/*
 * Contract for printers that write a WPF paginated document to a named file.
 */
using System.Windows.Documents;

namespace DentalConfig.Reporting.Printing;
public interface IDocumentPrinter
{
    string Name { get; }

    void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true);
}
