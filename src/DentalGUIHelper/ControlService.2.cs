/*
 * Provides attached properties and routed events that WPF elements opt into from markup. Elements
 * in a window can receive the working-area size of the screen the window is on, plus a DPI-scaled
 * version of it. The list of those elements is kept on the window and refreshed when the window's
 * DPI changes or when it moves to a different screen. A click detector built on PreviewMouseDown,
 * a one-shot timer of the system double-click time and accumulated mouse movement raises
 * SingleClick or DoubleClick. A third feature brings an element into view when its height does not
 * shrink. All per-element and per-window state lives in private attached properties, so the class
 * itself holds no instance data.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using Size = System.Windows.Size;

namespace DentalGUIHelper;

// ReSharper disable once InconsistentNaming
public class ControlService : DependencyObject
{
    #region LastMouseDownPosition

    /// <summary>
    /// Position, relative to the element, of the most recent left-button press seen by the click
    /// detector; UpdateMousePositionDelta reads it to measure movement between presses.
    /// </summary>
    public static readonly DependencyProperty LastMouseDownPositionProperty = DependencyProperty.RegisterAttached("LastMouseDownPosition",
                                                                                                                   typeof(Point),
                                                                                                                   typeof(ControlService),
                                                                                                                   new UIPropertyMetadata(default(Point)));
    public static Point GetLastMouseDownPosition(DependencyObject obj) => (Point)obj.GetValue(LastMouseDownPositionProperty);
    public static void SetLastMouseDownPosition(DependencyObject obj, Point value) => obj.SetValue(LastMouseDownPositionProperty, value);

    #endregion

    #region UpdateBindableScreenSize

    /// <summary>
    /// Setting this to true makes the element a subscriber of its window's screen-size updates, and
    /// setting it to false removes it; the work is done in InitializeUpdateBindableScreenSize.
    /// </summary>
    public static readonly DependencyProperty UpdateBindableScreenSizeProperty = DependencyProperty.RegisterAttached("UpdateBindableScreenSize",
        typeof(bool),
        typeof(ControlService),
        new PropertyMetadata
        {
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                if (!(obj is FrameworkElement fe))
                {
                    return;
                }

                // Window.GetWindow needs the element to be in a window's tree, so an element that
                // is not loaded yet waits for Loaded and reuses the change event captured now.
                if (!fe.IsLoaded)
                {
                    fe.Loaded += (o, e) =>
                    {
                        InitializeUpdateBindableScreenSize(fe, changeEvent);
                    };
                    return;
                }
            
                InitializeUpdateBindableScreenSize(fe, changeEvent);
            }
        });
    public static bool GetUpdateBindableScreenSize(DependencyObject obj) => (bool)obj.GetValue(UpdateBindableScreenSizeProperty);
    public static void SetUpdateBindableScreenSize(DependencyObject obj, bool value) => obj.SetValue(UpdateBindableScreenSizeProperty, value);

    /// <summary>
    /// Kept on the Window, not on each element, so one pair of window event handlers serves every
    /// subscribing element in that window.
    /// </summary>
    private static readonly DependencyProperty ScreenChangeSubscriberListProperty = DependencyProperty.RegisterAttached("ScreenChangeSubscriberList",
        typeof(List<FrameworkElement>),
        typeof(ControlService),
        new PropertyMetadata(null));

    /// <summary>
    /// Hash of the screen the window was last seen on; 0 until ResetCurrentScreenHash first runs.
    /// It lets the LocationChanged handler tell a move within one screen from a move to another.
    /// </summary>
    private static readonly DependencyProperty CurrentScreenHashProperty = DependencyProperty.RegisterAttached("CurrentScreenHash",
        typeof(int),
        typeof(ControlService),
        new PropertyMetadata(0));

    /// <summary>
    /// Starts at the virtual screen width, covering all monitors, until UpdateScreenSize overwrites
    /// it with the current screen's working-area width.
    /// </summary>
    public static readonly DependencyProperty ScreenWidthProperty = DependencyProperty.RegisterAttached("ScreenWidth",
        typeof(double),
        typeof(ControlService),
        new PropertyMetadata(SystemParameters.VirtualScreenWidth));
    public static double GetScreenWidth(DependencyObject obj) => (double)obj.GetValue(ScreenWidthProperty);
    public static void SetScreenWidth(DependencyObject obj, double value) => obj.SetValue(ScreenWidthProperty, value);

    public static readonly DependencyProperty ScreenHeightProperty = DependencyProperty.RegisterAttached("ScreenHeight",
        typeof(double),
        typeof(ControlService),
        new PropertyMetadata(SystemParameters.VirtualScreenHeight));
    public static double GetScreenHeight(DependencyObject obj) => (double)obj.GetValue(ScreenHeightProperty);
    public static void SetScreenHeight(DependencyObject obj, double value) => obj.SetValue(ScreenHeightProperty, value);

    /// <summary>
    /// Defaults to the unscaled virtual screen width; after the first update it holds the
    /// working-area width divided by the DPI factor.
    /// </summary>
    public static readonly DependencyProperty ScreenWidthDpiScaledProperty = DependencyProperty.RegisterAttached("ScreenWidthDpiScaled",
        typeof(double),
        typeof(ControlService),
        new PropertyMetadata(SystemParameters.VirtualScreenWidth));
    public static double GetScreenWidthDpiScaled(DependencyObject obj) => (double)obj.GetValue(ScreenWidthDpiScaledProperty);
    public static void SetScreenWidthDpiScaled(DependencyObject obj, double value) => obj.SetValue(ScreenWidthDpiScaledProperty, value);

    public static readonly DependencyProperty ScreenHeightDpiScaledProperty = DependencyProperty.RegisterAttached("ScreenHeightDpiScaled",
        typeof(double),
        typeof(ControlService),
        new PropertyMetadata(SystemParameters.VirtualScreenHeight));
    public static double GetScreenHeightDpiScaled(DependencyObject obj) => (double)obj.GetValue(ScreenHeightDpiScaledProperty);
    public static void SetScreenHeightDpiScaled(DependencyObject obj, double value) => obj.SetValue(ScreenHeightDpiScaledProperty, value);

    /// <summary>
    /// Adds or removes one element in its window's subscriber list and attaches or detaches the
    /// window's DpiChanged and LocationChanged handlers to match.
    /// </summary>
    private static void InitializeUpdateBindableScreenSize(
        FrameworkElement frameworkElement,
        DependencyPropertyChangedEventArgs changeEvent
    )
    {
        Window? window = Window.GetWindow(frameworkElement);
        // An unchanged value, such as false set over the default false, returns without touching
        // the list or the handlers.
        if (window == null || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue)
        {
            return;
        }

        // A new list is created the first time a window gets a subscriber and is stored on the
        // window at the end of the method.
        List<FrameworkElement>? subscriberList = GetScreenChangeSubscriberList(window) ?? new List<FrameworkElement>();

        if ((bool)changeEvent.NewValue)
        {
            // The handlers are static methods, so removing before adding keeps exactly one
            // subscription per window however many elements subscribe.
            window.DpiChanged -= UpdateBindableScreenSize_OnDpiChanged;
            window.DpiChanged += UpdateBindableScreenSize_OnDpiChanged;

            window.LocationChanged -= UpdateBindableScreenSize_OnLocationChanged;
            window.LocationChanged += UpdateBindableScreenSize_OnLocationChanged;

            // The Contains check prevents the same element from being listed twice, so it is not
            // updated twice per event.
            if (!subscriberList.Contains(frameworkElement))
            {
                subscriberList.Add(frameworkElement);
            }

            // Records the current screen before the first LocationChanged arrives, so the first
            // move is compared against a real hash and not the default 0.
            ResetCurrentScreenHash(window);
            // Only the newly added element is updated here; the others already hold current
            // values.
            UpdateScreenSize(window, frameworkElement);
        }
        else
        {
            if (subscriberList.Contains(frameworkElement))
                subscriberList.Remove(frameworkElement);

            // The window handlers stay attached while any element remains subscribed and are
            // removed only when the list is empty.
            if (subscriberList.Count <= 0)
            {
                window.DpiChanged -= UpdateBindableScreenSize_OnDpiChanged;
                window.LocationChanged -= UpdateBindableScreenSize_OnLocationChanged;
            }
        }

        // Writes the list back, which is required when it was newly created above; for an existing
        // list it stores the same instance.
        SetScreenChangeSubscriberList(window, subscriberList);
    }

    /// <summary>
    /// Writes the four screen-size properties onto one element from the screen that WPFScreen
    /// reports for the window.
    /// </summary>
    private static void UpdateScreenSize(Window? window, FrameworkElement? frameworkElement)
    {
        if (window == null || frameworkElement == null)
        {
            return;
        }

        var screen = WPFScreen.GetScreenFrom(window);

        SetScreenWidth(frameworkElement, screen.WorkingArea.Width);
        SetScreenHeight(frameworkElement, screen.WorkingArea.Height);

        // Reads the element's horizontal and vertical DPI; 96 is treated as the unscaled baseline.
        SolverenSystemHelper.GetDPISettingsForFrameworkElement(out double dpiWidth, out double dpiHeight, frameworkElement);

        // Dividing by dpi/96 converts the working area to scaled units; for example, a working
        // width of 3840 at 144 DPI gives 3840 / 1.5 = 2560, and at 96 DPI the value is unchanged.
        SetScreenWidthDpiScaled(frameworkElement, screen.WorkingArea.Width / (dpiWidth / 96d));
        SetScreenHeightDpiScaled(frameworkElement, screen.WorkingArea.Height / (dpiHeight / 96d));
    }
    
    /// <summary>
    /// A DPI change can alter the scaled sizes even when the screen stays the same, so every
    /// subscriber in the window is refreshed.
    /// </summary>
    private static void UpdateBindableScreenSize_OnDpiChanged(
        object obj,
        DpiChangedEventArgs dpiEvent
    )
    {
        UpdateSubscribersScreenSize(obj as Window);
    }

    /// <summary>
    /// Refreshes every subscriber in the window; a window that has never had subscribers has no
    /// list and is skipped.
    /// </summary>
    private static void UpdateSubscribersScreenSize(Window? window)
    {
        if (window == null)
        {
            return;
        }

        List<FrameworkElement>? subscriberList = GetScreenChangeSubscriberList(window);
        if (subscriberList == null)
        {
            return;
        }

        foreach (FrameworkElement frameworkElement in subscriberList)
        {
            UpdateScreenSize(window, frameworkElement);
        }
    }

    /// <summary>
    /// LocationChanged fires on every move, so subscribers are refreshed only when the screen hash
    /// changes, meaning the window now belongs to a different screen.
    /// </summary>
    private static void UpdateBindableScreenSize_OnLocationChanged(
        object obj,
        EventArgs e
    )
    {
        var window = obj as Window;

        // The old hash must be read before ResetCurrentScreenHash overwrites it, or the comparison
        // below could never detect a change.
        int prevScreenHash = GetCurrentScreenHash(window);
        ResetCurrentScreenHash(window);

        if (prevScreenHash != GetCurrentScreenHash(window))
        {
            UpdateSubscribersScreenSize(window);
        }
    }

    /// <summary>
    /// Stores the hash of the window's current screen; the value is only compared for equality,
    /// never interpreted.
    /// </summary>
    private static void ResetCurrentScreenHash(Window? window)
    {
        if (window == null)
        {
            return;
        }

        var currentScreen = WPFScreen.GetScreenFrom(window);
        SetCurrentScreenHash(window, currentScreen.GetHashCode());
    }
    
    private static List<FrameworkElement>? GetScreenChangeSubscriberList(DependencyObject obj) => (List<FrameworkElement>)obj.GetValue(ScreenChangeSubscriberListProperty);
    private static void SetScreenChangeSubscriberList(DependencyObject obj, List<FrameworkElement> value) => obj.SetValue(ScreenChangeSubscriberListProperty, value);
    
    private static int GetCurrentScreenHash(DependencyObject? obj) => (int)obj.GetValue(CurrentScreenHashProperty);
    private static void SetCurrentScreenHash(DependencyObject obj, int value) => obj.SetValue(CurrentScreenHashProperty, value);

    #endregion

    #region SingleClickEvent DoubleClickEvent

    /// <summary>
    /// One-shot timer per element that waits one system double-click interval after the first press
    /// before the pending clicks are evaluated.
    /// </summary>
    private static readonly DependencyProperty ClickTimerProperty = DependencyProperty.RegisterAttached("ClickTimer",
                                                                                                         typeof(System.Timers.Timer),
                                                                                                         typeof(ControlService),
                                                                                                         new UIPropertyMetadata(null));
    private static System.Timers.Timer GetClickTimer(DependencyObject uiElement) => uiElement.GetValue(ClickTimerProperty) as System.Timers.Timer;
    private static void SetClickTimer(DependencyObject obj, System.Timers.Timer value) => obj.SetValue(ClickTimerProperty, value);

    /// <summary>
    /// Number of left presses in the current click sequence; HandleClicks resets it to 0 after each
    /// evaluation.
    /// </summary>
    private static readonly DependencyProperty ClickCountProperty = DependencyProperty.RegisterAttached("ClickCount",
                                                                                                        typeof(int),
                                                                                                        typeof(ControlService),
                                                                                                        new UIPropertyMetadata(0));
    private static int GetClickCount(DependencyObject obj) => (int)obj.GetValue(ClickCountProperty);
    private static void SetClickCount(DependencyObject obj, int value) => obj.SetValue(ClickCountProperty, value);

    /// <summary>
    /// Movement summed over the presses of the current sequence; null means no press has been
    /// recorded since the last reset.
    /// </summary>
    private static readonly DependencyProperty MousePositionDeltaProperty = DependencyProperty.RegisterAttached("MousePositionDelta",
                                                                                                                typeof(Point?),
                                                                                                                typeof(ControlService),
                                                                                                                new UIPropertyMetadata(null));
    private static Point? GetMousePositionDelta(DependencyObject obj) => (Point?)obj.GetValue(MousePositionDeltaProperty);
    private static void SetMousePositionDelta(DependencyObject obj, Point? value) => obj.SetValue(MousePositionDeltaProperty, value);

    /// <summary>
    /// Guard flag that lets a click sequence be evaluated once, whether the evaluation comes from
    /// an immediate double click or from the timer.
    /// </summary>
    private static readonly DependencyProperty EvaluateClickProperty = DependencyProperty.RegisterAttached("EvaluateClick",
                                                                                                            typeof(bool),
                                                                                                            typeof(ControlService),
                                                                                                            new UIPropertyMetadata(false));
    private static bool GetEvaluateClick(DependencyObject obj) => (bool)obj.GetValue(EvaluateClickProperty);
    private static void SetEvaluateClick(DependencyObject obj, bool value) => obj.SetValue(EvaluateClickProperty, value);

    /// <summary>
    /// Turns the SingleClick and DoubleClick detection on or off for a UIElement.
    /// </summary>
    public static readonly DependencyProperty HandleCustomClickEventsProperty = DependencyProperty.RegisterAttached("HandleCustomClickEvents",
                                                                                                                    typeof(bool),
                                                                                                                    typeof(ControlService),
                                                                                                                    new UIPropertyMetadata(false) { PropertyChangedCallback = HandleCustomClickEventsChanged });
    public static bool GetHandleCustomClickEvents(DependencyObject obj) => (bool)obj.GetValue(HandleCustomClickEventsProperty);
    public static void SetHandleCustomClickEvents(DependencyObject obj, bool value) => obj.SetValue(HandleCustomClickEventsProperty, value);

    private static void HandleCustomClickEventsChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e
    )
    {
        // Non-UIElement targets are ignored, so the handlers below are attached only to elements
        // that can receive mouse input.
        if (e.NewValue == e.OldValue
            || !(d is UIElement uiElement))
        {
            return;
        }

        // Removing first keeps the PreviewMouseDown handler from being attached twice when the
        // property is set to true again.
        uiElement.PreviewMouseDown -= UiElement_PreviewMouseDown;

        System.Timers.Timer? clickTimer = GetClickTimer(uiElement);

        if ((bool)e.NewValue)
        {
            uiElement.PreviewMouseDown += UiElement_PreviewMouseDown;
        }
        else
        {
            // On disable, the timer is stopped and cleared from the element, so a later enable
            // builds a fresh timer through GetClickTimerOrCreateIfItDoesntExistYet.
            if (clickTimer != null)
            {
                clickTimer.Stop();
                clickTimer = null;

                SetClickTimer(uiElement, clickTimer);
            }
        }
    }

    /// <summary>
    /// Counts left presses and decides whether to raise a double click at once or let the timer
    /// decide later.
    /// </summary>
    private static void UiElement_PreviewMouseDown(
        object sender,
        MouseButtonEventArgs e
    )
    {
        // Only left-button presses count, and the property is checked again because the handler
        // can still be attached while detection is off.
        if (sender is not UIElement uiElement
            || e.LeftButton != MouseButtonState.Pressed
            || !GetHandleCustomClickEvents(uiElement))
        {
            return;
        }

        // Must run before the count check, so IsWithinDoubleClickBounds sees the movement that
        // includes this press.
        UpdateMousePositionDelta(uiElement, e.GetPosition(uiElement));
        int clickCount = GetClickCount(uiElement);
        SetClickCount(uiElement, ++clickCount);
        
        // A second press inside the double-click area is settled immediately as a DoubleClick
        // without waiting for the timer.
        if (clickCount >= 2 && IsWithinDoubleClickBounds(uiElement))
        {
            SetEvaluateClick(uiElement, true);
            HandleClicks(uiElement);
            return;
        }
        else
        {
            // The first press, or a later press that moved too far, starts the timer if it is not
            // running; an already running timer keeps its original deadline.
            System.Timers.Timer? clickTimer = GetClickTimerOrCreateIfItDoesntExistYet(uiElement);

            if (clickTimer is { Enabled: false })
            {
                clickTimer.Start();
            }
        }
        
        // The immediate double-click path returns before this line, so it records the press
        // position only for presses still waiting on the timer.
        SetLastMouseDownPosition(uiElement, e.GetPosition(uiElement));
    }

    /// <summary>
    /// Returns the element's stored timer, creating and storing one on first use so later presses
    /// reuse the same instance and its Elapsed handler.
    /// </summary>
    private static System.Timers.Timer GetClickTimerOrCreateIfItDoesntExistYet(DependencyObject uiElement)
    {
        System.Timers.Timer? clickTimer = GetClickTimer(uiElement);
        if (clickTimer != null)
        {
            return clickTimer;
        }

        // The interval is the system double-click time in milliseconds, and AutoReset false makes
        // each Start produce a single Elapsed event.
        clickTimer = new System.Timers.Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
        clickTimer.AutoReset = false;

        // System.Timers.Timer raises Elapsed on a thread-pool thread, while dependency properties
        // and RaiseEvent must be used on the element's UI thread.
        clickTimer.Elapsed += delegate(object sender, ElapsedEventArgs _)
        {
            clickTimer.Enabled = false;

            // Dispatcher.Invoke runs the evaluation synchronously on the element's UI thread.
            uiElement.Dispatcher.Invoke(new Action(() =>
            {
                // Detection may have been switched off while the timer was pending; in that case
                // no click event is raised.
                if (!GetHandleCustomClickEvents(uiElement)) return;

                SetEvaluateClick(uiElement, true);
                HandleClicks(uiElement);
            }));
        };

        SetClickTimer(uiElement, clickTimer);
        return clickTimer;
    }

    /// <summary>
    /// Adds the movement since the previous press to the running delta. Example: a first press at
    /// (10,10) gives a delta of (0,0); a second press at (13,8) gives (0 + 10 - 13, 0 + 10 - 8) =
    /// (-3, 2).
    /// </summary>
    private static void UpdateMousePositionDelta(
        UIElement? uiElement,
        Point mousePosition
    )
    {
        Point? mousePositionDelta = GetMousePositionDelta(uiElement);
        // A null delta marks the first press of a sequence, so it starts at zero and the previous
        // position is not used.
        if (mousePositionDelta == null)
        {
            mousePositionDelta = new Point(0, 0);
        }
        else
        {
            var lastPosition = GetLastMouseDownPosition(uiElement);
            mousePositionDelta = mousePositionDelta.Value with
            {
                X = mousePositionDelta.Value.X + (lastPosition.X - mousePosition.X),
                Y = mousePositionDelta.Value.Y + (lastPosition.Y - mousePosition.Y)
            };
        }

        // The current press becomes the reference point for the next press in the sequence.
        SetLastMouseDownPosition(uiElement, mousePosition);
        SetMousePositionDelta(uiElement, mousePositionDelta);
    }

    /// <summary>
    /// True when the summed movement fits the system double-click rectangle on each axis
    /// separately, or when no movement has been recorded yet.
    /// </summary>
    private static bool IsWithinDoubleClickBounds(UIElement? uiElement)
    {
        if (uiElement == null)
        {
            return false;
        }

        Point? mousePositionDelta = GetMousePositionDelta(uiElement);
        if (mousePositionDelta == null)
        {
            return true;
        }

        // Continuing the example, a delta of (-3, 2) checked against a 4 by 4 rectangle passes
        // because |-3| <= 4 and |2| <= 4.
        Size doubleClickSize = new Size(System.Windows.Forms.SystemInformation.DoubleClickSize.Width, System.Windows.Forms.SystemInformation.DoubleClickSize.Height);
        return Math.Abs(mousePositionDelta.Value.X) <= doubleClickSize.Width &&
               Math.Abs(mousePositionDelta.Value.Y) <= doubleClickSize.Height;
    }
    
    /// <summary>
    /// Raises at most one click event per sequence and then resets the count and delta for the next
    /// sequence.
    /// </summary>
    private static void HandleClicks(object sender)
    {
        // The EvaluateClick flag is cleared on first entry, so a second call for the same
        // sequence, from the timer or from a press, returns here.
        if (sender is not UIElement uiElement || !GetEvaluateClick(uiElement))
        {
            return;
        }

        SetEvaluateClick(uiElement, false);

        // Stops a pending timer so the sequence just settled is not evaluated again when its
        // interval runs out.
        System.Timers.Timer? clickTimer = GetClickTimer(uiElement);
        if (clickTimer != null)
        {
            clickTimer.Stop();
            SetClickTimer(uiElement, clickTimer);
        }

        int clickCount = GetClickCount(uiElement);
        // One press, or several presses that drifted outside the double-click area, is reported as
        // a single click; this is how a moved second press ends up as a SingleClick when the timer
        // fires.
        if (clickCount == 1 || !IsWithinDoubleClickBounds(uiElement))
        {
            // The timestamp argument is the millisecond component, 0 to 999, of the current time.
            uiElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left)
            {
                RoutedEvent = SingleClickEvent
            });
        }
        else if (clickCount >= 2)
        {
            uiElement.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, new TimeSpan(DateTime.Now.Ticks).Milliseconds, MouseButton.Left)
            {
                RoutedEvent = DoubleClickEvent
            });
        }

        // The count is reset to 0 and the delta is reset to null, the default of Point?, so the
        // next press starts a new sequence at (0,0).
        SetClickCount(uiElement, 0);
        SetMousePositionDelta(uiElement, default);
    }

    /// <summary>
    /// Bubbling routed event, so handlers on ancestors also receive clicks detected on their
    /// children.
    /// </summary>
    public static readonly RoutedEvent SingleClickEvent = EventManager.RegisterRoutedEvent("SingleClick",
                                                                                            RoutingStrategy.Bubble,
                                                                                            typeof(MouseButtonEventHandler),
                                                                                            typeof(ControlService));
    /// <summary>
    /// Attached-event accessor used when a handler is declared in XAML; targets that are not
    /// UIElements are silently ignored.
    /// </summary>
    public static void AddSingleClickHandler(
        DependencyObject? dependencyObject,
        MouseButtonEventHandler? handler
    )
    {
        if (!(dependencyObject is UIElement uiElement))
            return;

        uiElement.AddHandler(SingleClickEvent, handler);
    }
    public static void RemoveSingleClickHandler(
        DependencyObject? dependencyObject,
        MouseButtonEventHandler? handler
    )
    {
        if (!(dependencyObject is UIElement uiElement))
            return;

        uiElement.RemoveHandler(SingleClickEvent, handler);
    }

    /// <summary>
    /// Bubbling routed event raised when two presses fall within the double-click time and area.
    /// </summary>
    public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick",
                                                                                            RoutingStrategy.Bubble,
                                                                                            typeof(MouseButtonEventHandler),
                                                                                            typeof(ControlService));
    public static void AddDoubleClickHandler(
        DependencyObject? dependencyObject,
        MouseButtonEventHandler? handler
    )
    {
        if (!(dependencyObject is UIElement uiElement))
            return;

        uiElement.AddHandler(DoubleClickEvent, handler);
    }
    public static void RemoveDoubleClickHandler(
        DependencyObject? dependencyObject,
        MouseButtonEventHandler? handler
    )
    {
        if (!(dependencyObject is UIElement uiElement))
            return;

        uiElement.RemoveHandler(DoubleClickEvent, handler);
    }

    #endregion

    #region ActLikeMouseOver

    /// <summary>
    /// Used to set whether a visual UIElement should always act like it is moused over
    /// </summary>
    public static readonly DependencyProperty ActLikeMouseOverProperty = DependencyProperty.RegisterAttached("ActLikeMouseOver",
                                                                                                              typeof(bool),
                                                                                                              typeof(ControlService),
                                                                                                              new PropertyMetadata(false));

    /// <summary>
    /// Used to get whether a visual UIElement should always act like it is moused over
    /// </summary>
    public static bool GetActLikeMouseOver(DependencyObject obj) => (bool)obj.GetValue(ActLikeMouseOverProperty);

    /// <summary>
    /// Used to set whether a visual UIElement should always act like it is moused over
    /// </summary>
    public static void SetActLikeMouseOver(DependencyObject obj, bool value) => obj.SetValue(ActLikeMouseOverProperty, value);

    #endregion

    #region AutomationIdHelper

    /// <summary>
    /// Used to set the UIAutomation Id to the value in the ContentPresenter content
    /// Requires ContentTemplate for PropertyBrowser
    /// Usage:
    /// userControls:ControlService.AutomationIdHelper="{Binding Header, RelativeSource={RelativeSource TemplatedParent}}"
    /// </summary>
    public static readonly DependencyProperty AutomationIdHelperProperty = DependencyProperty.RegisterAttached("AutomationIdHelper",
                                                                                                                typeof(string),
                                                                                                                typeof(ControlService),
                                                                                                                new PropertyMetadata(""));

    /// <summary>
    /// Used to get the UIAutomation Id to the value in the ContentPresenter content
    /// Requires ContentTemplate for PropertyBrowser
    /// </summary>
    public static string GetAutomationIdHelper(DependencyObject obj) => (string)obj.GetValue(AutomationIdHelperProperty);

    /// <summary>
    /// Used to set the UIAutomation Id to the value in the ContentPresenter content
    /// Requires ContentTemplate for PropertyBrowser
    /// </summary>
    public static void SetAutomationIdHelper(DependencyObject obj, string value) => obj.SetValue(AutomationIdHelperProperty, value);

    #endregion

    #region AutoBringIntoViewOnExpand

    /// <summary>
    /// While true, the element's SizeChanged handler calls BringIntoView, for example so an
    /// expanding Expander scrolls its new content into view.
    /// </summary>
    public static readonly DependencyProperty AutoBringIntoViewOnExpandProperty = DependencyProperty.RegisterAttached("AutoBringIntoViewOnExpand",
                                                                                                                       typeof(bool),
                                                                                                                       typeof(ControlService),
                                                                                                                       new PropertyMetadata
                                                                                                                       {
                                                                                                                           PropertyChangedCallback = (obj, _) =>
                                                                                                                           {
                                                                                                                               if (!(obj is FrameworkElement expanderElement))
                                                                                                                                   return;

                                                                                                                               // Removing first means repeated true settings attach
                                                                                                                               // one handler, and a false setting leaves none.
                                                                                                                               expanderElement.SizeChanged -= AutoBringIntoViewOnExpand_SizeChanged;
                                                                                                                               if ((bool)_.NewValue)
                                                                                                                               {
                                                                                                                                   expanderElement.SizeChanged += AutoBringIntoViewOnExpand_SizeChanged;
                                                                                                                               }
                                                                                                                           }
                                                                                                                       });
    public static bool GetAutoBringIntoViewOnExpand(DependencyObject obj) => (bool)obj.GetValue(AutoBringIntoViewOnExpandProperty);
    public static void SetAutoBringIntoViewOnExpand(DependencyObject obj, bool value) => obj.SetValue(AutoBringIntoViewOnExpandProperty, value);
    /// <summary>
    /// Any size change that does not reduce the height, including a width-only change, brings the
    /// source element into view.
    /// </summary>
    private static void AutoBringIntoViewOnExpand_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A shrinking height, such as a collapse, is ignored, and so is a source that is not a
        // FrameworkElement.
        if (!(e.OriginalSource is FrameworkElement expanderElement)
            || e.PreviousSize.Height > e.NewSize.Height)
        {
            return;
        }

        expanderElement.BringIntoView();
    }
    #endregion
}
