/*
 * Sends an image file, a bitmap or any WPF element to a printer chosen in the print dialog, or to
 * an on-screen preview. The convenience overloads all funnel into Print(UIElement, ...): a file
 * becomes a BitmapImage, a bitmap is wrapped in an Image control, and both print in landscape.
 * That method shows the dialog, sets the orientation on the print ticket and builds a
 * FixedDocument by slicing the element into page-sized strips. The strips come from a VisualBrush
 * per page, sized to the printer's imageable area. Two further helpers, for scaling a
 * DrawingVisual and saving a rendered bitmap to disk, stand on their own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;
using System.Linq;
using DentalConfig;

namespace DentalHelperLib
{
	public class Printer
	{
		public static void Print( string imageFileName)
		{
			Print(imageFileName, false);
		}

		public static void Print(string imageFileName, bool showPreview)
		{

			if (string.IsNullOrEmpty(imageFileName))
			{
				// Empty and null names are both rejected here, before any Uri is built.
				throw new ArgumentNullException();
			}
			BitmapImage printBitmap = null;
			try
			{
				// A bad path or an unreadable image only shows its message; printBitmap stays null
				// and nothing is printed.
				printBitmap = new BitmapImage(new Uri(imageFileName));
			}
			catch (Exception ee)
			{
				DentalConfig.SolverenMessageBox.Show(ee.Message);
			}

			if (printBitmap != null)
			{
				Print( printBitmap, showPreview );
			}
		}

		public static void Print(BitmapSource bitmaptoPrint)
		{
			Print(bitmaptoPrint, false);
		}

		public static void Print(BitmapSource bitmaptoPrint, bool showPreview)
		{
			if (bitmaptoPrint == null)
			{
				throw new ArgumentNullException();
			}

			// Landscape is fixed for bitmaps; only direct UIElement callers can choose the
			// orientation.
			Image image = new Image { Source = bitmaptoPrint };
			PageOrientation po = PageOrientation.Landscape;
			Print( image, showPreview, po );
		}

		public static void Print(UIElement element2Print)
		{
			Print(element2Print, false, PageOrientation.Landscape);
		}

		public static void Print(UIElement element2Print, bool showPreview, PageOrientation po = PageOrientation.Landscape, bool useDesiredSizeElseRendersize = true )
		{
			if (element2Print == null)
			{
				throw new ArgumentNullException();
			}

			System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
			// ShowDialog returns a nullable bool, so cancelling or closing the dialog skips
			// printing entirely.
			if (printDialog.ShowDialog()==true)
			{
				FixedDocument fixedDoc = null;
				try
				{
					// The orientation must be on the ticket before the document is built, because
					// GetFixedDocument reads the capabilities for this ticket to get the imageable
					// area.
					printDialog.PrintTicket.PageOrientation = po;
					if (useDesiredSizeElseRendersize)
					{
						fixedDoc = GetFixedDocument(element2Print, printDialog);
					}
					else
					{
						fixedDoc = GetFixedDocument(element2Print, printDialog, useDesiredSizeElseRendersize);
					}
				}
				catch (Exception e)
				{
					// Layout or capability errors leave fixedDoc null, so the user sees the
					// translated error and nothing is printed or previewed.
					DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["ErrorGeneratingPagesToPrint"] + Environment.NewLine + e?.ToString());
				}
				if (fixedDoc != null)
				{
					if (showPreview)
					{
						ShowPrintPreview(fixedDoc);
					}
					else
					{
						// The job is submitted with an empty description.
						printDialog.PrintDocument(fixedDoc.DocumentPaginator, "");
					}
				}
			}
		}

		static void ShowPrintPreview(FixedDocument fixedDoc)
		{
			// The preview window is modal, so Print returns only after it is closed.
			Window pvWindow = new Window();
			DocumentViewer previewViewer = new DocumentViewer();
			previewViewer.Document = fixedDoc;
			pvWindow.Content = previewViewer;
			pvWindow.ShowDialog();
		}

		private static FixedDocument GetFixedDocument(UIElement toPrint, System.Windows.Controls.PrintDialog printDialog)
		{
			// Respect printer's PrintCapabilities 
			var capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
			// The page itself takes the full printable area, while the content canvas takes only
			// the imageable extent and is offset by its origin.
			var viewportSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

			// Need to allow for print device capabilities, margins and print area (V.Imp)
			var extentSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
			FixedDocument fixedDoc = new FixedDocument();

			// Measuring with infinite space lets the element report its full natural size, so long
			// content is split across pages rather than clipped to one page.
			toPrint.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			toPrint.Arrange(new Rect(new Point(0, 0), toPrint.DesiredSize));
			var stretchedSize = toPrint.DesiredSize;
			// Each pass adds one page whose brush shows the horizontal strip starting at top; if
			// the element's height is 0, no page is added.
			for (double top = 0; top < stretchedSize.Height; top += extentSize.Height)
			{
				var brush = new VisualBrush(toPrint)
				{
					Stretch = Stretch.None,
					AlignmentX = AlignmentX.Left,
					AlignmentY = AlignmentY.Top,
					ViewboxUnits = BrushMappingMode.Absolute,
					TileMode = TileMode.None,
					Viewbox = new Rect(0, top, extentSize.Width, extentSize.Height),
				};

				// Add page content
				PageContent pageContent = new PageContent();
				FixedPage page = new FixedPage();
				((IAddChild)pageContent).AddChild(page);
				fixedDoc.Pages.Add(pageContent);
				page.Width = viewportSize.Width;
				page.Height = viewportSize.Height;
				Canvas canvas = new Canvas();
				FixedPage.SetLeft(canvas, capabilities.PageImageableArea.OriginWidth);
				FixedPage.SetTop(canvas, capabilities.PageImageableArea.OriginHeight);
				canvas.Width = extentSize.Width;
				canvas.Height = extentSize.Height;
				canvas.Background = brush;
				page.Children.Add(canvas);
				//to prevent printed margin
				top -= 38;
			}
			return fixedDoc;
		}

		private static FixedDocument GetFixedDocument(UIElement toPrint, System.Windows.Controls.PrintDialog printDialog, bool useDesiredSizeElseRendersize)
		{
			// Respect printer's PrintCapabilities 
			var capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
			var viewportSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

			// Need to allow for print device capabilities, margins and print area (V.Imp)
			var extentSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
			FixedDocument fixedDoc = new FixedDocument();

			toPrint.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			toPrint.Arrange(new Rect(new Point(0, 0), toPrint.DesiredSize));
			// This overload uses RenderSize instead of DesiredSize for the height that decides the
			// page count.
			var stretchedSize = toPrint.RenderSize;
			for (double top = 0; top < stretchedSize.Height; top += extentSize.Height)
			{
				var brush = new VisualBrush(toPrint)
				{
					Stretch = Stretch.None,
					AlignmentX = AlignmentX.Left,
					AlignmentY = AlignmentY.Top,
					ViewboxUnits = BrushMappingMode.Absolute,
					TileMode = TileMode.None,
					Viewbox = new Rect(0, top, stretchedSize.Width, stretchedSize.Height),
				};

				// Add page content
				PageContent pageContent = new PageContent();
				FixedPage page = new FixedPage();
				((IAddChild)pageContent).AddChild(page);
				fixedDoc.Pages.Add(pageContent);
				page.Width = viewportSize.Width;
				page.Height = viewportSize.Height;
				Canvas canvas = new Canvas();
				FixedPage.SetLeft(canvas, capabilities.PageImageableArea.OriginWidth);
				FixedPage.SetTop(canvas, capabilities.PageImageableArea.OriginHeight);
				canvas.Width = extentSize.Width;
				canvas.Height = extentSize.Height;
				canvas.Background = brush;
				page.Children.Add(canvas);
			}
			return fixedDoc;
		}

		// This function scales a drawing visual from the specified
		// left/top corner by scale.
		DrawingVisual GetScaledVisual(DrawingVisual DrawingVisual, Double scale, Double left, Double top)
		{
			// A scale of 1 returns the same instance, not a copy.
			if (scale == 1.0)
			{
				return DrawingVisual;
			}

			DrawingVisual ScaledVisual = new DrawingVisual();
			using (DrawingContext DrawingContext = ScaledVisual.RenderOpen())
			{
				// The translate is pushed first, so points are scaled and then shifted. With scale
				// 2, left 5 and top 5, the point (10,10) lands at (25,25).
				DrawingContext.PushTransform(new TranslateTransform(left, top));
				DrawingContext.PushTransform(new ScaleTransform(scale, scale));

				DrawingContext.DrawDrawing(DrawingVisual.Drawing);
			}

			return ScaledVisual;
		}


		private bool SaveBitmap(RenderTargetBitmap oBitmap, string sFileName)
		{
			//try to save file
			try
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(sFileName);

				//check if directory exists
				if (System.IO.Directory.Exists(fi.DirectoryName))
				{
					if (System.IO.File.Exists(sFileName))
					{
						// Resetting the attributes clears flags such as read-only, so an existing
						// file can be opened for writing.
						System.IO.File.SetAttributes(sFileName, System.IO.FileAttributes.Normal);
					}

					// The extension is lower-cased and must match one of the six listed cases
					// exactly; any other extension returns false with no image written.
					string _sExt = System.IO.Path.GetExtension(sFileName).ToLowerInvariant();
					BitmapEncoder _pBitmapEncoder = null;
					using (System.IO.FileStream _pFileStream = new System.IO.FileStream(sFileName, System.IO.FileMode.OpenOrCreate))
					{

						//choose output type depending on extension
						switch (_sExt)
						{
							case ".bmp":
								_pBitmapEncoder = new BmpBitmapEncoder();
								break;
							case ".gif":
								_pBitmapEncoder = new GifBitmapEncoder();
								break;
							case ".jpg":
								_pBitmapEncoder = new JpegBitmapEncoder();
								break;
							case ".png":
								_pBitmapEncoder = new PngBitmapEncoder();
								break;
							case ".tif":
								_pBitmapEncoder = new TiffBitmapEncoder();
								break;
							case ".wmp":
								_pBitmapEncoder = new WmpBitmapEncoder();
								break;
						}

						if (_pBitmapEncoder == null)
						{
							return false;
						}

						//create outputdata
						_pBitmapEncoder.Frames.Add(BitmapFrame.Create(oBitmap));
						// OpenOrCreate does not truncate, so without this an older, longer file
						// would keep its trailing bytes after the new image.
						_pFileStream.SetLength(0);
						_pBitmapEncoder.Save(_pFileStream);

						// The saved path is passed to ProcessFactory.Start only after the encoder
						// has written the file.
						DentalConfig.Utils.ProcessFactory.Start( sFileName ); 
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			catch
			{
				// Any exception, from path parsing through encoding, is reported only as false.
				return false;
			}
		}
	}
}
