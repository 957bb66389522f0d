/*
 * Marks one element at a time as the current workflow step. It draws a border through a shared
 * BorderHighlightingBehavior and an arrow through a WorkflowHighlightArrowAdorner in the adorner
 * layer of the target window's content. Callers use Highlight and Stop directly, or set the Active
 * attached property, whose callback forwards to them. All state is static, so a new highlight
 * moves border and arrow off the previous target and clears that target's Active value.
 * Highlighting waits for Loaded when the target is not loaded and for SizeChanged when its measure
 * is invalid, caching the arrow arguments meanwhile.
 */
namespace DentalGUIHelper;

using System.Windows;
using System.Windows.Documents;
using DentalConfig.Behavior;
using Microsoft.Xaml.Behaviors;

using WinBehavior = Microsoft.Xaml.Behaviors.Behavior;

public class WorkflowHighlighter : DependencyObject
{

    /// <summary>
    /// Side from which the arrow points at the target; passed on to the adorner's Retarget.
    /// </summary>
    public enum ArrowDirection
    {
        FromLeft,
        FromRight,
        FromTop,
        FromBottom,
    }

    #region Attached Property Definitions, their Enums, and their Static Accessors

    /// <summary>
    /// Setting a direction highlights the element, waiting for Loaded if it is not loaded yet;
    /// setting null stops the current highlight. Writes made by this class itself are skipped
    /// through _handleActiveAttachedPropertyChange.
    /// </summary>
    public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
        "Active", typeof(ArrowDirection?), typeof(WorkflowHighlighter),
        new PropertyMetadata
        {
            DefaultValue = null,
            PropertyChangedCallback = (obj, changeEvent) =>
                {
                    if (!_handleActiveAttachedPropertyChange)
                    {
                        return;
                    }

                    var newValue = changeEvent.NewValue as ArrowDirection?;
                    if (obj is not FrameworkElement target)
                    {
                        return;
                    }
                    if (newValue.HasValue)
                    {  // To show it
                        if (target.IsLoaded == false)
                        {
                            target.Loaded -= WorkflowHighlighterActive_Loaded;
                            target.Loaded += WorkflowHighlighterActive_Loaded;
                        }
                        else
                        {
                            Highlight(target, newValue.Value);
                        }
                    }
                    else if (!newValue.HasValue && changeEvent.OldValue != changeEvent.NewValue)
                    {  // To turn it off
                        // Stop is global: it removes border and arrow from whichever element holds
                        // them, not only from this one.
                        Stop();
                    }
                }
        }
    );

    public static ArrowDirection? GetActive(DependencyObject obj)
    {
        return (ArrowDirection?)obj.GetValue(ActiveProperty);
    }

    public static void SetActive(DependencyObject obj, ArrowDirection? value)
    {
        obj.SetValue(ActiveProperty, value);
    }
    #endregion

    /// <summary>
    /// Shorthand overloads default to an arrow from the left with zero offsets.
    /// </summary>
    public static void Highlight(FrameworkElement target, bool showArrow = true)
    {
        Highlight(target, ArrowDirection.FromLeft, showArrow: showArrow);
    }

    public static void Highlight(FrameworkElement target, ArrowDirection arrowDirection, bool showArrow = true)
    {
        Highlight(target, arrowDirection, default(Point), default(Point), showArrow);
    }

    public static void Highlight(FrameworkElement target, ArrowDirection arrowDirection, Point arrowPositionOffsetAbsolute,
        Point arrowPositionOffsetRelativeToTargetSize, bool showArrow = true)
    {
        // A null target ends the current highlight instead of failing.
        if (target == null)
        {
            Stop();
            return;
        }
        else
        {
            // With an invalid measure the target's size is not known yet, so the request is stored
            // as the Active value plus the cached fields and replayed by the SizeChanged handler.
            // The guard flag keeps the Active callback from treating this write as a new request.
            // There is only one set of cached arguments, so a later deferred call overwrites the
            // earlier one's offsets.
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
            // The Active value moves first, then the border, then the arrow.
            ManageActiveProperty(target, arrowDirection);
            ManageBorder(target);
            ManageArrow(target, arrowDirection, arrowPositionOffsetAbsolute, arrowPositionOffsetRelativeToTargetSize, showArrow);
        }
    }

    /// <summary>
    /// Replays the deferred Highlight once with the cached arguments and unsubscribes; if Active
    /// was cleared meanwhile, it stops the highlight instead.
    /// </summary>
    private static void WorkflowHighlighterActive_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not FrameworkElement target)
        {
            // Defensive programming so we never crash if this event is somehow attached to something else.
            return;
        }
        ArrowDirection? activeSetting = GetActive(target);
        if (activeSetting.HasValue)
        {
            target.SizeChanged -= WorkflowHighlighterActive_SizeChanged;
            Highlight(target, activeSetting.Value, cachedArrowPositionOffsetAbsolute, cachedArrowPositionOffsetRelative, cachedShowArrow);
        }
        else
        {
            Stop();
        }
    }

    /// <summary>
    /// Clears Active on the previous target and sets it on the new one with the guard off, so only
    /// the newest target reports a direction and neither write re-enters Highlight.
    /// </summary>
    private static void ManageActiveProperty(FrameworkElement target, ArrowDirection arrowDirection)
    {
        _handleActiveAttachedPropertyChange = false;
        if (_lastTarget != null)
        {
            SetActive(_lastTarget, null);
        }
        SetActive(target, arrowDirection);
        _handleActiveAttachedPropertyChange = true;
        _lastTarget = target;
    }

    private static void ManageBorder(FrameworkElement target)
    {
        // One behaviour instance is reused for every highlight: detached from the previous target,
        // then attached to the new one.
        if (_borderHighlightingBehavior == null)
        {
            _borderHighlightingBehavior = new BorderHighlightingBehavior();
        }

        _borderHighlightingBehavior.Detach();
        _borderHighlightingBehavior.Attach(target);
    }

    private static void ManageArrow(FrameworkElement target, ArrowDirection arrowDirection, Point arrowPositionOffsetAbsolute, Point arrowPositionOffsetRelativeToTargetSize, bool showArrow)
    {
        // Make sure that even if we have a new target, the arrow gets moved to the new target
        Window targetWindow = Window.GetWindow(target);

        // When the target sits in another window than the arrow, the old adorner is removed from
        // that window's layer; _arrowAdorner becomes null only if the layer is found, which
        // decides whether a new adorner is created below.
        if (_currentAdornedWindow != null && _currentAdornedWindow != targetWindow)
        {
            if (_arrowAdorner != null)
            {
                var control = _currentAdornedWindow.Content as UIElement;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);
                if (layer != null)
                {  // Get rid of the old adorner if it exists
                    _arrowAdorner.Exit();
                    layer.Remove(_arrowAdorner);
                    _arrowAdorner = null;
                    // Just in case _arrowAdorner was gc'd and is now null, look for all WorkflowHighlightArrowAdorners yourself
                    Adorner[] adorners = layer.GetAdorners(control);
                    // The sweep removes every WorkflowHighlightArrowAdorner still on the old
                    // content; a null result from GetAdorners counts as none.
                    if (adorners == null)
                    {
                        adorners = new Adorner[0];
                    }
                    foreach (Adorner adorner in adorners)
                    {
                        if (adorner is WorkflowHighlightArrowAdorner)
                        {
                            layer.Remove(adorner);
                        }
                    }
                }
            }
        }

        // Show the arrow
        if (showArrow)
        {
            // Create new adorner if null/wrong window
            if (_arrowAdorner == null && targetWindow != null)
            {
                // A new adorner is made only when none exists and the target is in a window.
                // Applying the template builds the window's visual tree so the adorner-layer
                // lookup can succeed before first render. If no layer is found, no arrow is shown.
                targetWindow.ApplyTemplate();  // This gets the scrollbar, if it exists...
                var control = targetWindow.Content as UIElement;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);
                if (layer != null)
                {
                    _arrowAdorner = new WorkflowHighlightArrowAdorner(control);
                    layer.Add(_arrowAdorner);
                    _currentAdornedWindow = targetWindow;
                }
            }


            // Retarget the arrow
            if (_arrowAdorner != null)
            {
                // The same adorner serves every target in its window: Retarget moves it, and
                // ShowArrow undoes any earlier HideArrow.
                _arrowAdorner.Retarget(target, arrowDirection, arrowPositionOffsetAbsolute, arrowPositionOffsetRelativeToTargetSize);
                ShowArrow();
                // Tack on a visibility check so the arrow disappears with the target
                target.IsVisibleChanged -= Target_IsVisibleChanged;
                // Removing first keeps one IsVisibleChanged hook per target; hooks left on earlier
                // targets are dropped by the handler the next time they fire.
                target.IsVisibleChanged += Target_IsVisibleChanged;
            }
        }
        else
        {
            // Hide the arrow
            if (_arrowAdorner != null)
            {
                // With showArrow false, the adorner is exited but kept for reuse.
                _arrowAdorner.Exit();
            }
        }
    }

    /// <summary>
    /// Keeps the arrow's visibility in step with its current target; any other sender just has this
    /// handler detached.
    /// </summary>
    private static void Target_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_arrowAdorner != null && _arrowAdorner.CurrentTarget == sender)
        {
            if ((bool)e.NewValue == true)
            {
                ShowArrow();
            }
            else
            {
                HideArrow();
            }
        }
        else
        {
            // Defensive programming.  There have been some random, unexplained memory leaks involving this method.
            var targetTemp = sender as FrameworkElement;
            targetTemp.IsVisibleChanged -= Target_IsVisibleChanged;
        }
    }

    private static void WorkflowHighlighterActive_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement target)
        {
            // Defensive programming so we never crash if this event is somehow attached to something else.
            return;
        }

        // One-shot: unsubscribes, then highlights with zero offsets and a visible arrow rather
        // than the cached arguments.
        target.Loaded -= WorkflowHighlighterActive_Loaded;
        ArrowDirection? activeSetting = GetActive(target);
        if (activeSetting.HasValue)
        {
            Highlight(target, activeSetting.Value);
        }
        else
        {
            Stop();
        }
    }

    /// <summary>
    /// Leaves Active values, _lastTarget and the adorner instance in place, so a later Highlight
    /// reuses the adorner and still clears the old target's Active.
    /// </summary>
    public static void Stop()
    {
        if (_borderHighlightingBehavior != null)
        {
            _borderHighlightingBehavior.Detach();
        }
        if (_arrowAdorner != null)
        {
            _arrowAdorner.Exit();
        }
    }

    /// <summary>
    /// HideArrow and ShowArrow only toggle Visibility; they neither move nor exit the adorner.
    /// </summary>
    public static void HideArrow()
    {
        if (_arrowAdorner != null)
        {
            _arrowAdorner.Visibility = Visibility.Collapsed;
        }
    }
    public static void ShowArrow()
    {
        if (_arrowAdorner != null)
        {
            _arrowAdorner.Visibility = Visibility.Visible;
        }
    }

    private static BorderHighlightingBehavior _borderHighlightingBehavior = null;
    private static WorkflowHighlightArrowAdorner _arrowAdorner = null;
    /// <summary>
    /// Window hosting _arrowAdorner; compared with the target's window to decide whether the
    /// adorner must move.
    /// </summary>
    private static Window _currentAdornedWindow = null;
    /// <summary>
    /// Previous target, whose Active value is cleared on the next highlight.
    /// </summary>
    private static FrameworkElement _lastTarget = null;
    /// <summary>
    /// Arguments saved by a deferred Highlight for WorkflowHighlighterActive_SizeChanged to replay.
    /// </summary>
    private static Point cachedArrowPositionOffsetAbsolute;
    private static Point cachedArrowPositionOffsetRelative;
    private static bool cachedShowArrow = true;
    /// <summary>
    /// False only while this class itself writes Active.
    /// </summary>
    private static bool _handleActiveAttachedPropertyChange = true;  // This avoids recursion
}
