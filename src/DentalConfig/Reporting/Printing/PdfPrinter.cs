/*
 * Turns a WPF DocumentPaginator into a PDF. It writes the document to an in-memory XPS package and
 * sends those bytes raw to the local print queue whose driver is "Microsoft Print To PDF", with
 * the target path as the job's output file. XpsPrinter produces the XPS bytes and Printer supplies
 * the queue lookup and the spooler job. WinPdfPrinter then checks the job, deletes partial output
 * on failure and throws one of the two exception types declared here. XpsPrinter can also write
 * the XPS package straight to a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace DentalConfig.Reporting.Printing
{
    public class WinPdfPrinter : IDocumentPrinter
    {
        private const string PdfPrinterDriveName = "Microsoft Print To PDF";

        public string Name => PdfPrinterDriveName;

        public void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true)
        {
            // The title is the file name without folder or extension, so "out/report.pdf" gives
            // "report".
            var documentTitle = Path.GetFileNameWithoutExtension(fileName);
            PrintDocument(documentPaginator, fileName, documentTitle, deleteIfExists);
        }

        public static void PrintDocument(DocumentPaginator documentPaginator, string fileName, string documentTitle,
            bool deleteIfExists = true)
        {
            // With deleteIfExists false, an existing file is left untouched and nothing is
            // printed; with true, printing goes ahead without deleting the file first.
            if (!deleteIfExists && File.Exists(fileName))
                return;

            var xpsPrinter = new XpsPrinter();
            var bytes = xpsPrinter.PrintDocumentInMemory(documentPaginator);
            PrintXpsToPdf(bytes, fileName, documentTitle);
        }

        public static bool IsPrinterInstalled
        {
            get
            {
                try
                {
                    // A missing queue, a queue that is not an XPS device, or any exception during
                    // the lookup all report false.
                    var queue = Printer.GetPrintQueue(PdfPrinterDriveName, new[] {EnumeratedPrintQueueTypes.Local});
                    var result = queue != null && queue.IsXpsDevice == true;
                    queue?.Dispose();
                    return result;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The queue is found by driver name, not queue name, and must accept XPS because the bytes
        /// are passed through unconverted as the RAW data type.
        /// </summary>
        private static void PrintXpsToPdf(byte[] bytes, string outputFilePath, string documentTitle)
        {
            var queue = Printer.GetPrintQueue(PdfPrinterDriveName, new[] {EnumeratedPrintQueueTypes.Local});

            if (queue == null)
                throw new MissingPdfPrinterExcetion(
                    $"Could not find printer with driver name: {PdfPrinterDriveName}");

            if (!queue.IsXpsDevice)
                throw new MissingPdfPrinterExcetion(
                    $"PrintQueue '{queue.Name}' does not understand XPS page description language.");

            // SendBytesToPrinter takes a native pointer, so the bytes are copied into COM task
            // memory and freed once the send returns.
            var pUnmanagedBytes = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, pUnmanagedBytes, bytes.Length);
            var documentInfo = new Printer.DOCINFOA
            {
                pDocName = documentTitle,
                pOutputFile = outputFilePath,
                pDataType = "RAW"
            };
            var statusCode = Printer.SendBytesToPrinter(queue.Name, pUnmanagedBytes, bytes.Length, documentInfo, out var jobId);
            Marshal.FreeCoTaskMem(pUnmanagedBytes);

            // cancel job if printing has failed
            var isJobFailed = false;
            try
            {
                // Looks up the job by the id StartDocPrinter returned; if the lookup throws, the
                // exception is ignored and the job counts as not failed.
                var job = queue.GetJob(jobId);
                if (job.IsInError)
                {
                    isJobFailed = true;
                    job.Cancel();
                }
            }
            catch
            {
            }
            finally
            {
                queue.Dispose();
            }

            // if error or failed job, try to delete the output file if it already exists
            if (statusCode > 0 | isJobFailed)
            {
                try
                {
                    if (File.Exists(outputFilePath))
                    {
                        File.Delete(outputFilePath);
                    }
                }
                catch
                {
                }
            }


            // A send error is reported ahead of a job failure when both occur.
            if (statusCode > 0)
            {
                throw new PdfPrinterExcetion($"Printing to PDF failed. Error code: {statusCode}.");
            }

            if (isJobFailed)
            {
                throw new PdfPrinterExcetion("PDF Print job failed.");
            }
        }
    }

    public class PdfPrinterExcetion : Exception
    {
        public PdfPrinterExcetion()
        {
        }

        public PdfPrinterExcetion(string message) : base(message)
        {
        }
    }

    public class MissingPdfPrinterExcetion : Exception
    {
        public MissingPdfPrinterExcetion()
        {
        }

        public MissingPdfPrinterExcetion(string message) : base(message)
        {
        }
    }

    public class XpsPrinter : IDocumentPrinter
    {
        public string Name
        {
            get
            {
                return "XpsPrinter";
            }
        }

        public void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true)
        {
            try
            {
                // With deleteIfExists true an existing file is deleted and rewritten; otherwise an
                // existing file makes the method return without writing.
                if (deleteIfExists && File.Exists(fileName))
                    File.Delete(fileName);
                else
                    if (File.Exists(fileName))
                    return;

                using (var stream = new FileStream(fileName, FileMode.OpenOrCreate))
                using (var container = System.IO.Packaging.Package.Open(stream, FileMode.Create))
                using (var document = new XpsDocument(container))
                {
                    var writer = XpsDocument.CreateXpsDocumentWriter(document);
                    writer.Write(documentPaginator);
                    document.Close();
                    container.Close();
                    
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public byte[] PrintDocumentInMemory(DocumentPaginator documentPaginator)
        {
            try
            {
                using (var stream = new MemoryStream())
                using (var container = System.IO.Packaging.Package.Open(stream, FileMode.Create))
                using (var document = new XpsDocument(container))
                {
                    var writer = XpsDocument.CreateXpsDocumentWriter(document);
                    writer.Write(documentPaginator);
                    // The document and package are closed before ToArray so that all XPS parts
                    // have been written into the memory stream and the returned array is a
                    // complete package.
                    document.Close();
                    container.Close();
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
