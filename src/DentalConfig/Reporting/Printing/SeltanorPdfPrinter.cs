/*
 * Turns a WPF DocumentPaginator into a PDF file in two ways. PrintDocument prints to a temporary
 * XPS file with XpsPrinter and converts it with PdfSharp's XpsConverter. PrintDocumentAsImage
 * rasterizes each page via ConvertToBitmapSource, encodes it as PNG and draws it over a PdfSharp
 * page of the same size, so the PDF holds images, not vector content.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps;
using System.IO;
using System.Drawing.Printing;

namespace DentalConfig.Reporting.Printing;

public class SeltanorPdfPrinter : IDocumentPrinter
{
    public string Name => nameof(SeltanorPdfPrinter);

    /// <summary>
    /// An existing target is replaced only when deleteIfExists is true; otherwise the method
    /// returns and leaves that file untouched.
    /// </summary>
    public void PrintDocument(DocumentPaginator documentPaginator, string fileName, bool deleteIfExists = true)
    {
        string? tempFile = null;
        try
        {
            if (deleteIfExists && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            else if (File.Exists(fileName))
            {
                return;
            }
            tempFile = Path.GetTempFileName();
            XpsPrinter printer = new();
            printer.PrintDocument(documentPaginator, tempFile, deleteIfExists: true);
            XpsConverter.Convert(tempFile, fileName, 0);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // The temporary XPS file is removed whether conversion succeeded or threw; errors
            // while deleting it are swallowed so they cannot mask the outcome.
            if (!string.IsNullOrEmpty(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// PdfSharp's <see cref="XpsConverter.Convert"/> will most likely not give the correct
    /// page size you specify.
    /// 
    /// This function converts the document into images using the WPF rendering process,
    /// and put the images into a PDF document instead.
    /// </summary>
    public static void PrintDocumentAsImage(DocumentPaginator documentPaginator, string fileName,
        double dpiX = 300, double dpiY = 300)
    {
        try
        {
            PdfDocument document = new();

            for (int i = 0; i < documentPaginator.PageCount; i++)
            {
                DocumentPage documentPage = documentPaginator.GetPage(i);
                // WPF sizes are in 1/96 inch and PDF uses points, so an 816 x 1056 page becomes
                // 612 x 792 points.
                PdfPage pdfPage = new()
                {
                    Width = XUnit.FromPresentation(documentPage.Size.Width),
                    Height = XUnit.FromPresentation(documentPage.Size.Height)
                };
                document.AddPage(pdfPage);

                var gfx = XGraphics.FromPdfPage(pdfPage);
                // The page bitmap goes to PDFsharp as PNG.
                PngBitmapEncoder png = new();
                png.Frames.Add(BitmapFrame.Create(ConvertToBitmapSource(documentPage.Visual, dpiX, dpiY)));
                MemoryStream pngStream = new();
                png.Save(pngStream);
                // Rewinds so XImage reads the PNG from its first byte.
                pngStream.Position = 0;
                var image = XImage.FromStream(pngStream);

                gfx.DrawImage(image, new XRect(0, 0,
                    XUnit.FromPresentation(documentPage.Size.Width),
                    XUnit.FromPresentation(documentPage.Size.Height)));
                image.Dispose();
                gfx.Dispose();
            }

            // FileMode.OpenOrCreate does not truncate, so without deleting first, a shorter PDF
            // written over a longer file would leave stale trailing bytes.
            File.Delete(fileName);
            using (FileStream outputStream = new(fileName, FileMode.OpenOrCreate))
            {
                document.Save(outputStream);
            }
            document.Dispose();
        }
        catch (Exception)
        {
            throw;
        }
    }

    private static BitmapSource? ConvertToBitmapSource(Visual source, double dpiX, double dpiY)
    {
        if (source == null) return null;
        Rect bounds = VisualTreeHelper.GetDescendantBounds(source);

        // Pixel size scales the 96-dpi bounds by the requested dpi and truncates: 816 units wide
        // at 300 dpi gives 2550 pixels.
        RenderTargetBitmap image = new((int)(bounds.Width * dpiX / 96),
            (int)(bounds.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);

        DrawingVisual drawingVisual = new();
        using (DrawingContext context = drawingVisual.RenderOpen())
        {
            // Painting through a VisualBrush into a rectangle at the origin puts the content at
            // the bitmap's top-left even when its bounds do not start at zero.
            context.DrawRectangle(new VisualBrush(source), null, new Rect(new Point(), bounds.Size));
        }

        image.Render(drawingVisual);
        return image;
    }
}
