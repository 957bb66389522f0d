using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalConfig.Reporting.Printing
{
    public class SeltanorPdfPrinter : IDocumentPrinter
    {
        public string Name
        {
            get { return "SeltanorPdfPrinter"; }
        }

        public void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true)
        {
            string tmpFileName = null;
            try
            {
                // delete output file if necessary

                if (deleteIfExists && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                else if (File.Exists(fileName))
                {
                    // When the file exists and deleteIfExists is false, the existing output is
                    // kept and nothing is written.
                    return;
                }

                // The temporary XPS file is removed in the finally block even when conversion
                // throws, and the exception is still rethrown to the caller.
                tmpFileName = Path.GetTempFileName();
                var xpsPrinter = new XpsPrinter();
                xpsPrinter.PrintDocument(documentPaginator, tmpFileName, true);
                PdfSharp.Xps.XpsConverter.Convert(tmpFileName, fileName, 0);
                return;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tmpFileName))
                { //Try delete temp file 
                  try { File.Delete(tmpFileName); }
                  catch (Exception) { }
                }
            }
        }

        public static void PrintDocumentAsImage(DocumentPaginator documentPaginator, string fileName,
            double dpiX = 300, double dpiY = 300)
        {
            try
            {
                // create output file
                PdfDocument doc = new PdfDocument();
                // Every page becomes one PDF page sized from its DocumentPage; zero pages still
                // saves an empty document.
                for (Int32 index = 0; index < documentPaginator.PageCount; index++)
                {
                    // get a page of the document
                    DocumentPage page = documentPaginator.GetPage(index);

                    // create a pdf page and add it to the pdf document
                    PdfPage pdfPage = new PdfPage();
                    pdfPage.Width = XUnit.FromPresentation(page.Size.Width);
                    pdfPage.Height = XUnit.FromPresentation(page.Size.Height);
                    doc.AddPage(pdfPage);

                    // create a graphics context so we can draw on it
                    XGraphics xgraphics = XGraphics.FromPdfPage(pdfPage);

                    // draw the visual (the document page) as an image on the graphics context
                    // the page bitmap goes to PDFsharp as PNG
                    MemoryStream pngStream = new MemoryStream();
                    ConvertToImage(page.Visual, dpiX, dpiY).Save(pngStream, ImageFormat.Png);
                    pngStream.Position = 0;
                    XImage ximage = XImage.FromStream(pngStream);
                    // The image is stretched to the full page size, so the pixel count only sets
                    // sharpness, not layout.
                    xgraphics.DrawImage(ximage, new XRect(0, 0, XUnit.FromPresentation(page.Size.Width), XUnit.FromPresentation(page.Size.Height)));

                    // dispose the objects
                    ximage.Dispose();
                    xgraphics.Dispose();
                }

                // write the document to the stream
                if (File.Exists(fileName)) File.Delete(fileName);
                // The old file is deleted first because OpenOrCreate does not truncate, so a
                // longer previous file would leave trailing bytes.
                using (FileStream pdfFile = new FileStream(fileName, FileMode.OpenOrCreate))
                {
                    doc.Save(pdfFile);
                }
                doc.Dispose();
            }
            catch (Exception)
            {
                // Any failure is passed on, so the caller learns that the PDF is missing or
                // incomplete.
                throw;
            }
        }

        static Bitmap ConvertToImage(Visual source, double dpiX, double dpiY)
        {
            if (source == null)
                return null;

            System.Windows.Rect renderSize = VisualTreeHelper.GetDescendantBounds(source);

            // Pixel size scales the 96-per-inch WPF bounds to the requested dpi, e.g. a 793.7 wide
            // page at 300 dpi gives (int)(793.7*300/96) = 2480 pixels; the cast truncates any
            // fraction.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(renderSize.Width * dpiX / 96.0), (int)(renderSize.Height * dpiY / 96.0), dpiX, dpiY, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // The page visual is drawn through a VisualBrush at the origin so that any offset
                // in its descendant bounds does not shift or clip the rendered image.
                dc.DrawRectangle(new VisualBrush(source), null, new System.Windows.Rect(new System.Windows.Point(), renderSize.Size));
            }
            bitmap.Render(dv);
            return ImageHelper.BitmapWPFToBitmap(bitmap);
        }

    }
}
