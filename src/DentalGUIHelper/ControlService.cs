/*
 * Attached properties and routed events that add behaviour to WPF elements from XAML or code.
 * Setting UpdateBindableScreenSize to true registers the element in a list stored on its window.
 * It hooks that window's DpiChanged and LocationChanged events once, then writes the working-area
 * size of the window's screen, both raw and divided by DPI, into four bindable attached properties
 * on each registered element. HandleCustomClickEvents hooks PreviewMouseDown and keeps per-element
 * attached state for click count, movement delta and a DispatcherTimer, which it uses to turn left
 * presses into a SingleClick or DoubleClick routed event. AutoBringIntoViewOnExpand calls
 * BringIntoView after size changes that do not shrink the height.
 */
namespace DentalGUIHelper;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils;
using UserControl=System.Windows.Controls.UserControl;
using DependencyObject=System.Windows.DependencyObject;

/// <summary>
/// Every member is static; all working state lives in attached properties on the elements and
/// windows being served, not in fields of this class.
/// </summary>
public class ControlService : DependencyObject
{
                #region LastMouseDownPosition

    public static Point GetLastMouseDownPosition(DependencyObject obj)
    {
        return (Point)obj.GetValue(LastMouseDownPositionProperty);
    }

    public static void SetLastMouseDownPosition(DependencyObject obj, Point value)
    {
        obj.SetValue(LastMouseDownPositionProperty, value);
    }
    /// <summary>
    /// Written by the click handling on each left press and read back to measure movement between
    /// presses; defaults to (0,0).
    /// </summary>
    public static readonly DependencyProperty LastMouseDownPositionProperty =
        DependencyProperty.RegisterAttached("LastMouseDownPosition", typeof(Point), typeof(ControlService), new UIPropertyMetadata(default(Point)));
                #endregion
                
                #region UpdateBindableScreenSize
    public static bool GetUpdateBindableScreenSize(DependencyObject obj)
    {
        return (bool)obj.GetValue(UpdateBindableScreenSizeProperty);
    }

    public static void SetUpdateBindableScreenSize(DependencyObject obj, bool value)
    {
        obj.SetValue(UpdateBindableScreenSizeProperty, value);
    }
    /// <summary>
    /// Setting this to true opts the element in and setting it to false opts it out; the change
    /// callback does all the subscription work.
    /// </summary>
    public static readonly DependencyProperty UpdateBindableScreenSizeProperty =
        DependencyProperty.RegisterAttached("UpdateBindableScreenSize", typeof(bool), typeof(ControlService),
            new PropertyMetadata(OnBindableScreenPropertyChanged));

