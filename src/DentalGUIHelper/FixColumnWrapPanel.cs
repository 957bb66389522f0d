/*
 * Lays children out in rows of a fixed number of columns (Columns, default 2), left to right. Each
 * child gets its natural size and each row is as tall as its tallest child. MeasureOverride and
 * ArrangeOverride walk the children in the same way, so the size reported matches the placement.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper;

public class FixColumnWrapPanel : WrapPanel
{
    #region Properties

    public int Columns
    {
        get
        {
            return (int)GetValue(ColumnsProperty);
        }
        set
        {
            SetValue(ColumnsProperty, value);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Places each child at its desired size. Positions come from the running row offsets, not from
    /// finalSize, which is returned unchanged.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        Point point = new();
        double rowHeight = new();

        for (int i = 0; i < Children.Count; i++)
        {
            UIElement child = Children[i];

            // A new row begins at every index that is a multiple of Columns, except index 0. The
            // new row's top is the previous top plus that row's height.
            if (i % Columns == 0 && i != 0)
            {
                point = new Point(0, point.Y + rowHeight);
                rowHeight = 0;
            }

            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);

            Rect newRect = new(point, child.DesiredSize);
            child.Arrange(newRect);
            point.Offset(child.DesiredSize.Width, 0);
        }

        return finalSize;
    }

    /// <summary>
    /// Returns the widest row's summed widths and the summed row heights. Example: Columns 2, with
    /// children of sizes 10x20, 15x30 and 40x10, gives rows 25 wide/30 high and 40 wide/10 high, so
    /// the result is 40x40.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        Point point = new();
        double rowHeight = new(), actualWidth = 0, rowWidth = 0;

        for (int i = 0; i < Children.Count; i++)
        {
            UIElement child = Children[i];
            // Infinite space makes each child report its natural size, so the layout never wraps
            // or shrinks a child.
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (i % Columns == 0 && i != 0)
            {
                point = new Point(0, point.Y + rowHeight);
                rowHeight = 0;
                actualWidth = Math.Max(actualWidth, rowWidth);
                rowWidth = 0;
            }

            rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);

            Rect newRect = new(point, child.DesiredSize);

            child.Arrange(newRect);
            point.Offset(child.DesiredSize.Width, 0);
            rowWidth += child.DesiredSize.Width;
        }

        actualWidth = Math.Max(actualWidth, rowWidth);
        // With no children, the result comes from the base WrapPanel measure.
        return Children.Count == 0 ? base.MeasureOverride(availableSize) : new Size(actualWidth, point.Y + rowHeight);
    }

    #endregion

    #region Dependency Properties

    public static readonly DependencyProperty ColumnsProperty =
    DependencyProperty.Register("Columns", typeof(int), typeof(FixColumnWrapPanel), new UIPropertyMetadata(2));

    #endregion
}
