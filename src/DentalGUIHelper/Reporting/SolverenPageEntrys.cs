using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// A source of page content that can be rendered in pieces until HasMoreContent becomes false.
    /// </summary>
    internal abstract class SolverenPageEntry
    {
        public abstract FrameworkElement Render(Size availSize);
        public abstract bool HasMoreContent { get; }
        public abstract bool DockBottomIfLast { get; }
    }
    internal class SolverenPageVisualEntry : SolverenPageEntry 
    {
        private bool _dockBottomIfLast;
        public FrameworkElement Visual { get; private set; }
        public override bool DockBottomIfLast => _dockBottomIfLast;

        public SolverenPageVisualEntry(FrameworkElement visual, bool dockBottomIfLast = false)
        {
            this.Visual = visual;
            this._dockBottomIfLast = dockBottomIfLast;
        }

        /// <summary>
        /// A visual is rendered whole even if taller than the available height; it is never split.
        /// </summary>
        public override bool HasMoreContent => false; //one element yields no more content than itself

        public override FrameworkElement Render(Size availSize)
        {
            // The element is measured into the remaining space, so it can be clipped or squeezed
            // on a nearly full page.
            VisualTreeConfigurator.Walk(this.Visual);

            this.Visual.Measure(availSize);
            this.Visual.Arrange(new Rect(availSize));

            return this.Visual;
        }
    }

    /// <summary>
    /// Renders templated items one per row, stopping at the first item that does not fit and
    /// resuming there on the next call.
    /// </summary>
    internal class SolverenPageCollectionEntry<T> : SolverenPageEntry
    {
        public IList<T> Items { get; set; }
        public DataTemplate Template { get; set; }
        public override bool DockBottomIfLast => false;
        public SolverenPageCollectionEntry(IList<T> items, DataTemplate template)
        {
            this.Items = items;
            this.Template = template;
        }


        #region Helping Members
        private bool _hasMoreContent;
        /// <summary>
        /// Index of the next item to render; it persists across calls, which is what lets one entry
        /// span pages.
        /// </summary>
        private int _index;
        private int _proceeded;
        /// <summary>
        /// Set when a call could not place even its first item, so the next call places it regardless.
        /// </summary>
        private bool _stalled;
        #endregion

        public override FrameworkElement Render(Size availSize)
        {
            List<FrameworkElement> renderedItems = new List<FrameworkElement>();
            if (this.Items != null && this.Items.Any())
            {
                // A finished entry starts from its first item again when a document is created anew.
                if (!this._hasMoreContent)
                    this._index = 0;
                double avilableHeight = availSize.Height;
                while (avilableHeight > 0 && this._index < this.Items.Count) //While availHeigt and there are entry children we iterate
                {
                    ContentControl newChild = new ContentControl();
                    newChild.ContentTemplate = this.Template;
                    newChild.Content = this.Items[this._index];

                    VisualTreeConfigurator.Walk(newChild);
                    // Items are measured at infinite size to get their natural height before
                    // deciding whether they fit.
                    newChild.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); //let´s see how big this thing is
                    newChild.Arrange(new Rect(newChild.DesiredSize));

                    // An item taller than a whole page is placed on its own once a fresh page
                    // also failed to fit it, so page creation always ends.
                    if (newChild.DesiredSize.Height <= avilableHeight || (renderedItems.Count == 0 && _stalled)) //space is available
                    {
                        renderedItems.Add(newChild);
                        avilableHeight -= newChild.DesiredSize.Height;
                        _index++;
                        _stalled = false;
                    }
                    else
                    {
                        if (renderedItems.Count == 0)
                            _stalled = true;
                        newChild = null;
                        avilableHeight = 0;
                    }
                }
                _proceeded += this._index - _proceeded;
                //hat die Auflistung noch nicht angezeigte Objekte, bedeutet dies, dass das Dokument einen Umbruch benötigt
                _hasMoreContent = this._index < this.Items.Count;
            }

            //create wrapper
            DockPanel wrapper = new DockPanel();
            // With LastChildFill off the wrapper's height stays the sum of its items, which the
            // builder subtracts from the page space.
            wrapper.LastChildFill = false; //if we set it true we influcence the size
            wrapper.VerticalAlignment = VerticalAlignment.Top;
            //Add Children one below the other
            foreach (var child in renderedItems)
            {
                wrapper.Children.Add(child);
                DockPanel.SetDock(child, Dock.Top);
            }
            VisualTreeConfigurator.Walk(wrapper);
            wrapper.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); //let´s see how big this thing is
            wrapper.Arrange(new Rect(wrapper.DesiredSize));

            return wrapper;
        }

        public override bool HasMoreContent => this._hasMoreContent;
    }

}
