/*
 * Lays out children like a DockPanel, except that the last child whose Visibility is Visible takes
 * the remaining space, rather than simply the last child. Children are placed in order, each
 * docked child taking its desired width or height from the current remaining rectangle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class DockPanelVisibilityAware : DockPanel
    {
        /// <summary>
        /// LastChildFill is never read, so the chosen fill element gets the remaining rectangle in
        /// every case; Hidden children still keep their desired size, while Collapsed ones measure
        /// to zero and take no space.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var children = InternalChildren;
            int totalChildrenCount = children.Count;
            UIElement fillElement
                = children.Cast<UIElement>().LastOrDefault(e => e != null && e.Visibility == Visibility.Visible);
            double accumulatedLeft = 0.0;
            double accumulatedTop = 0.0;
            double accumulatedRight = 0.0;
            double accumulatedBottom = 0.0;
            for (int i = 0; i < totalChildrenCount; i++)
            {
                UIElement element = children[i];
                if (element != null)
                {
                    Size desiredSize = element.DesiredSize;
                    // Starts as the whole rectangle left over by earlier children, clamped at
                    // zero; for example, with a width of 200 and a 50-wide Left child already
                    // placed, this child gets X=50 and Width=150.
                    Rect layoutSlotRect = new(accumulatedLeft,
                        accumulatedTop,
                        Math.Max(0.0, arrangeSize.Width - (accumulatedLeft + accumulatedRight)),
                        Math.Max(0.0, arrangeSize.Height - (accumulatedTop + accumulatedBottom)));
                    // The fill element keeps the full remaining slot; children after it still dock
                    // against the same edges.
                    if (element != fillElement)
                    {
                        switch (GetDock(element))
                        {
                            case Dock.Left:
                                accumulatedLeft += desiredSize.Width;
                                layoutSlotRect.Width = desiredSize.Width;
                                break;
                            case Dock.Right:
                                accumulatedRight += desiredSize.Width;
                                // Right-docked children are placed back from the right edge: a
                                // width of 200 and accumulated right widths of 30 give X=170.
                                layoutSlotRect.X = Math.Max(0.0, arrangeSize.Width - accumulatedRight);
                                layoutSlotRect.Width = desiredSize.Width;
                                break;
                            case Dock.Top:
                                accumulatedTop += desiredSize.Height;
                                layoutSlotRect.Height = desiredSize.Height;
                                break;
                            case Dock.Bottom:
                                accumulatedBottom += desiredSize.Height;
                                layoutSlotRect.Y = Math.Max(0.0, arrangeSize.Height - accumulatedBottom);
                                layoutSlotRect.Height = desiredSize.Height;
                                break;
                        }
                    }
                    element.Arrange(layoutSlotRect);
                }
            }
            return arrangeSize;
        }
    }
}
