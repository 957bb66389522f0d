using System.Windows;
using System.Windows.Documents;

namespace DentalGUIHelper;

/// <summary>
/// Adds, finds and removes adorners of an element in the element's adorner layer. Each "Try"
/// gives false where the element has no adorner layer (yet).
/// </summary>
public static class AdornerExtensions
{
    public static bool TryAddAdorner<T>(this UIElement element, T adorner) where T : Adorner
    {
        if (element == null || adorner == null || AdornerLayer.GetAdornerLayer(element) is not { } layer)
            return false;
        layer.Add(adorner);
        return true;
    }

    /// <summary>
    /// Removes every adorner of type T on the element; false where none was there.
    /// </summary>
    public static bool TryRemoveAdorners<T>(this UIElement element) where T : Adorner
    {
        if (element == null || AdornerLayer.GetAdornerLayer(element) is not { } layer)
            return false;

        List<T> adorners = GetAdorners<T>(layer, element);
        if (adorners == null)
            return false;
        foreach (T adorner in adorners)
            layer.Remove(adorner);
        return true;
    }

    /// <summary>
    /// The adorners of type T on the element, or null where there are none.
    /// </summary>
    public static List<T> GetAdorners<T>(this UIElement element) where T : Adorner
    {
        if (element == null || AdornerLayer.GetAdornerLayer(element) is not { } layer)
            return null;
        return GetAdorners<T>(layer, element);
    }

    public static bool ContainsAdorner<T>(AdornerLayer layer, UIElement element) where T : Adorner
    {
        return layer != null && element != null && GetAdorners<T>(layer, element) != null;
    }

    private static List<T> GetAdorners<T>(AdornerLayer layer, UIElement element) where T : Adorner
    {
        List<T> adorners = layer.GetAdorners(element)?.OfType<T>().ToList();
        return adorners is { Count: > 0 } ? adorners : null;
    }
}
