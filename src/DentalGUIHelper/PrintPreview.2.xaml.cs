/*
 * Shows a SolverenDocument in a preview control and lets the user print it, export it to PDF, or
 * ask the host to close the view. Printing builds a FixedDocument with one FixedPage per document
 * page. Each page's content is painted through a VisualBrush onto a canvas, and the canvas is
 * scaled to fit the printer's imageable area. Export asks for a target path, seeded from
 * SuggestedStorageDirectory and SuggestedFileName, calls the document's SaveAsPDF and then passes
 * the file to ProcessFactory.Start. Closing is requested through the RequestClosing event, and
 * ConfirmClosing never vetoes it.
 */
namespace DentalGUIHelper
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using DentalConfig;
    using DentalConfig.Utils;
    using DentalGUIHelper.Reporting;

    /// <summary>Interaction logic for PrintPreview.xaml</summary>
    public partial class PrintPreview : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        /// <summary>
        /// Registered without metadata, so it defaults to null; both button handlers dereference
        /// Document, so it has to be set before either button is used.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(SolverenDocument), typeof(PrintPreview));

        public SolverenDocument Document
        {
            get { return (SolverenDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        private string _suggestedFileName;

        public string SuggestedStorageDirectory { get; set; }

        /// <summary>
        /// Returns the explicitly assigned name when there is one, otherwise the current document's
        /// DocumentName, and null when neither exists; assigning null brings back the fallback.
        /// </summary>
        public string SuggestedFileName
        {
            get
            {
                if (_suggestedFileName != null)
                    return _suggestedFileName;
                SolverenDocument doc = Document;
                return doc != null ? doc.DocumentName : null;
            }
            set
            {
                _suggestedFileName = value;
            }
        }

        public PrintPreview()
        {
            this.InitializeComponent();

            // Bindings with no explicit source then resolve against this control's own properties,
            // such as Document.
            this.DataContext = this;
        }

        private void bPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog pd = new PrintDialog();
            // Nothing is printed unless the dialog returns true; both false and null cancel.
            if (pd.ShowDialog() == true)
            {
                ErrorReporting.AddSessionEvent(@"Printing job");

                // The orientation goes onto the ticket before the capabilities query below, so the
                // imageable area reported by the queue matches that orientation.
                pd.PrintTicket.PageOrientation = Document.PageOrientation;

                FixedDocument fixedDoc = new FixedDocument();
                try
                {
                    PrintCapabilities cap = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);
                    // The FixedPage takes the dialog's printable size, while the content is placed
                    // and scaled against the imageable area, which can be smaller and offset from
                    // the page corner.
                    Size printableArea = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                    Size imageableArea = new Size(cap.PageImageableArea.ExtentWidth, cap.PageImageableArea.ExtentHeight);
                    foreach (var page in Document.Pages)
                    {
                        PageContent pageContent = new PageContent();
                        FixedPage fixedPage = new FixedPage();
                        fixedPage.Width = printableArea.Width;
                        fixedPage.Height = printableArea.Height;



                        // Paints the page content from (0,0) to the document's width and height at
                        // its own size, anchored top-left with no tiling; any resizing is done by
                        // the canvas transform instead.
                        VisualBrush pageContentBrush = new VisualBrush(page.Content)
                        {
                            Stretch = Stretch.None,
                            AlignmentX = System.Windows.Media.AlignmentX.Left,
                            AlignmentY = System.Windows.Media.AlignmentY.Top,
                            ViewboxUnits = BrushMappingMode.Absolute,
                            TileMode = TileMode.None,
                            Viewbox = new Rect(0, 0, Document.Width, Document.Height)
                        };
                        Canvas canvas = new Canvas();
                        // Shifts the canvas by the imageable origin so the content starts inside
                        // the printer's margins.
                        FixedPage.SetLeft(canvas, cap.PageImageableArea.OriginWidth);
                        FixedPage.SetTop(canvas, cap.PageImageableArea.OriginHeight);
                        var scaleX = Document.Width / imageableArea.Width;
                        var scaleY = Document.Height / imageableArea.Height;
                        // The larger ratio makes both dimensions fit while keeping the aspect
                        // ratio: an 800x1100 document on a 700x1000 area gives 1.143 and 1.1, and
                        // the factor 1/1.143 = 0.875 yields 700x962.5. A document smaller than the
                        // area gets a factor above 1 and is enlarged.
                        var maxscale = Math.Max(scaleX, scaleY);
                        canvas.Width = Document.Width;
                        canvas.Height = Document.Height;
                        canvas.Background = pageContentBrush;
                        // A LayoutTransform, not a RenderTransform, so the canvas is measured at
                        // its scaled size inside the FixedPage.
                        canvas.LayoutTransform = new System.Windows.Media.ScaleTransform(1 / maxscale, 1 / maxscale);
                        fixedPage.Children.Add(canvas);
                        ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
                        fixedDoc.Pages.Add(pageContent);
                    }
                }
                catch (Exception ex)
                {
                    // Shows the translated message followed by the full exception text.
                    SolverenMessageBox.Show(ConfigBase.Translation[@"ErrorGeneratingPagesToPrint"] + Environment.NewLine + ex);
                }
                // The print job is named after the document, or after a timestamp when the
                // document name is null.
                if (fixedDoc != null)
                    pd.PrintDocument(fixedDoc.DocumentPaginator, Document.DocumentName ?? (@"DentalDB-PrintReport-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Opens a modal window with a DocumentViewer showing the given FixedDocument.
        /// </summary>
        private static void ShowPrintPreview(FixedDocument fixedDoc)
        {
            var wnd = new Window();
            var dv = new DocumentViewer();
            dv.Document = fixedDoc;
            wnd.Content = dv;
            wnd.ShowDialog();
        }

        private void bExportToPDF_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            // The suggested directory is used only if it is non-empty and exists at the moment the
            // dialog opens.
            if (!string.IsNullOrEmpty(SuggestedStorageDirectory) && Directory.Exists(SuggestedStorageDirectory))
            {
                fileDialog.InitialDirectory = SuggestedStorageDirectory;
            }
            if (!string.IsNullOrEmpty(SuggestedFileName))
            {
                fileDialog.FileName = SuggestedFileName;
            }
            fileDialog.DefaultExt = @"pdf";
            // A single filter entry: the translated description, matching *.pdf files.
            fileDialog.Filter = string.Format(@"{0}|*.pdf", ConfigBase.Translation[@"FileType.PDF.Description"]);
            fileDialog.AddExtension = true;
            fileDialog.OverwritePrompt = true;
            if (fileDialog.ShowDialog() != true)
                return;
            string fileName = fileDialog.FileName;

            ErrorReporting.AddSessionEvent("Exporting job to PDF");
            // The outcome comes back as an OpResult rather than as an exception; on failure its
            // error message is shown and nothing is started.
            OpResult result = Document.SaveAsPDF(fileName);
            if (result.Success)
            {
                try
                {
                    // Passes the saved path to ProcessFactory.Start; a failure there is reported
                    // with the path and message, and the written PDF stays on disk.
                    ProcessFactory.Start(fileName);
                }
                catch (Exception ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat(@"ErrorStartingPDFViewer", fileName, ex.Message), 
                                        ConfigBase.Translation[@"Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                SolverenMessageBox.Show(result.GetErrorMessage(), ConfigBase.Translation[@"Error"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            RaiseRequestClosing();
        }

        public void RaiseRequestClosing()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var rq = RequestClosing;
            if (rq != null)
                rq(this);
        }

        public bool ConfirmClosing()
        {
            // This control never refuses to close.
            return true;
        }
        public event RequestClosingEvent RequestClosing;

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so the whole tree of this control is handed to
            // VisualTreeConfigurator.Walk again each time LayoutUpdated fires.
            VisualTreeConfigurator.Walk(this);
        }
    }
}