    /// <summary>
    /// Window.GetWindow needs the element to be inside a window's tree, so for an element not yet
    /// loaded the work is deferred to its Loaded event, using the same change arguments.
    /// </summary>
    private static void OnBindableScreenPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs changeEvent)
    {
        if (!(obj is FrameworkElement frameworkElement))
        {
            return;
        }

        if (!frameworkElement.IsLoaded)
        {
            frameworkElement.Loaded += (sender, e) => InitializeUpdateBindableScreenSize(frameworkElement, changeEvent);
            return;
        }

        InitializeUpdateBindableScreenSize(frameworkElement, changeEvent);
    }

    private static void InitializeUpdateBindableScreenSize(FrameworkElement frameworkElement, DependencyPropertyChangedEventArgs changeEvent)
    {
        Window window = Window.GetWindow(frameworkElement);

        // Nothing happens when the element has no window or the value did not actually flip.
        if (window == null || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue)
        {
            return;
        }
        
        // The subscriber list is stored per window, so all opted-in elements of one window share
        // one set of window event handlers. A window with no list yet gets an empty one, which is
        // written back at the end.
        List<FrameworkElement> frameworkElements = GetScreenChangeSubscriberList(window);

        if (frameworkElements == null)
        {
            frameworkElements = new List<FrameworkElement>();
        }

        // On opt-in, each static handler is removed before being added. Removing a delegate that
        // is not attached does nothing, so the window keeps exactly one copy of each handler
        // however many elements opt in.
        if ((bool)changeEvent.NewValue)
        {
            // Unsubscribe
            window.DpiChanged -= UpdateBindableScreenSize_OnDpiChanged;
            // Resubscribe
            window.DpiChanged += UpdateBindableScreenSize_OnDpiChanged;

            window.LocationChanged -= UpdateBindableScreenSize_OnLocationChanged;
            window.LocationChanged += UpdateBindableScreenSize_OnLocationChanged;


            if (!frameworkElements.Contains(frameworkElement))
            {
                frameworkElements.Add(frameworkElement);
            }

            // The screen hash is recorded now so the first LocationChanged compares against the
            // screen at opt-in time. The new subscriber gets its sizes immediately instead of
            // waiting for a move or DPI change.
            ResetCurrentScreenHash(window);
            UpdateScreenSize(window, frameworkElement);
        }
        else 
        {
            // element not part of subscription group anymore?
            if (frameworkElements.Contains(frameworkElement))
            {
                frameworkElements.Remove(frameworkElement);
            }
            // subscription group empty? Remove all dpi and screen change event handlers
            if (frameworkElements.Count <= 0)
            {
                // While other elements of the same window are still in the list, the window hooks
                // stay attached until the count reaches zero.
                window.DpiChanged -= UpdateBindableScreenSize_OnDpiChanged;
                window.LocationChanged -= UpdateBindableScreenSize_OnLocationChanged;
            }
        }

        // Written back in both branches so that a newly created list is actually stored on the
        // window.
        SetScreenChangeSubscriberList(window, frameworkElements);
    }

    private static void UpdateScreenSize(Window window, FrameworkElement frameworkElement)
    {
        if (window == null || frameworkElement == null)
        {
            return;
        }
        WPFScreen screen = WPFScreen.GetScreenFrom(window);

        SetScreenWidth(frameworkElement, screen.WorkingArea.Width);
        SetScreenHeight(frameworkElement, screen.WorkingArea.Height);

        // Current size takes care of the DPI. We don't want to have the dpi twice
        // i.e.the scaling affects the PixelsPerDip which also should be removed
        SolverenSystemHelper.GetDPISettingsForFrameworkElement(out double dpiX, out double dpiY, frameworkElement);

        // Divides by the DPI factor relative to 96: a working-area width of 2880 at dpiX 144 gives
        // 2880 / 1.5 = 1920. At 96 DPI the raw and scaled values are equal.
        SetScreenWidthDpiScaled(frameworkElement, screen.WorkingArea.Width / (dpiX / 96));
        SetScreenHeightDpiScaled(frameworkElement, screen.WorkingArea.Height / (dpiY / 96));
    }

    private static void UpdateBindableScreenSize_OnDpiChanged(object obj, DpiChangedEventArgs dpiEvent)
    {
        UpdateSubscribersScreenSize(obj as Window);
    }

    /// <summary>
    /// Refreshes every element in the window's subscriber list; a window that never had a list is
    /// skipped.
    /// </summary>
    private static void UpdateSubscribersScreenSize(Window window)
    {
        if (window == null)
        {
            return;
        }

        List<FrameworkElement> frameworkElements = GetScreenChangeSubscriberList(window);

        if (frameworkElements == null)
        {
            return;
        }

        foreach (FrameworkElement subscriber in frameworkElements)
        {
            UpdateScreenSize(window, subscriber);
        }
    }

    /// <summary>
    /// Compares the screen hash before and after the move. Dragging within one screen causes no
    /// update; only a different hash after the move refreshes the subscribers.
    /// </summary>
    private static void UpdateBindableScreenSize_OnLocationChanged(object obj, EventArgs e)
    {
        Window window = obj as Window;
        int oldId = GetCurrentScreenHash(window);
        ResetCurrentScreenHash(window);
        if (oldId != GetCurrentScreenHash(window))
        {
            UpdateSubscribersScreenSize(window);
        }
    }

    /// <summary>
    /// Stores the hash code of the window's current WPFScreen on the window itself, as the baseline
    /// for the next LocationChanged.
    /// </summary>
    private static void ResetCurrentScreenHash(Window window)
    {
        if (window == null)
        {
            return;
        }

        WPFScreen screen = WPFScreen.GetScreenFrom(window);
        SetCurrentScreenHash(window, screen.GetHashCode());
    }

    private static List<FrameworkElement> GetScreenChangeSubscriberList(DependencyObject obj)
    {
        return (List<FrameworkElement>)obj.GetValue(ScreenChangeSubscriberListProperty);
    }

    private static void SetScreenChangeSubscriberList(DependencyObject obj,
        List<FrameworkElement> value)
    {
        obj.SetValue(ScreenChangeSubscriberListProperty, value);
    }
    /// <summary>
    /// Private storage for the per-window subscriber list; no default list is given, so it reads
    /// null until the first opt-in.
    /// </summary>
    private static readonly DependencyProperty ScreenChangeSubscriberListProperty =
    DependencyProperty.RegisterAttached("ScreenChangeSubscriberList", typeof(List<FrameworkElement>), typeof(ControlService), 
        new PropertyMetadata());

    private static int GetCurrentScreenHash(DependencyObject obj)
    {
        return (int)obj.GetValue(CurrentScreenHashProperty);
    }

    private static void SetCurrentScreenHash(DependencyObject obj,
        int value)
    {
        obj.SetValue(CurrentScreenHashProperty, value);
    }
    /// <summary>
    /// Reads 0 until ResetCurrentScreenHash first runs for the window.
    /// </summary>
    private static readonly DependencyProperty CurrentScreenHashProperty =
        DependencyProperty.RegisterAttached("CurrentScreenHash", typeof(int), typeof(ControlService), new PropertyMetadata(0));
                #endregion
                #region BindableScreenWidth
    public static double GetScreenWidth(DependencyObject obj)
    {
        return (double)obj.GetValue(ScreenWidthProperty);
    }

    public static void SetScreenWidth(DependencyObject obj, double value)
    {
        obj.SetValue(ScreenWidthProperty, value);
    }
    /// <summary>
    /// Until an element is first updated, these read the virtual-screen size, which spans all
    /// monitors together.
    /// </summary>
    public static readonly DependencyProperty ScreenWidthProperty =
        DependencyProperty.RegisterAttached("ScreenWidth", typeof(double), typeof(ControlService), new PropertyMetadata(SystemParameters.VirtualScreenWidth));

                #endregion
                #region BindableScreenHeight
    public static double GetScreenHeight(DependencyObject obj)
    {
        return (double)obj.GetValue(ScreenHeightProperty);
    }

    public static void SetScreenHeight(DependencyObject obj, double value)
    {
        obj.SetValue(ScreenHeightProperty, value);
    }
    public static readonly DependencyProperty ScreenHeightProperty =
        DependencyProperty.RegisterAttached("ScreenHeight", typeof(double), typeof(ControlService), new PropertyMetadata(SystemParameters.VirtualScreenHeight));
                #endregion
                #region ScreenWidthDpiScaled
    public static double GetScreenWidthDpiScaled(DependencyObject obj)
    {
        return (double)obj.GetValue(ScreenWidthDpiScaledProperty);
    }

    public static void SetScreenWidthDpiScaled(DependencyObject obj, double value)
    {
        obj.SetValue(ScreenWidthDpiScaledProperty, value);
    }
    /// <summary>
    /// The DPI-scaled pair shares the same virtual-screen defaults, so before the first update the
    /// raw and scaled values are equal.
    /// </summary>
    public static readonly DependencyProperty ScreenWidthDpiScaledProperty =
        DependencyProperty.RegisterAttached("ScreenWidthDpiScaled", typeof(double), typeof(ControlService), new PropertyMetadata(SystemParameters.VirtualScreenWidth));
            #endregion
            #region ScreenHeightDpiScaled
    public static double GetScreenHeightDpiScaled(DependencyObject obj)
    {
        return (double)obj.GetValue(ScreenHeightDpiScaledProperty);
    }

    public static void SetScreenHeightDpiScaled(DependencyObject obj, double value)
    {
        obj.SetValue(ScreenHeightDpiScaledProperty, value);
    }
    public static readonly DependencyProperty ScreenHeightDpiScaledProperty =
        DependencyProperty.RegisterAttached("ScreenHeightDpiScaled", typeof(double), typeof(ControlService), new PropertyMetadata(SystemParameters.VirtualScreenHeight));

                #endregion
                #region HandleCustomClickEvents

    /// <summary>
    /// One timer per element, created lazily on the first counted press and then reused.
    /// </summary>
    private static readonly DependencyProperty ClickTimerProperty =
    DependencyProperty.RegisterAttached("ClickTimer", typeof(DispatcherTimer), typeof(ControlService), new UIPropertyMetadata(default(DispatcherTimer)));

    private static DispatcherTimer GetClickTimer(DependencyObject uiElement)
    {
        return (DispatcherTimer)uiElement.GetValue(ClickTimerProperty);
    }

    private static void SetClickTimer(DependencyObject obj, DispatcherTimer value)
    {
        obj.SetValue(ClickTimerProperty, value);
    }

    /// <summary>
    /// Presses counted since the last evaluation; reset to 0 after each SingleClick or DoubleClick
    /// is raised.
    /// </summary>
    private static readonly DependencyProperty ClickCountProperty =
        DependencyProperty.RegisterAttached("ClickCount", typeof(int), typeof(ControlService), new UIPropertyMetadata(0));

    private static int GetClickCount(DependencyObject obj)
    {
        return (int)obj.GetValue(ClickCountProperty);
    }

    private static void SetClickCount(DependencyObject obj, int value)
    {
        obj.SetValue(ClickCountProperty, value);
    }

    /// <summary>
    /// Accumulated movement between the presses of one series; null means no press has been
    /// recorded since the last evaluation.
    /// </summary>
    private static readonly DependencyProperty MousePositionDeltaProperty =
    DependencyProperty.RegisterAttached("MousePositionDelta", typeof(Point?), typeof(ControlService), new UIPropertyMetadata(default(Point?)));

    private static Point? GetMousePositionDelta(DependencyObject obj)
    {
        return (Point?)obj.GetValue(MousePositionDeltaProperty);
    }

    private static void SetMousePositionDelta(DependencyObject obj, Point? value)
    {
        obj.SetValue(MousePositionDeltaProperty, value);
    }

    /// <summary>
    /// Guard flag, set just before HandleClicks is called and cleared inside it. A series is
    /// therefore evaluated once even if both a second press and the timer tick reach HandleClicks.
    /// </summary>
    private static readonly DependencyProperty EvaluateClickProperty =
