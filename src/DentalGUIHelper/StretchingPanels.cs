/*
 * Two panels that hand out leftover space instead of leaving it at the end. StretchingStackPanel
 * lays children out in one row or column and, when their desired lengths fit, turns the remaining
 * length into equal gaps. StretchingWrapPanel breaks children into lines. It then either widens
 * the items of each full line and stretches the last item of the last line (StretchLast), or turns
 * each line's remaining length into equal gaps (SpaceEqually). Arrangement works from the
 * DesiredSize each child got in the base panel's measure pass, and changing AutoPadding or
 * StretchMode re-runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class StretchingStackPanel : StackPanel
    {
        // Structures
        // -------------------------------------------------------------------
        public static readonly DependencyProperty AutoPaddingProperty = DependencyProperty.Register(nameof(AutoPadding),
            typeof(bool),
            typeof(StretchingStackPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        // Properties
        // -------------------------------------------------------------------
        public bool AutoPadding
        {
            get { return (bool)GetValue(AutoPaddingProperty); }
            set { SetValue(AutoPaddingProperty, value); }
        }

        /// <summary>
        /// Sums the children's desired lengths along Orientation and counts those longer than zero.
        /// If the sum reaches the available length, the plain StackPanel arrangement is used;
        /// otherwise the leftover becomes equal gaps. With AutoPadding there is also a gap before
        /// the first and after the last child; without it those children sit flush with the edges.
        /// Each child is given the panel's full cross-axis size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var uiElementCollection = InternalChildren;
            bool isHorizontal = this.Orientation == Orientation.Horizontal;

            int uiElementCount = uiElementCollection.Count;
            int elementCountToPad = 0;

            double calculatedTotalItemWidth = 0;

            // Calculate total item width (depends on orientation)
            for (int i = 0; i < uiElementCount; i++)
            {
                UIElement child = uiElementCollection[i];

                if (child == null)
                    continue;

                Size dim = child.DesiredSize;

                double itemDim = isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height;

                calculatedTotalItemWidth += itemDim;
                // Only children with a positive length count toward the gaps, matching the second
                // loop, which skips zero-length children without arranging them.
                elementCountToPad += itemDim > 0 ? 1 : 0;
            }

            // No need to calculate or use stretching panel stretching algorithm
            if ((isHorizontal && calculatedTotalItemWidth >= finalSize.Width)
                || (!isHorizontal && calculatedTotalItemWidth >= finalSize.Height))
                return base.ArrangeOverride(finalSize);

            double padding = 0;

            // Example: a length of 300 and three children of 60 leave 120. With AutoPadding there
            // are 4 gaps of 30, giving offsets 30, 120 and 210; without it there are 2 gaps of 60,
            // giving 0, 120 and 240. A single child without AutoPadding gets padding 0 and sits at
            // the start.
            if (AutoPadding)
                padding = ((isHorizontal ? finalSize.Width : finalSize.Height) - calculatedTotalItemWidth) / (elementCountToPad + 1);
            else if (elementCountToPad > 1)
                padding = ((isHorizontal ? finalSize.Width : finalSize.Height) - calculatedTotalItemWidth) / (elementCountToPad - 1);

            // With AutoPadding the first child starts one gap in from the edge.
            double offset = AutoPadding ? padding : 0;

            for (int i = 0; i < uiElementCount; i++)
            {
                UIElement child = uiElementCollection[i];

                if (child == null)
                    continue;

                // Skip rendering invisible elements (stretching paddings are made so that space-before and space-after can be configured.)
                if ((isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height) <= 0)
                    continue;

                Size desiredSize = child.DesiredSize;

                Rect rectangle = new Rect(isHorizontal ? offset : 0,
                                          isHorizontal ? 0 : offset,
                                          isHorizontal ? desiredSize.Width : finalSize.Width,
                                          isHorizontal ? finalSize.Height : desiredSize.Height);

                child.Arrange(rectangle);

                offset += isHorizontal ? (desiredSize.Width + padding) : (child.DesiredSize.Height + padding);
            }

            // Returning finalSize makes the panel claim all the space it was given, even when the
            // children cover less.
            return finalSize;
        }
    }

    public class StretchingWrapPanel : WrapPanel
    {
        public static readonly DependencyProperty AutoPaddingProperty = DependencyProperty.Register(nameof(AutoPadding),
            typeof(bool),
            typeof(StretchingWrapPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// StretchLast is the default mode.
        /// </summary>
        public static readonly DependencyProperty StretchModeProperty =
            DependencyProperty.Register(nameof(StretchMode), typeof(Mode),
                typeof(StretchingWrapPanel), new FrameworkPropertyMetadata(Mode.StretchLast, FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool AutoPadding
        {
            get { return (bool)GetValue(AutoPaddingProperty); }
            set { SetValue(AutoPaddingProperty, value); }
        }

        public Mode StretchMode
        {
            get { return (Mode)GetValue(StretchModeProperty); }
            set { SetValue(StretchModeProperty, value); }
        }

        /// <summary>
        /// Any StretchMode other than StretchLast uses the SpaceEqually arrangement.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (StretchMode == Mode.StretchLast)
                return ArrangeStretchLast(finalSize);

            return ArrangeSpaceEqually(finalSize);
        }

        /// <summary>
        /// Breaks children into lines the way WrapPanel does, using ItemWidth or ItemHeight instead
        /// of the desired size when they are set (not NaN). U is the length along a line and V the
        /// thickness across lines. accumulatedV is where the current line starts, and firstInLine
        /// is its first child index. Each finished line goes to arrangeLine, and the remaining last
        /// line is arranged with lastLine set.
        /// </summary>
        private Size ArrangeStretchLast(Size finalSize)
        {
            int firstInLine = 0;
            double itemWidth = ItemWidth;
            double itemHeight = ItemHeight;
            double accumulatedV = 0;
            double itemU = Orientation == Orientation.Horizontal ? itemWidth : itemHeight;
            UVSize lineSize = new UVSize(Orientation);
            UVSize panelSize = new UVSize(Orientation, finalSize.Width, finalSize.Height);
            bool itemWidthSet = !double.IsNaN(itemWidth);
            bool itemHeightSet = !double.IsNaN(itemHeight);
            // When the line-axis item size is set, arrangeLine gives every item exactly that
            // length instead of stretching it.
            bool itemSizeSet = Orientation == Orientation.Horizontal ? itemWidthSet : itemHeightSet;
            UIElementCollection children = InternalChildren;
            int i = 0;
            for (int count = children.Count; i < count; ++i)
            {
                UIElement child = children[i];

                if (child == null)
                    continue;

                //Flow passes its own constraint to children
                UVSize sz = new UVSize(Orientation, itemWidthSet ? itemWidth : child.DesiredSize.Width, itemHeightSet ? itemHeight : child.DesiredSize.Height);
                // If the very first child is already too long, this branch runs with an empty
                // current line. arrangeLine then returns at once for the empty range, and the
                // child gets a line of its own below.
                if (lineSize.U + sz.U > panelSize.U)
                {
                    arrangeLine(accumulatedV, lineSize.V, firstInLine, i, itemSizeSet, itemU, panelSize.U);

                    accumulatedV += lineSize.V;
                    lineSize = sz;

                    // An item longer than a whole line gets a line of its own, and the next line
                    // starts after it.
                    if (sz.U > panelSize.U)
                    {
                        arrangeLine(accumulatedV, sz.V, i, i + 1, itemSizeSet, itemU, panelSize.U);

                        accumulatedV += sz.V;
                        lineSize = new UVSize(Orientation);
                        firstInLine = i + 1;
                        continue;
                    }

                    firstInLine = i;
                }
                else //continue to accumulate a line
                {
                    lineSize.U += sz.U;
                    lineSize.V = Math.Max(sz.V, lineSize.V);
                }
            }

            //arrange the last line, if any
            if (firstInLine < children.Count)
                arrangeLine(accumulatedV, lineSize.V, firstInLine, children.Count, itemSizeSet, itemU, panelSize.U, true);

            return finalSize;
        }

        /// <summary>
        /// Arranges children from start up to end-1 as one line at cross position v with thickness
        /// lineV. The line's leftover, spaceWidth minus the summed desired lengths, is split
        /// equally and added to each item. The leftover is never negative, so an overlong line
        /// keeps its desired lengths. Example: a line of 300 with items of 80 and 100 leaves 120,
        /// or 60 each, giving widths 140 and 160. On the last line the items keep their desired
        /// length and the final one takes what remains, here 80 and then 220. A set itemU overrides
        /// both.
        /// </summary>
        private void arrangeLine(double v, double lineV, int start, int end, bool useItemU, double itemU, double spaceWidth, bool lastLine = false)
        {
            double u = 0;
            bool isHorizontal = (this.Orientation == System.Windows.Controls.Orientation.Horizontal);
            UIElementCollection children = this.InternalChildren;

            // Determine real items count
            List<UIElement> uiElements = new List<UIElement>();
            double itemSumWidth = 0;

            for (int i = start; i < end; ++i)
            {
                UIElement element = children[i];

                if (element == null)
                    continue;

                uiElements.Add(element);
                itemSumWidth += isHorizontal ? element.DesiredSize.Width : element.DesiredSize.Height;
            }

            // Arranging
            int uiElementCount = uiElements.Count;

            if (uiElementCount == 0)
                return;

            // Calculate the padding width that should be distributed to each element.
            double paddingWidth = Math.Max(0, (spaceWidth - itemSumWidth) / uiElementCount);

            for (int i = 0; i < uiElementCount; i++)
            {
                UIElement child = uiElements[i];
                Size desiredSize = child.DesiredSize;
                UVSize sz = new UVSize(this.Orientation, desiredSize.Width, desiredSize.Height);

                double itemWidthSrc = 0;

                if (useItemU)
                    itemWidthSrc = itemU;
                else if (!lastLine)
                    itemWidthSrc = sz.U + paddingWidth;
                else if (i == uiElementCount - 1)
                    itemWidthSrc = spaceWidth - u;
                else
                    itemWidthSrc = sz.U;

                // Every item spans the full line thickness lineV across the line, so thinner items
                // are stretched to the thickest one.
                child.Arrange(new Rect(isHorizontal ? u : v,
                    isHorizontal ? v : u,
                    isHorizontal ? itemWidthSrc : lineV,
                    isHorizontal ? lineV : itemWidthSrc));

                u += itemWidthSrc;
            }
        }

        #region Structures

        /// <summary>
        /// Maps width and height onto the line axis U and the cross axis V for an orientation. For
        /// Horizontal U is the width and V the height; for Vertical it is the reverse. Example:
        /// Vertical with width 50 and height 20 gives U = 20 and V = 50.
        /// </summary>
        private struct UVSize
        {
            internal UVSize(Orientation orientation, double width, double height)
            {
                U = V = 0d;
                _orientation = orientation;
                Width = width;
                Height = height;
            }

            internal UVSize(Orientation orientation)
            {
                U = V = 0d;
                _orientation = orientation;
            }

            internal double Width
            {
                get { return (_orientation == Orientation.Horizontal ? U : V); }
                set { if (_orientation == Orientation.Horizontal) U = value; else V = value; }
            }

            internal double Height
            {
                get { return (_orientation == Orientation.Horizontal ? V : U); }
                set { if (_orientation == Orientation.Horizontal) V = value; else U = value; }
            }

            internal double U;
            internal double V;
            private Orientation _orientation;
        }

        /// <summary>
        /// One line collected by ArrangeSpaceEqually: its children in order, and a size whose
        /// line-axis part is the sum of their lengths and whose cross-axis part is the thickest
        /// child's thickness.
        /// </summary>
        private class ArrangeLine
        {
            public List<UIElement> elements = new List<UIElement>();
            public Size totalSize = new Size(0, 0);
            public ArrangeLine()
            {
            }
        }

        #endregion Structures

        /// <summary>
        /// Groups children greedily into lines by desired size, starting a new line when the next
        /// child would overflow the available length. A child is always added to an empty line, so
        /// an overlong child gets a line to itself. Each line's leftover length is then split into
        /// equal gaps. The line's children take its thickness across it, and yOffset moves on by
        /// that thickness for the next line.
        /// </summary>
        private Size ArrangeSpaceEqually(Size finalSize)
        {
            // Get Elements
            UIElementCollection uiElementCollection = InternalChildren;
            bool isHorizontal = this.Orientation == Orientation.Horizontal;

            int uiElementCount = uiElementCollection.Count;

            List<ArrangeLine> arrangedLines = new List<ArrangeLine>();

            // Analyze rows
            ArrangeLine arrangedLine = new ArrangeLine();
            for (int i = 0; i < uiElementCount; i++)
            {
                UIElement child = uiElementCollection[i];

                if (child == null)
                    continue;

                Size dim = child.DesiredSize;

                double itemDim = isHorizontal ? dim.Height : dim.Width;

                // Calculate the rows bounds
                if (arrangedLine.elements.Count > 0 && (
                    isHorizontal && arrangedLine.totalSize.Width + dim.Width > finalSize.Width
                    || (!isHorizontal && arrangedLine.totalSize.Height + dim.Height > finalSize.Height)))
                {
                    arrangedLines.Add(arrangedLine);

                    arrangedLine = new ArrangeLine();
                }

                arrangedLine.elements.Add(child);

                if (isHorizontal)
                {
                    arrangedLine.totalSize.Width += child.DesiredSize.Width;
                    arrangedLine.totalSize.Height = Math.Max(arrangedLine.totalSize.Height, child.DesiredSize.Height);
                }
                else
                {
                    arrangedLine.totalSize.Width = Math.Max(arrangedLine.totalSize.Width, child.DesiredSize.Width);
                    arrangedLine.totalSize.Height += child.DesiredSize.Height;
                }
            }

            if (arrangedLine.elements.Count > 0)
                arrangedLines.Add(arrangedLine);

            // Determine offset for paddings etc.
            int arrangedRowsCount = arrangedLines.Count;

            double yOffset = 0;

            for (int ai = 0; ai < arrangedRowsCount; ai++)
            {
                arrangedLine = arrangedLines[ai];
                int elementCountToPad = arrangedLine.elements.Count;
                // visibleCount can be lower than elementCountToPad, which still drives the loop
                // below, so zero-length children are visited there and skipped.
                int visibleCount = arrangedLine.elements.Count(e => (isHorizontal ? e.DesiredSize.Width : e.DesiredSize.Height) > 0);
                double padding = 0;

                // The gap count is count + 1 with AutoPadding and count - 1 without. Only
                // elements with a length count here, as zero-length ones are skipped when
                // arranging.
                if (AutoPadding)
                    padding = ((isHorizontal ? finalSize.Width - arrangedLine.totalSize.Width : finalSize.Height - arrangedLine.totalSize.Height) / (visibleCount + 1));
                else if (visibleCount > 1)
                    padding = ((isHorizontal ? finalSize.Width - arrangedLine.totalSize.Width : finalSize.Height - arrangedLine.totalSize.Height) / (visibleCount - 1));

                double offset = AutoPadding ? padding : 0;

                for (int i = 0; i < elementCountToPad; i++)
                {
                    UIElement child = arrangedLine.elements[i];

                    if (child == null)
                        continue;

                    // Skip rendering invisible elements (stretching paddings are made so that space-before and space-after can be configured.)
                    if ((isHorizontal ? child.DesiredSize.Width : child.DesiredSize.Height) <= 0)
                        continue;

                    Size desiredSize = child.DesiredSize;

                    Rect rectangle = new Rect(isHorizontal ? offset : yOffset,
                                              isHorizontal ? yOffset : offset,
                                              isHorizontal ? desiredSize.Width : arrangedLine.totalSize.Width,
                                              isHorizontal ? arrangedLine.totalSize.Height : desiredSize.Height);

                    child.Arrange(rectangle);

                    offset += isHorizontal ? (desiredSize.Width + padding) : (child.DesiredSize.Height + padding);
                }

                // Update offset
                yOffset += isHorizontal ? arrangedLine.totalSize.Height : arrangedLine.totalSize.Width;
            }

            return finalSize;
        }

        /// <summary>
        /// Chooses between ArrangeStretchLast and ArrangeSpaceEqually in ArrangeOverride.
        /// </summary>
        public enum Mode
        {
            StretchLast,
            SpaceEqually,
        }
    }
}
