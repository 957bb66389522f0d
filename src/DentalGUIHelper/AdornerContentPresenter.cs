using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// An adorner that shows any element over the adorned element, laid out in the adorned
/// element's bounds. Add it to an adorner layer yourself, or use Show and Hide.
/// </summary>
public class AdornerContentPresenter : Adorner
{
    private readonly UIElement _content;
    private AdornerLayer _layer;

    public AdornerContentPresenter(UIElement adornedElement, UIElement content)
        : base(adornedElement)
    {
        _content = content;
        AddVisualChild(content);
        AddLogicalChild(content);
    }

    public UIElement Content => _content;

    protected override int VisualChildrenCount => _content == null ? 0 : 1;

    protected override Visual GetVisualChild(int index)
    {
        if (index != 0 || _content == null)
            throw new ArgumentOutOfRangeException(nameof(index));
        return _content;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        Size size = AdornedElement.RenderSize;
        _content?.Measure(size);
        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _content?.Arrange(new Rect(finalSize));
        return finalSize;
    }

    /// <summary>
    /// Adds the adorner to the adorned element's adorner layer; false where it has none.
    /// </summary>
    public bool Show()
    {
        if (_layer != null)
            return true;
        _layer = AdornerLayer.GetAdornerLayer(AdornedElement);
        _layer?.Add(this);
        return _layer != null;
    }

    public void Hide()
    {
        _layer?.Remove(this);
        _layer = null;
    }
}
