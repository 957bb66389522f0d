/*
 * Keeps a report's pages as a bindable view model, along with the page size, orientation and
 * margins. The PdfSharp page size is converted into WPF units, and Width and Height swap those
 * dimensions for landscape. Pages are added through AddPage, which numbers them from one and
 * announces the new PageCount. SaveAsPDF checks the file name, then passes each page's content to
 * a PDFReportWriter with the document's orientation and size, and returns the writer's result.
 */
using GalaSoft.MvvmLight;
using PdfSharp;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Printing;

namespace DentalGUIHelper.Reporting
{
    public class SolverenDocument : ViewModelBase
    {
        private PageSize _pageSize;
        public PageSize PageSize
        {
            get => _pageSize;
            set
            {
                Set(() => PageSize, ref _pageSize, value);
                // The dimensions are recomputed after Set, so Width and Height follow the new
                // size. Until PageSize is first assigned, _pageDimension stays Size.Empty.
                UpdatePageDimension();
            }
        }

        private Size _pageDimension = Size.Empty;
        private void UpdatePageDimension()
        {
            var pageSize = PdfSharp.PageSizeConverter.ToSize(_pageSize);
            // PdfSharp sizes are in points (72 per inch), while WPF uses 96 units per inch. For
            // example, a width of 595 points becomes 595 / 72 * 96 ≈ 793.3 units.
            _pageDimension = new System.Windows.Size(pageSize.Width / 72 * 96, pageSize.Height / 72 * 96);
        }

        private string _documentName;
        public string DocumentName
        {
            get => _documentName;
            set => Set(() => DocumentName, ref _documentName, value);
        }

        private System.Printing.PageOrientation _pageOrientation = System.Printing.PageOrientation.Portrait;
        public System.Printing.PageOrientation PageOrientation
        {
            get => _pageOrientation;
            set => Set(() => PageOrientation, ref _pageOrientation, value);
        }


        /// <summary>
        /// Seiten-Ränder der Pages
        /// </summary>
        public System.Windows.Thickness PageMargins { get; internal set; }


        /// <summary>
        /// Breite des Dokuments (abhängig von PageDimention und Orientation)
        /// </summary>
        public double Width
        {
            get
            {
                // Any orientation other than Portrait swaps the stored dimensions, so landscape
                // width is the stored height.
                return _pageOrientation == System.Printing.PageOrientation.Portrait ? _pageDimension.Width : _pageDimension.Height;
            }
        }
        /// <summary>
        /// Höhe des Dokuments (abhängig von PageDimention und Orientation)
        /// </summary>
        public double Height
        {
            get
            {
                return _pageOrientation == System.Printing.PageOrientation.Portrait ? _pageDimension.Height : _pageDimension.Width;
            }
        }


        public int PageCount
        {
            get
            {
                if (_pages != null)
                    return _pages.Count;
                return 0;
            }
        }

        private ObservableCollection<SolverenDocumentPage> _pages = new ObservableCollection<SolverenDocumentPage>();
        public ObservableCollection<SolverenDocumentPage> Pages
        {
            get => _pages;
        }
        /// <summary>
        /// 0-basiert
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public SolverenDocumentPage this[int pos]
        {
            get
            {
                // An out-of-range index returns null instead of throwing.
                if (_pages == null || pos < 0 || pos >= _pages.Count)
                    return null;
                return _pages[pos];
            }
        }

        public SolverenDocumentPage AddPage(FrameworkElement content)
        {
            SolverenDocumentPage page = new SolverenDocumentPage(this, content);
            // Numbers are one-based and taken from the current count, so the third page added gets
            // 3.
            page.PageNumber = _pages.Count + 1;
            this._pages.Add(page);
            // PageCount has no setter, so its change is raised here by hand for bindings that
            // display the page total.
            RaisePropertyChanged(() => this.PageCount);
            return page;
        }


        /// <summary>
        /// Gibt die Pages als PDF-Datei aus (ist ein Wrapper um PDFReportWriter)
        /// </summary>
        /// <param name="fileName">Dateiname, muss ein absoluter Pfad sein</param>
        /// <returns></returns>
        public DentalConfig.OpResult SaveAsPDF(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // A null or relative name throws, whereas a document without pages returns an error
            // result instead.
            if (!System.IO.Path.IsPathRooted(fileName))
            {
                throw new ArgumentException("PathNotRooted");
            }

            if (Pages == null || Pages.Count == 0)
            {
                return DentalConfig.OpResult.FromError("NoData");
            }

            PDFReportWriter writer = new PDFReportWriter();
            // Pages go to the writer in collection order.
            foreach (var item in this.Pages)
            {
                // Every page is exported with the document's own PageSize and PageOrientation.
                writer.AddPage(item.Content, _pageOrientation == System.Printing.PageOrientation.Portrait ? PdfSharp.PageOrientation.Portrait : PdfSharp.PageOrientation.Landscape, this.PageSize);
            }

            // WriteReport returns an error result if any earlier page conversion failed, even
            // though every page was added.
            return writer.WriteReport(fileName);
        }
    }
}
