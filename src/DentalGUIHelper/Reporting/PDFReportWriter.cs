using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using DentalConfig;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps;
using Image = System.Windows.Controls.Image;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// Collects PDFsharp pages, each rendered from a WPF element, and saves them as one PDF.
    /// </summary>
    public class PDFReportWriter
    {
        PdfDocument pdfReport = new PdfDocument();
        Exception pageConversionError;

        public void AddPage(FrameworkElement fe, PdfSharp.PageOrientation orientation = PdfSharp.PageOrientation.Portrait, PageSize size = PageSize.A4)
        {
            // The page is added before drawing so its size is fixed when the content is converted.
            PdfPage p = CreatePage(orientation, size);
            pdfReport.AddPage(p);
            ConvertReportPageToPdfPage(p, fe);
        }



        /// <summary>
        /// Gibt die erstellen Seiten-Elemente als PDF-Ausgabe aus.
        /// </summary>
        /// <param name="fileName">Der Dateiname der PDF-Datei.</param>
        public virtual OpResult WriteReport(string fileName, bool pdfAutoShowAfterExport = true)
        {
            if (pageConversionError != null)
            {
                return OpResult.FromError(new Exception("PDFExportFailed", pageConversionError));
            }

            try
            {
                // An existing file is deleted first; a locked file results in an error result
                // instead of an exception.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex) //Datei konnte nicht gelöscht werden
            {
                return OpResult.FromError(new Exception("PDFFileClearFailed", ex));
            }

            try
            {
                this.pdfReport.Save(fileName);
            }
            catch (Exception ex)
            {
                return OpResult.FromError(new Exception("PDFExportFailed", ex));
            }

            return OpResult.FromSuccess();
        }
        /// <summary>
        /// Creates the PDF-page through the PDFSharp-library.
        /// </summary>
        protected PdfPage CreatePage(PdfSharp.PageOrientation orientation, PageSize size)
        {

            PdfPage page = new PdfPage() { Size = size, Orientation = orientation };
            return page;
        }

        protected void ConvertReportPageToPdfPage(PdfPage page, FrameworkElement pageLayout)
        {
            // A null layout throws only under a debugger; otherwise the null reference is caught
            // below and the page stays blank.
            if (pageLayout == null && Debugger.IsAttached)
                throw new Exception("Please make sure the pageLayout is set");

            try
            {
                // Chained conversion from XAML --> XPS --> PDF using temporary intermediate files

                //A temporary file to store the XPS package in.
                string iFSPath = Path.GetTempFileName();

                //A temporary file for the converted PDF content to be written to.
                string xpsPath = Path.GetTempFileName();

                // Presentation units are 1/96 inch, matching WPF units, so the element is sized to
                // the page directly.
                double savedPageWidth = page.Width.Presentation;
                double savedPageHeight = page.Height.Presentation;
                double saveReportWidth = pageLayout.Width;
                double saveReportHeight = pageLayout.Height;

                // The element's own margin is subtracted so the element with its margin fills the
                // page exactly.
                pageLayout.Width = savedPageWidth - (pageLayout.Margin.Left + pageLayout.Margin.Right);
                pageLayout.Height = savedPageHeight - (pageLayout.Margin.Top + pageLayout.Margin.Bottom);
                // Layout must be updated before writing, otherwise the XPS writer prints the
                // previous size.
                pageLayout.UpdateLayout();
                //Create and XPS package
                Package xPackage = System.IO.Packaging.Package.Open(iFSPath, System.IO.FileMode.Create);
                XpsDocument xDocument = new XpsDocument(xPackage);


                //Create XPS Document Writer and write the page to the iFS according to the specified dimensions
                PrintTicket xpsPrintTicket = new PrintTicket { PageMediaSize = new PageMediaSize(page.Width.Presentation, page.Height.Presentation), PageBorderless = PageBorderless.Borderless };
                XpsDocument.CreateXpsDocumentWriter(xDocument).Write(pageLayout, xpsPrintTicket);

                //Close stream and wrap up objects
                xDocument.Close();
                xPackage.Close();

                //Convert the XPS document to a PDF document
                XpsConverter.Convert(iFSPath, xpsPath, 0);

                XGraphics g = XGraphics.FromPdfPage(page);
                XPdfForm pdfForm = XPdfForm.FromFile(xpsPath);
                // The converted PDF page is drawn as a form at its own point size into the target
                // page.
                g.DrawImage(pdfForm, new XRect(0, 0, pdfForm.PointWidth, pdfForm.PointHeight));

                //Clean up
                File.Delete(iFSPath);
                File.Delete(xpsPath);

                // The original size is restored so the element can be shown on screen again; if an
                // exception occurs earlier it is not restored.
                pageLayout.Width = saveReportWidth;
                pageLayout.Height = saveReportHeight;
            }
            catch (Exception ex)
            {
                // Outside the debugger the error is kept for WriteReport, leaving that page empty and the
                // temporary files in place.
                if (pageConversionError == null)
                    pageConversionError = ex;
                if (Debugger.IsAttached)
                    throw new Exception(ex.Message);
            }
        }
    }
}
