/*
 * Arranges children in a single row or column and spreads any leftover space between them instead
 * of packing them at the start. It first sums the children's desired lengths along the
 * orientation. If that sum fills or exceeds the available length, it hands arranging back to
 * StackPanel; otherwise it divides the free length into equal gaps. With AutoPadding there are
 * also gaps before the first and after the last child; without it, gaps go only between children.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class StretchingStackPanel : StackPanel
    {
        /// <summary>
        /// Changing it only re-runs arrange, since gap sizes do not affect measuring.
        /// </summary>
        static public readonly DependencyProperty AutoPaddingProperty =
            DependencyProperty.Register(
                nameof(AutoPadding),
                typeof(bool),
                typeof(StretchingStackPanel),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool AutoPadding
        {
            get => (bool)GetValue(AutoPaddingProperty);
            set => SetValue(AutoPaddingProperty, value);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = InternalChildren;
            var isHorizontal = Orientation == Orientation.Horizontal;

            int count = children.Count;
            int visibleCount = 0;
            double arrangeSize = 0d;
            double visibleSize;
            double padding;
            double offset;

            for (int i = 0; i < count; i++)
            {
                UIElement child = children[i];
                if (child == null)
                    continue;

                Size desiredSize = child.DesiredSize;
                double desiredLength = isHorizontal ? desiredSize.Width : desiredSize.Height;
                arrangeSize += desiredLength;
                // Only children with a positive length count towards the gaps; zero-length ones
                // are skipped again below and get no Arrange call.
                visibleCount += desiredLength > 0 ? 1 : 0;
            }

            if ((isHorizontal && arrangeSize >= finalSize.Width) ||
               (!isHorizontal && arrangeSize >= finalSize.Height))
            {
                return base.ArrangeOverride(finalSize);
            }

            visibleSize = isHorizontal ? finalSize.Width : finalSize.Height;
            padding = 0d;
            // Example, 300 wide with three 50-wide children (150 free): with AutoPadding the gap
            // is 150/4 = 37.5 and children start at 37.5, 125 and 212.5. Without it the gap is
            // 150/2 = 75 and they start at 0, 125 and 250.
            if (AutoPadding)
            {
                padding = (visibleSize - arrangeSize) / (visibleCount + 1);
            }
            else
            {
                // With a single visible child there is nothing to place between, so the gap stays
                // 0 and the child sits at the start.
                if (visibleCount > 1)
                {
                    padding = (visibleSize - arrangeSize) / (visibleCount - 1);
                }
            }

            offset = AutoPadding ? padding : 0d;
            for (int i = 0; i < count; i++)
            {
                UIElement child = children[i];
                if (child == null)
                    continue;

                if ((isHorizontal && child.DesiredSize.Width <= 0d) ||
                   (!isHorizontal && child.DesiredSize.Height <= 0d))
                {
                    continue;
                }

                var childSize = child.DesiredSize;
                // Across the orientation each child is stretched to the panel's full size.
                var rect = new Rect(
                    isHorizontal ? offset : 0,
                    isHorizontal ? 0 : offset,
                    isHorizontal ? childSize.Width : finalSize.Width,
                    isHorizontal ? finalSize.Height : childSize.Height);
                child.Arrange(rect);

                offset += isHorizontal ? childSize.Width + padding : child.DesiredSize.Height + padding;
            }

            return finalSize;
        }
    }
}
