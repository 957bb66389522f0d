using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// One page of an SolverenDocument, holding its content wrapped in a margin panel and its
    /// one-based number.
    /// </summary>
    public class SolverenDocumentPage : ViewModelBase
    {
        private FrameworkElement _content;
        public FrameworkElement Content
        {
            get => _content;
            set => Set(() => Content, ref _content, value);
        }

        public SolverenDocument Document { get; private set; }

        /// <summary>
        /// Internal so pages are created only through SolverenDocument.AddPage, which assigns the
        /// page number.
        /// </summary>
        internal SolverenDocumentPage(SolverenDocument doc, FrameworkElement content)
        {
            this.Document = doc;
            // The caller's content is wrapped in a DockPanel carrying the document margins, so
            // Content is the wrapper, not the element passed in.
            DockPanel wrapper = new DockPanel();
            wrapper.Margin = doc.PageMargins;
            wrapper.Children.Add(content);

            this.Content = wrapper;
        }

        private int _pageNumber;
        public int PageNumber
        {
            get => _pageNumber;
            set => Set(() => PageNumber, ref _pageNumber, value);
        }
    }
}
