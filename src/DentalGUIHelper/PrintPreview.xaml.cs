/*
 * Previews a SolverenDocument and offers printing, PDF export and a close request to the hosting
 * tool window. Printing turns each document page into a FixedPage that paints the page content
 * through a VisualBrush, scaled to fit the printer's imageable area. PDF export hands the chosen
 * path to Document.SaveAsPDF and then opens the file. Closing only raises RequestClosing for the
 * host, and ConfirmClosing never vetoes it. Document must be set before the print or export
 * buttons are used.
 */
using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper.Reporting;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        /// <summary>
        /// Registered without metadata, so it stays null until assigned or bound.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(SolverenDocument), typeof(PrintPreview));

        /// <summary>
        /// When null, SuggestedFileName falls back to the document's name.
        /// </summary>
        private string? _suggestedFileName;

        public SolverenDocument Document
        {
            get => (SolverenDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        /// <summary>
        /// The preferred directory to store the file when exporting to PDF
        /// </summary>
        public string? SuggestedStorageDirectory { get; set; }

        public string? SuggestedFileName
        {
            get => _suggestedFileName ?? Document?.DocumentName;
            set => _suggestedFileName = value;
        }

        public PrintPreview()
        {
            InitializeComponent();
            // Bindings in the control's XAML resolve against its own properties such as Document.
            DataContext = this;
        }

        private void bPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {
                ErrorReporting.AddSessionEvent("Printing job");

                // The orientation is copied into the ticket before the capabilities are queried,
                // so the imageable area reported matches that orientation.
                printDlg.PrintTicket.PageOrientation = Document.PageOrientation;

                FixedDocument fixedDoc = new FixedDocument();

                try
                {
                    // The page size from the dialog sizes each FixedPage, while the imageable
                    // extent is used only to scale the content.
                    PrintCapabilities printCapabilities = printDlg.PrintQueue.GetPrintCapabilities(printDlg.PrintTicket);
                    Size printPageSize = new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);
                    Size printAreaSize = new Size(printCapabilities.PageImageableArea.ExtentWidth, printCapabilities.PageImageableArea.ExtentHeight);

                    foreach (SolverenDocumentPage solverenDocumentPage in Document.Pages)
                    {
                        PageContent pageContent = new PageContent();
                        FixedPage page = new FixedPage()
                        {
                            Width = printPageSize.Width,
                            Height = printPageSize.Height,
                        };

                        // We render the solveren-document page using a VisualBrush
                        // With this, we can duplicate the output even though
                        // maybe this is in some other container already
                        VisualBrush visualBrush = new VisualBrush(solverenDocumentPage.Content)
                        {
                            Stretch = Stretch.None,
                            AlignmentX = AlignmentX.Left,
                            AlignmentY = AlignmentY.Top,
                            ViewboxUnits = BrushMappingMode.Absolute,
                            TileMode = TileMode.None,
                            Viewbox = new Rect(0, 0, Document.Width, Document.Height)                            
                        };
                        // The canvas is moved to the imageable origin, so content starts inside
                        // the printer's unprintable margins.
                        Canvas canvas = new Canvas();
                        canvas.SetValue(FixedPage.LeftProperty, printCapabilities.PageImageableArea.OriginWidth);
                        canvas.SetValue(FixedPage.TopProperty, printCapabilities.PageImageableArea.OriginHeight);

                        double scaleX = Document.Width / printAreaSize.Width;                    
                        double scaleY = Document.Height / printAreaSize.Height;

                        // Using the larger ratio fits both dimensions and keeps the aspect ratio,
                        // shrinking or enlarging as needed. A 800x1100 document on a 700x1000 area
                        // gives 1.143 and 1.1, so it prints at 700x962.5. A 600x800 document gives
                        // 0.857 and 0.8, so it is enlarged by 1/0.857 to 700x933.3.
                        double scaleFactor = Math.Max(scaleX, scaleY);

                        canvas.Width = Document.Width;
                        canvas.Height = Document.Height;
                        canvas.Background = visualBrush;
                        canvas.LayoutTransform = new ScaleTransform(1 / scaleFactor, 1 / scaleFactor);
                        
                        page.Children.Add(canvas);

                        ((IAddChild)pageContent).AddChild(page);
                        fixedDoc.Pages.Add(pageContent);
                    }
                }
                catch (Exception ex)
                {
                    // After an error the message is shown, and printing still goes ahead with the
                    // pages added before the failure.
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingPagesToPrint"] + Environment.NewLine + ex);
                }

                if (fixedDoc != null)
                {
                    // Without a document name, the job is named from a fixed prefix and an
                    // invariant-culture timestamp.
                    printDlg.PrintDocument(fixedDoc.DocumentPaginator, Document.DocumentName ?? "DentalDB-PrintReport-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss", CultureInfo.InvariantCulture));
                }
            }
        }

        private static void ShowPrintPreview(FixedDocument fixedDoc)
        {
            // Create Print Preview Window and Document Viewer
            Window printPreview = new Window();
            DocumentViewer pageView = new DocumentViewer();

            pageView.Document = fixedDoc;
            printPreview.Content = pageView;
            printPreview.ShowDialog();
        }

        private void bExportToPDF_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            // The suggested directory is used only when it exists on disk.
            if (!string.IsNullOrEmpty(SuggestedStorageDirectory) && Directory.Exists(SuggestedStorageDirectory))
                dlg.InitialDirectory = SuggestedStorageDirectory;
            if (!string.IsNullOrEmpty(SuggestedFileName))
                dlg.FileName = SuggestedFileName;

            // Set filter for file extension and default file extension
            dlg.DefaultExt = "pdf";
            // The filter has the form "description|*.pdf", with the description taken from the
            // translations.
            dlg.Filter = string.Format("{0}|*.pdf", ConfigBase.Translation["FileType.PDF.Description"]);
            dlg.AddExtension = true;
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() == true)
            {
                string filepath = dlg.FileName;

                ErrorReporting.AddSessionEvent("Exporting job to PDF");

                // On success the file is opened with ProcessFactory.Start. If that fails, an error
                // naming the path is shown, and the saved file stays where it is.
                var opResult = Document.SaveAsPDF(filepath);

                if (opResult.Success)
                {
                    try
                    {
                        ProcessFactory.Start(filepath);
                    }
                    catch (Exception pdfex)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ErrorStartingPDFViewer", filepath, pdfex.Message),
                            ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);                        
                    }
                }
                else
                {
                    SolverenMessageBox.Show(opResult.GetErrorMessage(),
                            ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);                
                }            
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            RaiseRequestClosing();
        }

        #region IDentalToolWindowConfirmOrRequestClosing Members

        public void RaiseRequestClosing()
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot cause a null dereference.
            RequestClosingEvent? evDel = RequestClosing;
            if (evDel != null)
                evDel(this);
        }

        public bool ConfirmClosing()
        {
            // Always allows closing, because the preview has no unsaved state to confirm.
            return true;
        }

        public event RequestClosingEvent? RequestClosing;

        #endregion

        /// <summary>
        /// Runs VisualTreeConfigurator.Walk on every layout pass, so elements added to the tree
        /// later are included too.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }
    }    
}
