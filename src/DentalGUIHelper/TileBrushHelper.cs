/*
 * Keeps the tiles of one or more TileBrushes sized to a chosen FrameworkElement. Attaching
 * ViewportSizeSource to a brush switches it to absolute viewport units and records the brush in a
 * list stored on the element itself. A single SizeChanged handler per element can then update
 * every brush that points at it. Moving a brush to another element takes it off the old list and
 * unhooks the old element once that list is empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper;

public class TileBrushHelper : DependencyObject
{
    public static readonly DependencyProperty ViewportSizeSourceProperty =
        DependencyProperty.RegisterAttached("ViewportSizeSource", typeof(FrameworkElement),
                                            typeof(TileBrushHelper),
                                            new PropertyMetadata
                                            {
                                                PropertyChangedCallback = (obj, changeEvent) =>
                                                {
                                                    if (obj is not TileBrush brushObj)
                                                        return;

                                                    var oldElement = changeEvent.OldValue as FrameworkElement;
                                                    var newElement = changeEvent.NewValue as FrameworkElement;
                                                    // Reassigning the same element would otherwise add
                                                    // the brush to that element's list a second time.
                                                    if (oldElement == newElement)
                                                        return;

                                                    // In absolute units the Viewport rectangle is
                                                    // measured in device-independent pixels, so the size
                                                    // copied from the element becomes the tile size
                                                    // directly.
                                                    brushObj.ViewportUnits = BrushMappingMode.Absolute;
                                                    SizeChangedEventHandler? handler = ViewportSizeSource_SizeChanged;
                                                    if (oldElement != null)
                                                    {
                                                        List<TileBrush> targets = GetViewportSizeTargets(oldElement);
                                                        if (targets != null)
                                                        {
                                                            targets.Remove(brushObj);
                                                            SetViewportSizeTargets(oldElement, targets);
                                                        }

                                                        // Unhooks when the list is missing or now empty, so
                                                        // an element stops driving updates once no brush
                                                        // refers to it.
                                                        if (targets is not { Count: > 0 })
                                                            oldElement.SizeChanged -= handler;
                                                    }

                                                    if (newElement != null)
                                                    {
                                                        List<TileBrush> curTargets =
                                                            GetViewportSizeTargets(newElement);
                                                        if (curTargets == null)
                                                            curTargets = new List<TileBrush>();

                                                        curTargets.Add(brushObj);
                                                        SetViewportSizeTargets(newElement, curTargets);
                                                        // Removing before adding keeps exactly one
                                                        // subscription of this handler on the element, even
                                                        // when several brushes share it.
                                                        newElement.SizeChanged -= handler;
                                                        newElement.SizeChanged += handler;
                                                    }
                                                }
                                            });

    /// <summary>
    /// Define ViewportSizeTargetsProperty internally and store the list in the source element only when there is at
    /// least one TileBrush
    /// </summary>
    private static readonly DependencyProperty ViewportSizeTargetsProperty =
        DependencyProperty.RegisterAttached("ViewportSizeTargets", typeof(List<TileBrush>), typeof(TileBrushHelper));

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

    /// <summary>
    /// Runs only on size changes, so attaching a brush does not size it; its Viewport is set at the
    /// element's next resize.
    /// </summary>
    private static void ViewportSizeSource_SizeChanged(object obj, SizeChangedEventArgs e)
    {
        if (obj is not FrameworkElement element)
            return;

        List<TileBrush> targets = GetViewportSizeTargets(element);
        if (targets is not { Count: > 0 })
            return;

        // Each brush's tile spans the element from the origin. For example, an element resized to
        // 300 by 200 gives every listed brush a Viewport of (0, 0, 300, 200).
        foreach (TileBrush target in targets)
            target.Viewport = new Rect { Width = element.ActualWidth, Height = element.ActualHeight };
    }
}
