/*
 * Hosts at most one FrameworkElement as the adorner's only visual child and measures the adorner
 * to that child's desired size. The child is placed inside the adorned element according to the
 * adorner's own HorizontalAlignment and VerticalAlignment.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public class ControlAdorner : Adorner
    {
        private FrameworkElement _child;

        public ControlAdorner(UIElement adornedElement) : base(adornedElement) { }

        protected override int VisualChildrenCount
        {
            get { return (_child != null ? 1 : 0); }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _child;
        }

        /// <summary>
        /// The setter detaches the previous child from the visual tree before attaching the new
        /// one; null leaves the adorner empty, and VisualChildrenCount then reports zero.
        /// </summary>
        public FrameworkElement Child
        {
            get { return _child; }
            set
            {
                if (_child != null)
                {
                    RemoveVisualChild(_child);
                }

                _child = value;

                if (_child != null)
                {
                    AddVisualChild(_child);
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_child == null)
            {
                return new Size(0, 0);
            }

            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_child == null)
            {
                return new Size(0, 0);
            }

            double x = 0;
            double y = 0;

            // Left, Top and Stretch keep the offset at 0; other alignments are measured against
            // the adorned element's ActualWidth and ActualHeight.
            if (AdornedElement is FrameworkElement frameworkElement)
            {
                switch (HorizontalAlignment)
                {
                    case HorizontalAlignment.Center:
                        // Example: an adorned width of 100, an adorner ActualWidth of 40 and no
                        // margin give x = 50 − 20 = 30; Right alignment would give 60.
                        x = (frameworkElement.ActualWidth * 0.5) - (ActualWidth * 0.5) - Margin.Right;
                        break;
                    case HorizontalAlignment.Right:
                        x = frameworkElement.ActualWidth - ActualWidth - Margin.Left - Margin.Right;
                        break;
                }

                switch (VerticalAlignment)
                {
                    case VerticalAlignment.Center:
                        y = (frameworkElement.ActualHeight * 0.5) - (ActualHeight * 0.5) - Margin.Bottom;
                        break;
                    case VerticalAlignment.Bottom:
                        y = frameworkElement.ActualHeight - ActualHeight - Margin.Top - Margin.Bottom;
                        break;
                }
            }

            // The child gets the full finalSize at the computed offset, and the adorner reports
            // the child's actual size back.
            _child.Arrange(new Rect(new Point(x, y), finalSize));

            return new Size(_child.ActualWidth, _child.ActualHeight);
        }
    }
}
