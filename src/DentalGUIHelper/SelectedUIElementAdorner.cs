using System.Windows;
using System.Windows.Shapes;

namespace DentalGUIHelper;

/// <summary>
/// Marks a selected element with a shape (e.g. a red rectangle) drawn over its bounds. It lets
/// the mouse through to the element.
/// </summary>
public class SelectedUIElementAdorner : AdornerContentPresenter
{
    public SelectedUIElementAdorner(UIElement adornedElement, Shape visual)
        : base(adornedElement, visual)
    {
        IsHitTestVisible = false;
    }
}
