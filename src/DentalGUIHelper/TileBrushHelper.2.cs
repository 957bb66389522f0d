/*
 * Keeps a TileBrush's Viewport equal to the actual size of a chosen FrameworkElement, in absolute
 * units. Setting ViewportSizeSource on a brush adds the brush to a private list stored on the
 * source element and subscribes that element's SizeChanged. Each size change then sets the
 * Viewport of every listed brush. Moving a brush to another source removes it from the old
 * element's list, and the old element is unsubscribed once its list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper;

public class TileBrushHelper : DependencyObject
{
    /// <summary>
    /// Private per-element list of brushes; it is the shared state through which the size handler
    /// finds the brushes it has to update.
    /// </summary>
    private static readonly DependencyProperty ViewportSizeTargetsProperty = DependencyProperty.RegisterAttached(
        "ViewportSizeTargets", typeof(List<TileBrush>), typeof(TileBrushHelper)
    );

    public static readonly DependencyProperty ViewportSizeSourceProperty = DependencyProperty.RegisterAttached(
        "ViewportSizeSource", typeof(FrameworkElement), typeof(TileBrushHelper),
        new PropertyMetadata
        {
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                // Set ViewportChangeEvent
                if (obj is not TileBrush brush)
                    return;

                FrameworkElement oldViewportSource = changeEvent.OldValue as FrameworkElement;
                FrameworkElement newViewportSource = changeEvent.NewValue as FrameworkElement;

                // Setting the same source again leaves the lists and subscriptions unchanged.
                if (oldViewportSource == newViewportSource)
                    return;

                // Absolute units make the Viewport values device-independent pixels rather than
                // fractions of the painted area.
                brush.ViewportUnits = BrushMappingMode.Absolute;

                // Remove old viewport listeners
                if (oldViewportSource != null)
                {
                    List<TileBrush> oldListeners = GetViewportSizeTargets(oldViewportSource);
                    if (oldListeners != null)
                    {
                        oldListeners.Remove(brush);
                        SetViewportSizeTargets(oldViewportSource, oldListeners);
                    }

                    // The handler is detached only once no brush remains attached to the old
                    // element.
                    if (oldListeners == null || oldListeners.Count == 0)
                        oldViewportSource.SizeChanged -= ViewportSizeSource_SizeChanged;
                }

                // Append new viewport listeners
                if (newViewportSource != null)
                {
                    List<TileBrush> listeners = GetViewportSizeTargets(newViewportSource);
                    if (listeners == null)
                        listeners = new List<TileBrush>();

                    listeners.Add(brush);
                    SetViewportSizeTargets(newViewportSource, listeners);

                    // Removing before adding keeps a single subscription per element however many
                    // brushes share it, so each size change runs the update loop once.
                    newViewportSource.SizeChanged -= ViewportSizeSource_SizeChanged;
                    newViewportSource.SizeChanged += ViewportSizeSource_SizeChanged;
                }
            }
        }
    );

    private static List<TileBrush> GetViewportSizeTargets(DependencyObject obj)
    {
        return (List<TileBrush>)obj.GetValue(ViewportSizeTargetsProperty);
    }

    private static void SetViewportSizeTargets(DependencyObject obj, List<TileBrush> value)
    {
        obj.SetValue(ViewportSizeTargetsProperty, value);
    }

    public static FrameworkElement GetViewportSizeSource(DependencyObject obj)
    {
        return (FrameworkElement)obj.GetValue(ViewportSizeSourceProperty);
    }

    public static void SetViewportSizeSource(DependencyObject obj, FrameworkElement value)
    {
        obj.SetValue(ViewportSizeSourceProperty, value);
    }

    private static void ViewportSizeSource_SizeChanged(object obj, SizeChangedEventArgs e)
    {
        if (obj is not FrameworkElement frameworkElement)
            return;

        List<TileBrush> brushes = GetViewportSizeTargets(frameworkElement);

        if (brushes == null || brushes.Count <= 0)
            return;

        // Every brush gets the element's current actual size at origin 0,0. A newly attached brush
        // is not updated until the element's next size change.
        foreach (TileBrush brush in brushes)
            brush.Viewport = new Rect(0, 0, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
    }
}
