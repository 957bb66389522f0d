/*
 * Lays out children in rows holding a fixed number of items each, given by Columns (default 2).
 * Each child is placed at its own desired size, left to right, and a new row starts after every
 * Columns children, below the tallest child of the previous row. MeasureOverride measures each
 * child without limits and reports the widest row and the sum of the row heights; ArrangeOverride
 * repeats the same placement.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class FixColumnWrapPanel : WrapPanel
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns), typeof(int), typeof(FixColumnWrapPanel), new UIPropertyMetadata(2));


        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Point currentLocation = default(Point);
            var currentHeight = 0d;
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];

                // Columns must be at least 1 because it is used as a divisor. With a value of 3,
                // new rows start at children 3, 6, 9 and so on.
                if (i % Columns == 0 && i != 0)
                {
                    currentLocation = new Point(0, currentLocation.Y + currentHeight);
                    currentHeight = 0;
                }

                // The row height is the tallest child so far in the row, so the next row starts
                // below it.
                currentHeight = System.Math.Max(currentHeight, child.DesiredSize.Height);

                var rect = new Rect(currentLocation, child.DesiredSize);
                child.Arrange(rect);
                currentLocation.Offset(child.DesiredSize.Width, 0);
            }
            // The panel takes the whole final size, whatever the rows actually use.
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var currentLocation = default(Point);
            var currentHeight = 0d;
            var maxWidth = 0d;
            var currentWidth = 0d;

            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];

                // Infinite space lets each child report its natural size, which sets both its
                // horizontal position and the row height.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                if (i % Columns == 0 && i != 0)
                {
                    currentLocation = new Point(0, currentLocation.Y + currentHeight);
                    currentHeight = 0;
                    maxWidth = System.Math.Max(maxWidth, currentWidth);
                    currentWidth = 0;
                }

                currentHeight = System.Math.Max(currentHeight, child.DesiredSize.Height);
                var rect = new Rect(currentLocation, child.DesiredSize);

                child.Arrange(rect);
                currentLocation.Offset(child.DesiredSize.Width, 0);

                currentWidth += child.DesiredSize.Width;
            }
            maxWidth = System.Math.Max(maxWidth, currentWidth);
            // The base result is used only when there are no children, so the base call never
            // measures the children again with the available size.
            if (Children.Count == 0)
            {
                var result = base.MeasureOverride(availableSize);
                return result;
            }

            // Example: with Columns 2 and child sizes 50x20, 60x30 and 40x10, the rows are 110
            // wide by 30 high and 40 wide by 10 high, so the panel asks for 110 by 40.
            return new Size(maxWidth, currentLocation.Y + currentHeight);
        }
    }
}