DependencyProperty.RegisterAttached("EvaluateClick", typeof(bool), typeof(ControlService), new UIPropertyMetadata(false));

    private static bool GetEvaluateClick(DependencyObject obj)
    {
        return (bool)obj.GetValue(EvaluateClickProperty);
    }

    private static void SetEvaluateClick(DependencyObject obj, bool value)
    {
        obj.SetValue(EvaluateClickProperty, value);
    }

    public static bool GetHandleCustomClickEvents(DependencyObject obj)
    {
        return (bool)obj.GetValue(HandleCustomClickEventsProperty);
    }

    public static void SetHandleCustomClickEvents(DependencyObject obj, bool value)
    {
        obj.SetValue(HandleCustomClickEventsProperty, value);
    }
    /// <summary>
    /// Turning this on hooks PreviewMouseDown; turning it off stops and discards the element's
    /// timer.
    /// </summary>
    public static readonly DependencyProperty HandleCustomClickEventsProperty =
        DependencyProperty.RegisterAttached("HandleCustomClickEvents", typeof(bool), typeof(ControlService), new UIPropertyMetadata(false, HandleCustomClickEventsChanged));

    /// <summary>
    /// Both events bubble and carry MouseButtonEventArgs, so they are handled like ordinary mouse
    /// events.
    /// </summary>
    public static readonly RoutedEvent SingleClickEvent =
        EventManager.RegisterRoutedEvent("SingleClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(ControlService));

    public static readonly RoutedEvent DoubleClickEvent =
        EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble, typeof(MouseButtonEventHandler), typeof(ControlService));

    private static void HandleCustomClickEventsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue == e.OldValue || !(d is UIElement uiElement))
        {
            return;
        }
            
        // Removed first so that setting the property to true repeatedly never leaves two handlers
        // attached.
        uiElement.PreviewMouseDown -= UiElement_PreviewMouseDown;

        DispatcherTimer clickTimer = GetClickTimer(uiElement);

        if ((bool) e.NewValue)
        {
            uiElement.PreviewMouseDown += UiElement_PreviewMouseDown;
        }
        else
        {
            if (clickTimer != null)
            {
                clickTimer.Stop();
                // The timer is dropped, so re-enabling creates a fresh one on the next press.
                clickTimer = null;
                SetClickTimer(uiElement, clickTimer);
            }
        }
    }

    /// <summary>
    /// The first press counts 1 and starts the timer. A second press that arrives before the tick
    /// and stays inside the double-click box raises DoubleClick at once; otherwise the tick raises
    /// SingleClick. Example: presses at (10,10) then (30,10) with a 4 by 4 box give a delta of
    /// (-20,0). The second press just counts 2, and the tick finds it out of bounds and raises one
    /// SingleClick for both presses.
    /// </summary>
    private static void UiElement_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Presses of any button arrive here; only those with the left button down are counted, and
        // the flag is rechecked in case it has been turned off.
        if (!(sender is UIElement uiElement) || e.LeftButton != MouseButtonState.Pressed || !GetHandleCustomClickEvents(uiElement))
        {
            return;
        }
            
        UpdateMousePositionDelta(uiElement, e.GetPosition(uiElement));

        int clickCount = GetClickCount(uiElement) + 1;
        SetClickCount(uiElement, clickCount);

        // DoubleClick is raised immediately without waiting; HandleClicks stops the timer, so its
        // tick cannot raise a second event for this series.
        if (clickCount >= 2 && IsWithinDoubleClickBounds(uiElement))
        {
            SetEvaluateClick(uiElement, true);
            HandleClicks(uiElement);
            return;
        }
        else
        {
            DispatcherTimer clickTimer = GetClickTimerOrCreateIfItDoesntExistYet(uiElement);
            // Started only if idle, so the interval runs from the first press of the series and
            // later presses do not extend it.
            if (clickTimer != null && (clickTimer.IsEnabled == false))
            {
                clickTimer.Start();
            }
        }
        // UpdateMousePositionDelta has already stored this position; this repeats it on the
        // non-double path.
        SetLastMouseDownPosition(uiElement, e.GetPosition(uiElement));
    }

    /// <summary>
    /// Each tick disables the timer, so it fires once per start and waits for the next first press.
    /// </summary>
    private static DispatcherTimer GetClickTimerOrCreateIfItDoesntExistYet(DependencyObject uiElement)
    {
        DispatcherTimer timer = GetClickTimer(uiElement);
            
        if (timer == null)
        {
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime) // SystemInformation.DoubleClickTime is in millseconds, can it be over Int32.Max?
            };
            timer.Tick += (sender, arg) =>
            {
                timer.IsEnabled = false;
                uiElement.Dispatcher.Invoke((Action)(() =>
                {
                    // Drops a tick that arrives after the feature was turned off for this element.
                    if (!GetHandleCustomClickEvents(uiElement))
                    {
                        return;
                    }
                        
                    SetEvaluateClick(uiElement, true);
                    HandleClicks(uiElement);

                }));
            };

            SetClickTimer(uiElement, timer);
        }
        return timer;
    }        

    /// <summary>
    /// On the first press of a series the delta starts at (0,0); each later press adds the step
    /// from the previous press position. Example: presses at (10,10) then (13,12) give (0,0) +
    /// (10-13, 10-12) = (-3,-2). The sign is opposite to the mouse movement, which does not matter
    /// because only absolute values are compared.
    /// </summary>
    private static void UpdateMousePositionDelta(UIElement uiElement, Point mousePosition)
    {
        Point? mousePositionDelta = GetMousePositionDelta(uiElement);

        if (mousePositionDelta == null)
        {
            mousePositionDelta = new Point(0, 0);
        }
        else
        {
            Point lastPosition = GetLastMouseDownPosition(uiElement);
            mousePositionDelta = new Point(
                mousePositionDelta.GetValueOrDefault().X + (lastPosition.X - mousePosition.X),
                mousePositionDelta.GetValueOrDefault().Y + (lastPosition.Y - mousePosition.Y)
            );
        }
        SetLastMouseDownPosition(uiElement, mousePosition);
        SetMousePositionDelta(uiElement, mousePositionDelta);
    }

    /// <summary>
    /// The summed movement must fit within SystemInformation.DoubleClickSize on both axes, so
    /// (-3,-2) passes a 4 by 4 box. With no recorded delta, the series counts as in bounds.
    /// </summary>
    private static bool IsWithinDoubleClickBounds(UIElement uiElement)
    {
        if (uiElement == null)
        {
            return false;
        }
        Point? mousePositionDelta = GetMousePositionDelta(uiElement);
        System.Drawing.Size doubleClickSize = System.Windows.Forms.SystemInformation.DoubleClickSize;

        if (mousePositionDelta == null)
        {
            return true;
        }

        return (Math.Abs(mousePositionDelta.GetValueOrDefault().X) <= doubleClickSize.Width) &&
               (Math.Abs(mousePositionDelta.GetValueOrDefault().Y) <= doubleClickSize.Height);

    }

    /// <summary>
    /// Raises at most one event per series, then resets the count and delta so the next press
    /// starts a new series.
    /// </summary>
    private static void HandleClicks(object sender)
    {
        var uiElement = sender as UIElement;
        if (uiElement == null || !GetEvaluateClick(uiElement))
        {
            return;
        }

        SetEvaluateClick(uiElement, false);
        DispatcherTimer clickTimer = GetClickTimer(uiElement);

        if (clickTimer != null)
        {
            clickTimer.Stop();
            SetClickTimer(uiElement, clickTimer);
        }

        int clickCount = GetClickCount(uiElement);

        // A lone press, or a series that drifted too far, is reported as SingleClick; two or more
        // presses inside the box give DoubleClick.
        if (clickCount == 1 || !IsWithinDoubleClickBounds(uiElement))
        {
            uiElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, (new System.TimeSpan(DateTime.Now.Ticks)).Milliseconds, MouseButton.Left) { RoutedEvent = SingleClickEvent });
        }
        else if (clickCount >= 2)
        {
            uiElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, (new System.TimeSpan(DateTime.Now.Ticks)).Milliseconds, MouseButton.Left) { RoutedEvent = DoubleClickEvent });
        }
        SetClickCount(uiElement, 0);
        SetMousePositionDelta(uiElement, null);
    }

    /// <summary>
    /// The Add/Remove handler pairs let XAML attach SingleClick and DoubleClick handlers; objects
    /// that are not UIElements are silently ignored.
    /// </summary>
    public static void AddSingleClickHandler(DependencyObject dependencyObject, MouseButtonEventHandler handler)
    {
        if (!(dependencyObject is UIElement uiElement))
        {
            return;
        }

        uiElement.AddHandler(SingleClickEvent, handler);
    }
    public static void RemoveSingleClickHandler(DependencyObject dependencyObject, MouseButtonEventHandler handler)
    {
        if (!(dependencyObject is UIElement uiElement))
        {
            return;
        }

        uiElement.RemoveHandler(SingleClickEvent, handler);
    }

    public static void AddDoubleClickHandler(DependencyObject dependencyObject, MouseButtonEventHandler handler)
    {
        if (!(dependencyObject is UIElement uiElement))
        {
            return;
        }
        uiElement.AddHandler(DoubleClickEvent, handler);
    }

    public static void RemoveDoubleClickHandler(DependencyObject dependencyObject, MouseButtonEventHandler handler)
    {
        if (!(dependencyObject is UIElement uiElement))
        {
            return;
        }

        uiElement.RemoveHandler(DoubleClickEvent, handler);
    }

            #endregion
                #region ActLikeMouseOver
    public static bool GetActLikeMouseOver(DependencyObject obj)
    {
        return (bool)obj.GetValue(ActLikeMouseOverProperty);
    }

    public static void SetActLikeMouseOver(DependencyObject obj, bool value)
    {
        obj.SetValue(ActLikeMouseOverProperty, value);
    }
    /// <summary>
    /// No change callback is registered, so this flag has no effect of its own in this class; it
    /// only holds a value for others to read.
    /// </summary>
    public static readonly DependencyProperty ActLikeMouseOverProperty =
        DependencyProperty.RegisterAttached("ActLikeMouseOver", typeof(bool), typeof(ControlService), new PropertyMetadata(false));
                #endregion

                #region AutomationIdHelper
    public static string GetAutomationIdHelper(DependencyObject obj)
    {
        return (string)obj.GetValue(AutomationIdHelperProperty);
    }

    public static void SetAutomationIdHelper(DependencyObject obj, string value)
    {
        obj.SetValue(AutomationIdHelperProperty, value);
    }
    /// <summary>
    /// Likewise only a stored string, defaulting to empty, with no callback.
    /// </summary>
    public static readonly DependencyProperty AutomationIdHelperProperty =
        DependencyProperty.RegisterAttached("AutomationIdHelper", typeof(string), typeof(ControlService), new PropertyMetadata(""));
                #endregion

                #region AutoBringIntoViewOnExpand
    public static bool GetAutoBringIntoViewOnExpand(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoBringIntoViewOnExpandProperty);
    }

    public static void SetAutoBringIntoViewOnExpand(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoBringIntoViewOnExpandProperty, value);
    }

    public static readonly DependencyProperty AutoBringIntoViewOnExpandProperty =
    DependencyProperty.RegisterAttached("AutoBringIntoViewOnExpand",
        typeof(bool), typeof(ControlService), new PropertyMetadata(OnAutoBringIntoViewOnExpandChanged));

    private static void OnAutoBringIntoViewOnExpandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs changeEvent)
    {
        if (!(obj is FrameworkElement frameworkElement))
        {
            return;
        }

        // Removing first keeps a single handler per element across repeated sets.
        frameworkElement.SizeChanged -= AutoBringIntoViewOnExpand_SizeChanged;

        if ((bool)changeEvent.NewValue)
        {
            frameworkElement.SizeChanged += AutoBringIntoViewOnExpand_SizeChanged;
        }
    }

    private static void AutoBringIntoViewOnExpand_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Any size change that does not reduce the height, including a width-only change, brings
        // the element that raised the event into view; shrinking is ignored.
        if (!(e.OriginalSource is FrameworkElement requestor) || (e.PreviousSize.Height > e.NewSize.Height))
        {
            return;
        }

        requestor.BringIntoView();
    }
                    #endregion
}
