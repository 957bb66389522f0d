/*
 * Wraps children into lines like WrapPanel, then stretches or spaces each line so it fills the
 * panel's length. StretchMode picks the arrange path. StretchLast, the default, widens the items
 * of each full line by an equal share of the free length and lets the last item of the final line
 * take whatever remains. SpaceEqually keeps item sizes and turns the free length into equal gaps
 * on every line. Only arrange is overridden, so measuring is left to WrapPanel. UVSize expresses
 * sizes as U along the flow and V across it, so one code path serves both orientations.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class StretchingWrapPanel : WrapPanel
    {
        /// <summary>
        /// Read only by the SpaceEqually path, where it adds gaps before the first and after the
        /// last item of every line.
        /// </summary>
        static public readonly DependencyProperty AutoPaddingProperty =
            DependencyProperty.Register(
                nameof(AutoPadding),
                typeof(bool),
                typeof(StretchingWrapPanel),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool AutoPadding
        {
            get => (bool)GetValue(AutoPaddingProperty);
            set => SetValue(AutoPaddingProperty, value);
        }

        /// <summary>
        /// Both properties affect arrange only, so switching mode re-arranges without re-measuring.
        /// </summary>
        static public readonly DependencyProperty StretchModeProperty =
            DependencyProperty.Register(
                nameof(StretchMode),
                typeof(Mode),
                typeof(StretchingWrapPanel),
                new FrameworkPropertyMetadata(
                    Mode.StretchLast,
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public Mode StretchMode
        {
            get => (Mode)GetValue(StretchModeProperty);
            set => SetValue(StretchModeProperty, value);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (StretchMode == Mode.StretchLast)
            {
                return ArrangeStretchLast(finalSize);
            }

            return ArrangeSpaceEqually(finalSize);
        }

        /// <summary>
        /// Collects children into a line until the next one would overflow the panel length, then
        /// arranges that line and starts a new one at the accumulated cross offset curV. The line
        /// still open at the end is arranged as the last line.
        /// </summary>
        private Size ArrangeStretchLast(Size finalSize)
        {
            int firstInLine = 0;
            double itemWidth = this.ItemWidth;
            double itemHeight = this.ItemHeight;
            double curV = 0.0;
            // Whichever of ItemWidth or ItemHeight runs along the flow gives a fixed item length,
            // used only when it is not NaN (useItemU).
            double itemU = Orientation == Orientation.Horizontal ? itemWidth : itemHeight;
            UVSize lineSize = new UVSize(Orientation);
            double panelWidth = finalSize.Width;
            double panelHeight = finalSize.Height;

            UVSize panelSize = new UVSize(Orientation, panelWidth, panelHeight);
            bool hasWidth = !Double.IsNaN(itemWidth);
            bool hasHeight = !Double.IsNaN(itemHeight);
            bool useItemU = Orientation == Orientation.Horizontal ? hasWidth : hasHeight;
            UIElementCollection children = this.InternalChildren;

            for (int i = 0, count = children.Count; i < count; ++i)
            {
                UIElement child = children[i];
                if (child == null) continue;

                // Flow the next child element to the next line
                UVSize sz = new UVSize(Orientation, hasWidth ? itemWidth : child.DesiredSize.Width, hasHeight ? itemHeight : child.DesiredSize.Height);
                // On the first child lineSize.U is 0, so an oversized first child calls
                // arrangeLine with an empty range. That call returns at once, and curV stays put
                // because lineSize.V is 0.
                if (lineSize.U + sz.U > panelSize.U)
                {
                    arrangeLine(curV, lineSize.V, firstInLine, i, useItemU, itemU, panelSize.U);
                    curV += lineSize.V;
                    lineSize = sz;
                    // A child longer than the panel gets a line to itself, and the next line
                    // begins after it.
                    if (sz.U > panelSize.U)
                    {
                        arrangeLine(curV, sz.V, i, i + 1, useItemU, itemU, panelSize.U);
                        curV += sz.V;
                        lineSize = new UVSize(Orientation);
                        firstInLine = i + 1;
                        continue;
                    }
                    // Otherwise the child opens the new line, whose size was already set to sz.
                    firstInLine = i;
                }
                else
                {
                    lineSize.U += sz.U;
                    lineSize.V = Math.Max(sz.V, lineSize.V);
                }
            }

            // firstInLine equals Count only when the last child was placed alone as oversized,
            // leaving no open line.
            if (firstInLine < children.Count)
            {
                // lastLine=true makes arrangeLine keep natural lengths and let the final item fill
                // the rest.
                arrangeLine(curV, lineSize.V, firstInLine, children.Count, useItemU, itemU, panelSize.U, true);
            }

            return finalSize;
        }

        /// <summary>
        /// Places children start to end - 1 (skipping nulls) on one line at offset v, with
        /// thickness lineV. The free space is measured against spaceWidth using the children's
        /// lengths along the flow.
        /// </summary>
        private void arrangeLine(double v, double lineV, int start, int end, bool useItemU, double itemU, double spaceWidth, bool lastLine = false)
        {
            double pos = 0;
            bool isHorizontal = this.Orientation == System.Windows.Controls.Orientation.Horizontal;
            UIElementCollection children = this.InternalChildren;
            List<UIElement> elements = new List<UIElement>();
            var totalWidth = 0.0;

            for (int i = start; i < end; ++i)
            {
                UIElement child = children[i];
                if (child != null)
                {
                    elements.Add(child);
                    totalWidth += isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                }
            }

            var length = elements.Count;
            if (length == 0)
            {
                return;
            }

            // Free length is shared equally: spaceWidth 300 with items 80 and 100 leaves 120, so
            // each grows by 60 to 140 and 160 and the line ends at 300. Clamping at 0 keeps an
            // overfull line from shrinking its items.
            var spacePerElement = Math.Max(0,((spaceWidth - totalWidth) / length));

            for (int i = 0; i < length; ++i)
            {
                UIElement child = elements[i];
                UVSize sz = new UVSize(Orientation, child.DesiredSize.Width, child.DesiredSize.Height);
                double u = 0;
                // A fixed item length overrides both stretching rules.
                if (useItemU)
                {
                    u = itemU;
                }
                else
                {
                    if (!lastLine)
                    {
                        u = sz.U + spacePerElement;
                    }
                    else
                    {
                        // On the last line the final item gets spaceWidth minus the length already
                        // used; with items 80 and 100 in 300, the lengths become 80 and 220.
                        if (i == length - 1)
                        {
                            u = spaceWidth - pos;
                        }
                        else
                        {
                            u = sz.U;
                        }
                    }
                }
                // Across the flow every item takes the full line thickness lineV.
                child.Arrange(new System.Windows.Rect(isHorizontal ? pos : v,
                                                       isHorizontal ? v : pos,
                                                       isHorizontal ? u : lineV,
                                                       isHorizontal ? lineV : u));
                pos += u;
            }
        }

        /// <summary>
        /// Splits the children into lines first, then arranges each line with equal gaps and stacks
        /// the lines one after another across the flow.
        /// </summary>
        private Size ArrangeSpaceEqually(System.Windows.Size finalSize)
        {
            var children = InternalChildren;
            var isHorizontal = Orientation == Orientation.Horizontal;

            int count = children.Count;
            List<ArrangeLine> arrangeLines = new List<ArrangeLine>();
            ArrangeLine arrangeLine = new ArrangeLine();
            for (int i = 0; i < count; i++)
            {
                UIElement child = children[i];
                if (child == null)
                    continue;

                Size desiredSize = child.DesiredSize;

                // A line always accepts its first child, so a child longer than the panel ends up
                // alone on its own line.
                if (arrangeLine.elements.Count > 0)
                {
                    if ((isHorizontal && arrangeLine.totalSize.Width + desiredSize.Width > finalSize.Width) ||
                        (!isHorizontal && arrangeLine.totalSize.Height + desiredSize.Height > finalSize.Height))
                    {
                        arrangeLines.Add(arrangeLine);
                        arrangeLine = new ArrangeLine();
                    }
                }

                arrangeLine.elements.Add(child);
                // Along the flow totalSize sums the lengths; across it keeps the largest, which
                // becomes the line's thickness.
                arrangeLine.totalSize.Width = isHorizontal ? arrangeLine.totalSize.Width + child.DesiredSize.Width :
                    Math.Max(arrangeLine.totalSize.Width, child.DesiredSize.Width);
                arrangeLine.totalSize.Height = isHorizontal ? Math.Max(arrangeLine.totalSize.Height, child.DesiredSize.Height) :
                    arrangeLine.totalSize.Height + child.DesiredSize.Height;
            }

            if (arrangeLine.elements.Count > 0)
            {
                arrangeLines.Add(arrangeLine);
            }

            var lineCount = arrangeLines.Count;
            double offsetDual = 0;
            for (int j = 0; j < lineCount; j++)
            {
                arrangeLine = arrangeLines[j];
                int arrangeCount = arrangeLine.elements.Count;
                // Zero-length items are left out of the gap count and are not arranged below.
                int visibleCount = arrangeLine.elements.FindAll(e => (isHorizontal ? e.DesiredSize.Width : e.DesiredSize.Height) > 0d).Count;
                double totalPadding = 0;
                // Example, 300 wide with items 60 and 90 (150 free): AutoPadding gives gaps of 50
                // with starts at 50 and 160. Without it the single gap is 150, with starts at 0
                // and 210.
                if (AutoPadding)
                {
                    totalPadding = (isHorizontal ? finalSize.Width - arrangeLine.totalSize.Width :
                        finalSize.Height - arrangeLine.totalSize.Height) / (visibleCount + 1);
                }
                else
                {
                    if (visibleCount > 1)
                    {
                        totalPadding = (isHorizontal ? finalSize.Width - arrangeLine.totalSize.Width :
                            finalSize.Height - arrangeLine.totalSize.Height) / (visibleCount - 1);
                    }
                }

                double offset = AutoPadding ? totalPadding : 0;
                for (int i = 0; i < arrangeCount; i++)
                {
                    UIElement child = arrangeLine.elements[i];
                    if (child == null)
                        continue;

                    if ((isHorizontal && child.DesiredSize.Width <= 0d) ||
                        (!isHorizontal && child.DesiredSize.Height <= 0d))
                    {
                        continue;
                    }

                    var childSize = child.DesiredSize;
                    // Items are stretched across the flow to the line's thickness and placed at
                    // offsetDual, the sum of the earlier lines' thicknesses.
                    var rect = new Rect(
                        isHorizontal ? offset : offsetDual,
                        isHorizontal ? offsetDual : offset,
                        isHorizontal ? childSize.Width : arrangeLine.totalSize.Width,
                        isHorizontal ? arrangeLine.totalSize.Height : childSize.Height);
                    child.Arrange(rect);

                    offset += isHorizontal ? childSize.Width + totalPadding : child.DesiredSize.Height + totalPadding;
                }

                offsetDual += isHorizontal ? arrangeLine.totalSize.Height : arrangeLine.totalSize.Width;
            }

            return finalSize;
        }

        /// <summary>
        /// Selects which arrange algorithm StretchingWrapPanel runs.
        /// </summary>
        public enum Mode
        {
            StretchLast,
            SpaceEqually,
        }

        /// <summary>
        /// Size whose U is the length along the flow and V the length across it. Width and Height
        /// map onto U and V by orientation, so for Vertical, Width sets V and Height sets U.
        /// </summary>
        struct UVSize
        {
            internal UVSize(Orientation orientation, double width, double height)
            {
                // U, V and _orientation must be assigned before the Width and Height setters run.
                // Those setters read _orientation, and C# requires all of a struct's fields to be
                // assigned before its members are used.
                U = V = 0.0;
                this._orientation = orientation;
                this.Width = width;
                this.Height = height;
            }

            internal UVSize(Orientation orientation)
            {
                U = V = 0.0;
                this._orientation = orientation;
            }

            internal double Width
            {
                get { return (_orientation == System.Windows.Controls.Orientation.Horizontal ? U : V); }
                set { if (_orientation == System.Windows.Controls.Orientation.Horizontal) U = value; else V = value; }
            }
            internal double Height
            {
                get { return (_orientation == System.Windows.Controls.Orientation.Horizontal ? V : U); }
                set { if (_orientation == System.Windows.Controls.Orientation.Horizontal) V = value; else U = value; }
            }

            internal double U;
            internal double V;
            private Orientation _orientation;
        }

        /// <summary>
        /// Per-line accumulator for SpaceEqually: the line's children, plus totalSize with the flow
        /// length summed and the cross length kept at its maximum.
        /// </summary>
        class ArrangeLine
        {
            public List<UIElement> elements = new List<UIElement>();
            public Size totalSize = new Size(0, 0);
        }
    }
}
