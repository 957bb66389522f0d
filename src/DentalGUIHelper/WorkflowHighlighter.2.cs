using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DentalGUIHelper;

/// <summary>
/// Applies arrows and outlines to a target control.
/// </summary>
public class WorkflowHighlighter : DependencyObject
{
    #region fields

    /// <summary>
    /// Side of the target the arrow points from.
    /// </summary>
    public enum ArrowDirection
    {
        FromLeft, FromRight, FromTop, FromBottom
    }

    /// <summary>
    /// Non-null outlines the target and points the arrow from the given side; null stops
    /// highlighting. Only one target is highlighted at a time because all state is static.
    /// </summary>
    public static readonly DependencyProperty ActiveProperty =
        DependencyProperty.RegisterAttached(
        "Active",
        typeof(ArrowDirection?),
        typeof(WorkflowHighlighter),
        new PropertyMetadata
        {
            DefaultValue = null,
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                // False while this class sets Active itself, so those internal writes do not start
                // or stop highlighting again.
                if (!_handleActiveAttachedPropertyChange)
                    return;

                ArrowDirection? arrowDirection = (ArrowDirection?)changeEvent.NewValue;

                if (obj is not FrameworkElement target)
                    return;

                if (arrowDirection != null)
                {
                    // Highlighting needs the element's window and layout, so it waits for Loaded;
                    // remove-then-add keeps one handler.
                    if (!target.IsLoaded)
                    {
                        target.Loaded -= WorkflowHighlighterActive_Loaded;
                        target.Loaded += WorkflowHighlighterActive_Loaded;

                        return;
                    }
                    else
                        Highlight(target, (ArrowDirection)arrowDirection, true);
                }
                else
                {
                    // Null to null raises no change, so this only runs when Active was non-null
                    // before.
                    if (arrowDirection == null && changeEvent.OldValue != changeEvent.NewValue)
                        Stop();
                }
            }
        });

    /// <summary>
    /// Shared by all targets: a new highlight moves the border and arrow away from the previous
    /// target.
    /// </summary>
    private static DentalConfig.Behavior.BorderHighlightingBehavior? _borderHighlightingBehavior = null;
    private static WorkflowHighlightArrowAdorner? _arrowAdorner = null;
    private static Window? _currentAdornedWindow = null;
    private static FrameworkElement? _lastTarget = null;

    // Members used to store arguments when target cannot be highlighted immediately (see WorkflowHighlighterActive_SizeChanged handler)
    private static Point cachedArrowPositionOffsetAbsolute;
    /// <summary>
    /// Only one set is kept; a second deferred Highlight before layout overwrites the first one's
    /// offsets.
    /// </summary>
    private static Point cachedArrowPositionOffsetRelative;
    private static bool cachedShowArrow = true;

    /// <summary>
    /// Reset to true right after each internal SetActive; an exception between the two writes would
    /// leave property changes ignored.
    /// </summary>
    private static bool _handleActiveAttachedPropertyChange = true;

    #endregion fields

    #region Attached Property

    public static ArrowDirection? GetActive(DependencyObject obj)
    {
        return (ArrowDirection?)obj.GetValue(ActiveProperty);
    }

    public static void SetActive(DependencyObject obj, ArrowDirection? value)
    {
        obj.SetValue(ActiveProperty, value);
    }

    private static void WorkflowHighlighterActive_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement target)
            return;

        // One-shot: the handler removes itself so later loads do not highlight again.
        target.Loaded -= WorkflowHighlighterActive_Loaded;

        // Reads Active again, since it may have been cleared before the target loaded.
        var arrowDirection = GetActive(target);
        if (arrowDirection != null)
            Highlight(target, (ArrowDirection)arrowDirection, true);
        else
            Stop();
    }
    #endregion Attached Property

    #region Highlight and Stop
    public static void Highlight(FrameworkElement? target, bool showArrow = true)
    {
        Highlight(target, ArrowDirection.FromLeft, default, default, showArrow);
    }

    public static void Highlight(FrameworkElement? target, ArrowDirection arrowDirection, bool showArrow = true)
    {
        Highlight(target, arrowDirection, default, default, showArrow);
    }

    public static void Highlight(FrameworkElement? target, ArrowDirection arrowDirection, Point arrowPositionOffsetAbsolute, Point arrowPositionOffsetRelativeToTargetSize, bool showArrow = true)
    {
        if (target == null)
        {
            Stop();
            return;
        }

        // Before measure the arrow cannot be placed, so the request is stored in Active and the
        // cache and replayed on SizeChanged.
        if (!target.IsMeasureValid)
        {
            _handleActiveAttachedPropertyChange = false;
            SetActive(target, arrowDirection);
            _handleActiveAttachedPropertyChange = true;

            cachedArrowPositionOffsetAbsolute = arrowPositionOffsetAbsolute;
            cachedArrowPositionOffsetRelative = arrowPositionOffsetRelativeToTargetSize;
            cachedShowArrow = showArrow;

            target.SizeChanged -= WorkflowHighlighterActive_SizeChanged;
            target.SizeChanged += WorkflowHighlighterActive_SizeChanged;
            return;
        }
        // Order matters: Active moves to the new target first, then the border, then the arrow.
        ManageActiveProperty(target, arrowDirection);
        ManageBorder(target);
        ManageArrow(target, arrowDirection, arrowPositionOffsetAbsolute, arrowPositionOffsetRelativeToTargetSize, showArrow);
    }

    /// <summary>
    /// Handler to call if size changed is called and arrow direction is defined, in case target was not immediately highlightable.
    /// </summary>
    private static void WorkflowHighlighterActive_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not FrameworkElement target)
            return;

        var arrowDirection = GetActive(target);
        if (arrowDirection != null)
        {
            target.SizeChanged -= WorkflowHighlighterActive_SizeChanged;
            Highlight(target, (ArrowDirection)arrowDirection, cachedArrowPositionOffsetAbsolute, cachedArrowPositionOffsetRelative, cachedShowArrow);
        }
        else
            Stop();
    }

    /// <summary>
    /// Change highlighted target & set arrow direction
    /// </summary>
    /// <param name="target"></param>
    /// <param name="arrowDirection"></param>
    private static void ManageActiveProperty(FrameworkElement target, ArrowDirection arrowDirection)
    {
        // When the previous target dependency property is reset to null it will also call Stop() and this would force removal of the arrow
        // we want to keep the arrow and Stop() would reset all the member fields
        // Therefore we short circuit this behavior by causing the set attached property value callback to ignore - see ActiveProperty code.
        _handleActiveAttachedPropertyChange = false;

        // Remove indication from previous target control that was attached to
        if (_lastTarget != null)
            SetActive(_lastTarget, null);

        // Set the new target dependency property to non-null will call the code in ActiveProperty above again
        SetActive(target, arrowDirection);
        _handleActiveAttachedPropertyChange = true;

        _lastTarget = target;
    }

    /// <summary>
    /// Add border highlighting
    /// </summary>
    /// <param name="target"></param>
    private static void ManageBorder(FrameworkElement target)
    {
        _borderHighlightingBehavior ??= new();
        // Detach clears the previous target's bindings before Attach; calling Detach with nothing
        // attached must be harmless here.
        _borderHighlightingBehavior.Detach();  // Needed to remove bindings from previous target control, that has been highlighted
        _borderHighlightingBehavior.Attach(target);
    }

    /// <summary>
    /// Add/Move arrow adorner
    /// </summary>
    private static void ManageArrow(FrameworkElement target, ArrowDirection arrowDirection, Point arrowPositionOffsetAbsolute, Point arrowPositionOffsetRelativeToTargetSize, bool showArrow)
    {
        Window? targetWindow = Window.GetWindow(target);

        // Re-associate the adorner to another window if necessary
        if (_currentAdornedWindow != null && _currentAdornedWindow != targetWindow)
        {
            if (_arrowAdorner != null)
            {
                // Assumes the window's Content is a UIElement; the adorner was added to that
                // content's layer.
                UIElement? windowFrame = ((ContentControl)_currentAdornedWindow).Content as UIElement;

                AdornerLayer? layerWindowFrame = AdornerLayer.GetAdornerLayer(windowFrame);
                if (layerWindowFrame != null)
                {
                    _arrowAdorner.Exit(); // Unsubscribe from target events
                    layerWindowFrame.Remove(_arrowAdorner);
                    _arrowAdorner = null;

                    // Remove any other workflowhighlightadorners of visual.
                    // Must be manually searched by type, because there can be some other adorners (otherwise nullpointer exceptions sometimes).
                    Adorner[] foundAdorners = layerWindowFrame.GetAdorners(windowFrame);
                    // No adorners left means there is nothing more to remove here.
                    if (foundAdorners != null)
                        foreach (Adorner foundAdorner in foundAdorners)
                            if (foundAdorner is WorkflowHighlightArrowAdorner)
                                layerWindowFrame.Remove(foundAdorner);
                }
            }
        }

        if (showArrow)
        {
            if (_arrowAdorner == null)  // Create adorner if needed
            {
                if (targetWindow is Window window)
                {
                    // Force the template to render it's later so that adorner will be on top of them
                    window.ApplyTemplate();

                    // Get the content of the template
                    UIElement? windowFrame = window.Content as UIElement;

                    // Make sure the adorner is rendered last to get it first in the zorder
                    AdornerLayer? adornerLayer = AdornerLayer.GetAdornerLayer(windowFrame);
                    if (adornerLayer != null)
                    {
                        _arrowAdorner = new WorkflowHighlightArrowAdorner(windowFrame);
                        adornerLayer.Add(_arrowAdorner);
                        _currentAdornedWindow = window;
                    }
                }
            }

            if (_arrowAdorner != null) // Retarget adorner
            {
                _arrowAdorner.Retarget(target, arrowDirection, arrowPositionOffsetAbsolute, arrowPositionOffsetRelativeToTargetSize);
                // Retargeting always shows the arrow, even if the target is hidden;
                // IsVisibleChanged corrects it later.
                ShowArrow();

                target.IsVisibleChanged -= Target_IsVisibleChanged;
                target.IsVisibleChanged += Target_IsVisibleChanged;
            }
        }
        else
        {
            if (_arrowAdorner != null)
                _arrowAdorner.Exit();
        }
    }

    private static void Target_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only the current arrow target drives visibility; a stale target unsubscribes itself
        // below.
        if (_arrowAdorner != null && _arrowAdorner.CurrentTarget == sender)
        {
            if ((bool)e.NewValue)
                ShowArrow();
            else
                HideArrow();
            return;
        }
        if (sender is FrameworkElement visualItem)
            visualItem.IsVisibleChanged -= Target_IsVisibleChanged;
        return;
    }

    /// <summary>
    /// Remove markings and empty references
    /// </summary>
    public static void Stop()
    {
        // Stop keeps the static references, so the next Highlight reuses the same behavior and
        // adorner.
        if (_borderHighlightingBehavior != null)
            _borderHighlightingBehavior.Detach();

        if (_arrowAdorner != null)
            _arrowAdorner.Exit();
    }

    /// <summary>
    /// Sometimes its necessary to hide and show the arrow - set these methods to visible/collapsed
    /// </summary>
    public static void HideArrow()
    {
        if (_arrowAdorner != null)
            _arrowAdorner.Visibility = Visibility.Collapsed;
    }

    public static void ShowArrow()
    {
        // Has no effect before an adorner exists, such as when no adorner layer was found.
        if (_arrowAdorner != null)
            _arrowAdorner.Visibility = Visibility.Visible;
    }
    #endregion
}
