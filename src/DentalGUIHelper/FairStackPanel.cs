using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper;

/// <summary>
/// Lays children out left to right, sharing the width in proportion to their preferred widths.
/// </summary>
public class FairStackPanel : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        // measure preferred size for each element
        var total = 0.0;
        foreach (var element in Children.Cast<UIElement>())
        {
            element.Measure(availableSize);
            total += element.DesiredSize.Width;
        }

        // calculate length change factor from total desired length
        var factor = total > 0 ? availableSize.Width / total : 1.0;

        // measure again with scaled length
        var height = 0.0;
        // With 150 available and preferred widths 100 and 200, the factor is 0.5, so the children
        // are measured at 50 and 100.
        foreach (var element in Children.Cast<UIElement>())
        {
            // An unlimited width is passed on as it is, because 0 * infinity would be NaN, which Measure rejects.
            element.Measure(new Size(double.IsInfinity(availableSize.Width) ? availableSize.Width : element.DesiredSize.Width * factor, availableSize.Height));
            height = Math.Max(height, element.DesiredSize.Height);
        }
        // return measured size
        return new Size(double.IsInfinity(availableSize.Width)
            ? total
            : HorizontalAlignment != HorizontalAlignment.Stretch
                ? Math.Min(total, availableSize.Width)
                : availableSize.Width, height);
    }

    protected override Size ArrangeOverride(Size availableSize)
    {
        var position = new Point(0, 0);
        foreach (var element in Children.Cast<UIElement>())
        {
            // Every child but the last takes its desired width and the last fills the rest. At
            // width 400 with desired widths 50 and 100, the last child gets 350.
            var w = element == Children[Children.Count - 1]
                ? availableSize.Width - position.X
                : element.DesiredSize.Width;
            element.Arrange(new Rect(position, new Size(w, element.DesiredSize.Height)));
            position.X += w;
        }
        return availableSize;
    }
}
