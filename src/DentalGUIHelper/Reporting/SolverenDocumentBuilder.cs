using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using DentalConfig;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// Diese Klasse übernimmt die Zusammenstellung aller PageEntrys und den Umgang mit Headers, Footers, PageCounters
    /// u.s.w.
    /// Zudem übergibt die Klasse den ERstellten Dokumenten die Kofiguration, also unter anderem Papiergröße, Ränder usw.
    /// </summary>
    public class SolverenDocumentBuilder
    {
        private SolverenDocumentConfig _reportConfig;
        private int _debugCounter = 0;
        private SolverenDocument _doc;
        /// <summary>
        /// Page currently being filled; PAGE_NUMBER placeholders in headers and footers bind to it.
        /// </summary>
        private SolverenDocumentPage _currentPage;
        /// <summary>
        /// Counts created pages; zero selects the first-page header and footer.
        /// </summary>
        private int _pageCounter = 0;

        /// <summary>
        /// Entries are laid out in the order they were added.
        /// </summary>
        private IList<SolverenPageEntry> _pageEntries = new List<SolverenPageEntry>();

        public SolverenDocumentBuilder(SolverenDocumentConfig config)
        {
            if (config == null)
                throw new ArgumentNullException();
            this._reportConfig = config;
        }


        /// <summary>
        /// dockBottomIfLast only takes effect when this is the final entry and it lands on an
        /// already started page.
        /// </summary>
        public void AddElement(FrameworkElement el, bool dockBottomIfLast = false)
        {
            if (el == null)
            {
                throw new ArgumentNullException();
            }
            _pageEntries.Add(new SolverenPageVisualEntry(el, dockBottomIfLast));
        }
        /// <summary>
        /// Fügt ein Objekt dem Bericht hinzu und nutzt dabei ein übergebenes Template, welches alle DataTemplate-Mechanismen von WPF sowie auch das Bindungs-
        /// und Validation-System von WPF nutzt. 
        /// WICHTIG. Ist das Objekt so groß, dass es nicht mehr auf die Seite passt, wird es auf eine neue Seite automatisch "umverpackt"!
        /// </summary>
        /// <param name="o"></param>
        /// <param name="itemTemplate"></param>
        public void AddObject(object o, DataTemplate itemTemplate)
        {
            // A null object is silently ignored rather than rejected.
            if (o == null)
            {
                return;
            }
            _pageEntries.Add(new SolverenPageCollectionEntry<object>(new List<object>() { o }, itemTemplate));
        }

        /// <summary>
        /// Fügt eine Collection von Objekten dem Bericht hinzu und nutzt dabei ein übergebenes Template, welches alle DataTemplate-
        /// Mechanismen von WPF sowie auch das Bindungs-
        /// und Validation-System von WPF nutzt.
        /// 
        /// IMPORTANT - If the visual chunk of a single object is too big to fit on page, it will be automatically "packed" on next page.
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="itemTemplate"></param>
        public void AddCollection<T>(List<T> objects, DataTemplate itemTemplate)
        {
            // Null or empty collections add nothing, so they never force an empty page.
            if (objects == null || objects.Count == 0)
            {
                return;
            }
            _pageEntries.Add(new SolverenPageCollectionEntry<T>(objects, itemTemplate));
        }

        /// <summary>
        /// Erstellt das Dokument aus allen hinzugefügten Einträgen
        /// Die Seiten können im Report dann als PDF exportiert werden
        /// </summary>
        public SolverenDocument Create()
        {
            // Each call starts a new document from page one; finished entries start over.
            _pageCounter = 0;
            _doc = new SolverenDocument();
            _doc.PageOrientation = _reportConfig.PageOrientation;
            _doc.DocumentName = _reportConfig.DocumentName;
            _doc.PageMargins = _reportConfig.PageMargins;
            _doc.PageSize = _reportConfig.PageSize;
            double pageRemainingContentHeight = 0;
            DockPanel pageContentPlaceholder = null;
            bool pageIsJustCreated = false;

            // Each entry may span several pages; the inner loop keeps rendering it until it
            // reports no more content.
            for (int i = 0; i < this._pageEntries.Count; i++)
            {
                var entry = this._pageEntries[i];
                pageIsJustCreated = false;
                do
                {
                    bool wasNewPageCreated = false;
                    // A new page is started when the remaining height is used up or the previous
                    // render of the same entry left items over.
                    if (pageRemainingContentHeight <= 0 || pageIsJustCreated)
                    {
                        //create page first
                        pageContentPlaceholder = CreatePageAndReturnContentPlaceholder();
                        // The content panel was measured and arranged on creation, so ActualHeight
                        // is the space left after header, footer and margins.
                        pageRemainingContentHeight = pageContentPlaceholder.ActualHeight;
                        pageIsJustCreated = false;
                        wasNewPageCreated = true;
                    }
                    // The entry is given only the height still free on the current page.
                    FrameworkElement visualContent = entry.Render(new Size(pageContentPlaceholder.ActualWidth, pageRemainingContentHeight));

                    //signal only to the last picture that its height/width should be full in Dock direction
                    bool contentDockBottom = entry.DockBottomIfLast && (i == _pageEntries.Count - 1) && (!wasNewPageCreated);
                    DockPanel.SetDock(visualContent, contentDockBottom ? Dock.Bottom : Dock.Top);
                    if (contentDockBottom)
                    {
                        pageContentPlaceholder.LastChildFill = true;
                        visualContent.VerticalAlignment = VerticalAlignment.Bottom;
                    }

                    //add conetnt to page
                    pageContentPlaceholder.Children.Add(visualContent);

                    // Debug Output - writes the current page as XAML
                    if (_reportConfig.DebugOutput)
                    {
                        DebugWriteToFile(visualContent);
                        _debugCounter++;
                    }

                    // Example: 900 units free and a 300 unit block leave 600 for the next entry;
                    // zero or below triggers a new page.
                    pageRemainingContentHeight -= visualContent.ActualHeight;
                    pageIsJustCreated = entry.HasMoreContent; // this will lead to new page creation if there is a content left in this entry
                } while (entry.HasMoreContent);
            }

            // Layout Cycle - Makes sure all Page items are rendered correctly for several bindings
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Running an empty callback at SystemIdle lets pending layout and binding work finish
            // before the document is returned.
            dispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback((_) =>
            {
                return null;
            }), null);

            return _doc;
        }

        /// <summary>
        /// Erstellt das Dokument und gibt diese als PDF-Datei aus. Nutzt die PDF-Klasse dazu!
        /// </summary>
        /// <returns></returns>
        public DentalConfig.OpResult SaveAsPDF(string fileName)
        {
            SolverenDocument doc = null;
            try
            {
                // Failures while building are wrapped into an error result; failures during export
                // are reported by the document's own SaveAsPDF.
                doc = Create();
            }
            catch (Exception ex)
            {
                return DentalConfig.OpResult.FromError(new Exception("ErrorCreatingSolverenDocument", ex));
            }
            return doc.SaveAsPDF(fileName);        
        }


        /// <summary>
        /// Builds a page with optional header and footer and returns the empty content panel sized
        /// to the space between them.
        /// </summary>
        private DockPanel CreatePageAndReturnContentPlaceholder()
        {
            DockPanel panel = new DockPanel();
            this._currentPage = _doc.AddPage(panel);
            // A shared size scope lets Grid columns with SharedSizeGroup line up across entries on
            // the same page.
            panel.SetValue(Grid.IsSharedSizeScopeProperty, true);
            panel.LastChildFill = true;

            FrameworkElement header = null;
            // Margins count toward used height so the content area is page height minus margins,
            // header and footer.
            double headerFooterHeight = _doc.PageMargins.Top + _doc.PageMargins.Bottom; //each Page has Margins

            //Header
            if (_pageCounter == 0 && _reportConfig.FirstPageHeader != null) header = _reportConfig.FirstPageHeader;
            else if (_pageCounter > 0 && _reportConfig.UseSameHeaderForAllPages && _reportConfig.FirstPageHeader != null) header = _reportConfig.FirstPageHeader;
            else if (_pageCounter > 0 && !_reportConfig.UseSameHeaderForAllPages && _reportConfig.PageHeader != null) header = _reportConfig.PageHeader;
            if (header != null)
            {
                // The Tag is captured before copying and set again on the copy, so Image
                // placeholders stored in Tag keep their value.
                var headerTag = header.Tag;
                // wrong header sizing with no "left, top" measure/arrange try
                header = CreateCopy(header);
                header.Tag = headerTag;

                panel.Children.Add(header);
                DockPanel.SetDock(header, Dock.Top);
                // Placeholders are resolved after the copy is added to the panel so each page gets
                // its own page-number binding.
                ProceedPlaceholders(header);

                // Measuring with infinite height gives the header its natural height within the
                // printable width.
                header.Measure(new Size(_doc.Width - (_doc.PageMargins.Left + _doc.PageMargins.Right), double.PositiveInfinity));
                header.Arrange(new Rect(header.DesiredSize));

                headerFooterHeight += header.ActualHeight;
            }

            //Footer
            header = null;
            // Footer selection follows the same rules as the header, using the footer settings.
            if (_pageCounter == 0 && _reportConfig.FirstPageFooter != null) header = _reportConfig.FirstPageFooter;
            else if (_pageCounter > 0 && _reportConfig.UseSameFooterForAllPages && _reportConfig.FirstPageFooter != null) header = _reportConfig.FirstPageFooter;
            else if (_pageCounter > 0 && !_reportConfig.UseSameFooterForAllPages && _reportConfig.PageFooter != null) header = _reportConfig.PageFooter;
            if (header != null)
            {
                var headerTag = header.Tag;
                // wrong header sizing with no "left, top" measure/arrange try
                header = CreateCopy(header);
                header.Tag = headerTag;

                panel.Children.Add(header);
                ProceedPlaceholders(header);

                DockPanel.SetDock(header, Dock.Bottom);

                // seems not to be correct size, but there were no more better solution
                header.Measure(new Size(_doc.Width - (_doc.PageMargins.Left + _doc.PageMargins.Right), double.PositiveInfinity));
                header.Arrange(new Rect(header.DesiredSize));

                headerFooterHeight += header.ActualHeight;
            }

            // Incremented only after header and footer are chosen, so the first page still sees
            // zero.
            _pageCounter++;

            //Content
            var contentPanel = new DockPanel();
            panel.Children.Add(contentPanel);
            DockPanel.SetDock(contentPanel, Dock.Top);
            // Example: A4 portrait height 1123 with margins 20+20 and a 100 unit header leaves 983
            // units for content.
            Size contentPanelAvailSize = new Size(_doc.Width - _doc.PageMargins.Left - _doc.PageMargins.Right, _doc.Height - headerFooterHeight);
            contentPanel.Measure(contentPanelAvailSize);
            contentPanel.Arrange(new Rect(contentPanelAvailSize));

            return contentPanel;
        }

        /// <summary>
        /// Matches whole strings such as $v{PAGE_NUMBER} or $p{name}; the type letter is optional
        /// and case-insensitive.
        /// </summary>
        static Regex regex = new Regex(@"^\$(?<type>[a-z]?){(?<name>[^{]+)}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private void ProceedPlaceholders(FrameworkElement el)
        {
            VisualTreeConfigurator.GetLogicalChildren<Label>(el).Where(l => l.Content != null && regex.IsMatch(l.Content.ToString())).
                ToList().ForEach(placeholder => Replace(placeholder, () => placeholder.Content as string, Label.ContentProperty, (object o) =>
                {
                    placeholder.Content = o;
                }));

            VisualTreeConfigurator.GetLogicalChildren<TextBlock>(el).Where(l => l.Text != null && regex.IsMatch(l.Text.ToString())).
                ToList().ForEach(placeholder => Replace(placeholder, () => placeholder.Text, TextBlock.TextProperty, (object o) =>
                {
                    placeholder.Text = o == null ? null : o.ToString();
                }));

            // Images carry their placeholder in Tag; the TextBlock property passed here only
            // matters for $v placeholders.
            VisualTreeConfigurator.GetLogicalChildren<Image>(el).Where(l => l.Tag != null && regex.IsMatch(l.Tag.ToString())).
                ToList().ForEach(placeholder => Replace(placeholder, () => placeholder.Tag.ToString(), TextBlock.TextProperty, (object o) =>
                {
                    placeholder.Source = o as ImageSource;
                }));
        }

        private void Replace(FrameworkElement Item, Func<string> GetPlaceholder, DependencyProperty BindingProperty, Action<object> SetNewContent)
        {
            // Called only for strings that already matched the regex, so the groups are present.
            var match = regex.Match(GetPlaceholder());
            string type = match.Groups["type"].Value.ToLowerInvariant();
            string name = match.Groups["name"].Value;

            // type v stands for variable for autoupdating element like current page count, pagenumber etc.
            if (type == "v")
            {
                string varBindingPropertyPath = "";
                object dataContext = null;
                // Unknown variable names leave the element unchanged.
                switch (name)
                {
                    case "PAGE_NUMBER": varBindingPropertyPath = "PageNumber"; dataContext = this._currentPage; break;
                    case "PAGE_COUNT": varBindingPropertyPath = "PageCount"; dataContext = this._doc; break;
                }
                if (!string.IsNullOrWhiteSpace(varBindingPropertyPath))
                {
                    Binding b = new Binding(varBindingPropertyPath);
                    b.Mode = BindingMode.OneWay;
                    Item.SetBinding(BindingProperty, b);
                    // The data context is set on the element itself so the binding path resolves
                    // against the page or document, not an inherited context.
                    Item.DataContext = dataContext;
                }
            }
            // type p stands for parameter replacing a parameter bound via this._reportConfig.AddParam in Report Creation by its value
            if (type == "p")
            {
                //the custom Parameter name is in name, e. g. "agency_name"
                object paramValue = null;
                // Unknown parameter names leave the placeholder text as it is.
                if (_reportConfig.TryGetParam(name, out paramValue))
                {
                    SetNewContent(paramValue);
                }
            }
        }


        /// <summary>
        /// Round-trips through XAML, so event handlers and unserializable state are not carried
        /// over.
        /// </summary>
        private static FrameworkElement CreateCopy(FrameworkElement el)
        {
            using (System.IO.StringReader stringReader = new System.IO.StringReader(FrameworkElementAsXml(el)))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    return System.Windows.Markup.XamlReader.Load(xmlReader) as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Schreibt die aktuell verarbeitete Visualisierung als .xaml-Datei in den angegebenen Debug-Ordner.
        /// </summary>
        /// <param name="el"></param>
        private void DebugWriteToFile(FrameworkElement el)
        {
            string dir = this._reportConfig.DebugOutputDirectory;
            if (!String.IsNullOrEmpty(dir) && System.IO.Path.IsPathRooted(dir))
            {
                if (!System.IO.Directory.Exists(dir))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    catch
                    {
                        //silence is golden
                        return;
                    }
                }
                // The counter makes the file names 1.0.xaml, 1.1.xaml and so on; existing files
                // with the same name are overwritten.
                string fileName = String.Format(System.IO.Path.Combine(dir, "1.{0}.xaml"), this._debugCounter);
                // Writes the whole last page rather than just the passed element.
                string xml = FrameworkElementAsXml(this._doc.Pages.Last().Content);
                System.IO.File.WriteAllText(fileName, xml);
            }
        }
        private static string FrameworkElementAsXml(FrameworkElement el)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Fragment level lets the serializer emit a bare element without a document root.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.OmitXmlDeclaration = true;
            settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
            {
                var serializationManager = new System.Windows.Markup.XamlDesignerSerializationManager(xmlWriter);
                // Expression mode keeps bindings as markup expressions instead of their current
                // values.
                serializationManager.XamlWriterMode = System.Windows.Markup.XamlWriterMode.Expression;
                System.Windows.Markup.XamlWriter.Save(el, serializationManager);
                return sb.ToString();
            }
        }
    }
}
