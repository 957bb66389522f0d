/*
 * Lets XAML attach window behaviours to a Window or to title-bar elements through attached
 * properties. These swap the WindowChrome between a maximized and a windowed variant, hide or dim
 * elements by window state or activation, toggle maximize on double-click, and drag the window
 * from an element. Each property's change callback wires event handlers or bindings onto the
 * target. Those handlers later read the current attached values back from the window instead of
 * keeping copies. Event handlers are static and are removed before being added, so repeated
 * changes leave one subscription.
 */
namespace DentalGUIHelper;

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shell;

public class WindowTitleBarHelper
{
    #region Custom Chrome Properties
    /// <summary>
    /// Chrome used while the window is maximized; shares its change callback with
    /// WindowedCustomChrome, so a change to either re-evaluates both.
    /// </summary>
    public static readonly DependencyProperty FullscreenCustomChromeProperty = DependencyProperty.RegisterAttached(
        "FullscreenCustomChrome", typeof(WindowChrome), typeof(WindowTitleBarHelper),
        new PropertyMetadata { PropertyChangedCallback = CustomChromeChanged });

    public static WindowChrome GetFullscreenCustomChrome(DependencyObject obj)
    {
        return (WindowChrome)obj.GetValue(FullscreenCustomChromeProperty);
    }

    public static void SetFullscreenCustomChrome(DependencyObject obj, WindowChrome value)
    {
        obj.SetValue(FullscreenCustomChromeProperty, value);
    }

    /// <summary>
    /// Chrome used in every non-maximized state, Normal and Minimized alike.
    /// </summary>
    public static readonly DependencyProperty WindowedCustomChromeProperty = DependencyProperty.RegisterAttached(
        "WindowedCustomChrome", typeof(WindowChrome), typeof(WindowTitleBarHelper),
        new PropertyMetadata { PropertyChangedCallback = CustomChromeChanged });

    public static WindowChrome GetWindowedCustomChrome(DependencyObject obj)
    {
        return (WindowChrome)obj.GetValue(WindowedCustomChromeProperty);
    }

    public static void SetWindowedCustomChrome(DependencyObject obj, WindowChrome value)
    {
        obj.SetValue(WindowedCustomChromeProperty, value);
    }

    /// <summary>
    /// Ignores non-Window targets and a new value that is the same object as the old one. A loaded
    /// window is set up at once; an unloaded one is set up from the Loaded handler, which reads
    /// both values afresh then. When both values are null on an unloaded window, any pending Loaded
    /// handler is dropped.
    /// </summary>
    private static void CustomChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window ||
            e.NewValue as WindowChrome == e.OldValue as WindowChrome)
        {
            return;
        }

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);

        if (window.IsLoaded == true)
        {
            InitializeCustomChrome(window, fullscreenChrome, windowedChrome);
        }
        else if (fullscreenChrome != null || windowedChrome != null)
        {
            // Removing before adding keeps a single Loaded subscription when both chrome
            // properties are set one after the other before load.
            window.Loaded -= CustomChrome_Loaded;
            window.Loaded += CustomChrome_Loaded;
        }
        else
        {
            window.Loaded -= CustomChrome_Loaded;
        }
    }

    /// <summary>
    /// Reads the chrome values as they stand at load time, so the last pair assigned before loading
    /// is the one applied.
    /// </summary>
    private static void CustomChrome_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Window window)
        {
            // Defensive programming so we never crash if this event is somehow attached to something else.
            return;
        }

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);
        InitializeCustomChrome(window, fullscreenChrome, windowedChrome);
    }

    /// <summary>
    /// Hooks StateChanged so every later maximize or restore picks the chrome again, then applies
    /// the chrome for the current state immediately; does nothing while neither chrome is set.
    /// </summary>
    private static void InitializeCustomChrome(Window window, WindowChrome fullscreenChrome, WindowChrome windowedChrome)
    {
        // Defensive programming so we never crash if something is trying to get funky.
        if (window == null ||
            fullscreenChrome == null && windowedChrome == null)
        {
            return;
        }

        window.StateChanged -= CustomChrome_StateChanged;
        window.StateChanged += CustomChrome_StateChanged;
        SetupCustomChrome(window, fullscreenChrome, windowedChrome);
    }

    /// <summary>
    /// Re-reads both attached values on each state change, so values changed after load are
    /// honoured at the next maximize or restore.
    /// </summary>
    private static void CustomChrome_StateChanged(object sender, EventArgs e)
    {
        if (sender is not Window window)
        {
            // Defensive programming so we never crash if this event is somehow attached to something else.
            return;
        }

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);
        SetupCustomChrome(window, fullscreenChrome, windowedChrome);
    }

    private static void SetupCustomChrome(Window window, WindowChrome fullscreenChrome, WindowChrome windowedChrome)
    {
        // Defensive programming so we never crash if something is trying to get funky.
        if (window == null ||
            fullscreenChrome == null && windowedChrome == null)
        {
            return;
        }

        // Example: with only FullscreenCustomChrome set, maximizing applies it, and restoring
        // selects the null windowed chrome, which takes the ClearValue branch.
        WindowChrome chrome = window.WindowState == WindowState.Maximized ?
            fullscreenChrome :
            windowedChrome;
        if (chrome != null)
        {
            window.SetValue(WindowChrome.WindowChromeProperty, chrome);
        }
        else
        {
            // ClearValue removes only the locally set chrome, so a value from a style or the
            // property default takes over.
            window.ClearValue(WindowChrome.WindowChromeProperty);
        }
    }
    #endregion

    #region Custom Title Bar Properties
    /// <summary>
    /// Tri-state: true shows the element only when the window is not maximized, false shows it only
    /// when maximized, null removes the Visibility binding. The window is looked up only when the
    /// value changes, so an element not yet inside a window gets no binding.
    /// </summary>
    public static readonly DependencyProperty VisibleOnlyInWindowedStateProperty = DependencyProperty.RegisterAttached(
        "VisibleOnlyInWindowedState", typeof(bool?), typeof(WindowTitleBarHelper),
        new PropertyMetadata
        {
            DefaultValue = null,
            PropertyChangedCallback = (obj, changeEvent) =>
                {
                    if (obj is not UIElement element ||
                        Equals(changeEvent.NewValue as bool?, changeEvent.OldValue as bool?))
                    {
                        return;
                    }

                    var window = Window.GetWindow(element);
                    if (window == null)
                    {
                        return;
                    }

                    // Example: b = true gives Invert = false, so Maximized converts to Collapsed
                    // and Normal to Visible; b = false swaps both results.
                    if ((changeEvent.NewValue is bool b))
                    {
                        var binding = new Binding
                        {
                            Source = window,
                            Path = new PropertyPath(Window.WindowStateProperty),
                            Converter = new WindowedToVisibleConverter()
                            {
                                Invert = !(b)
                            }
                        };
                        // The binding replaces any local Visibility on the element; ClearBinding
                        // later leaves no local Visibility value behind.
                        BindingOperations.SetBinding(element, UIElement.VisibilityProperty, binding);
                    }
                    else
                    {
                        BindingOperations.ClearBinding(element, UIElement.VisibilityProperty);
                    }
                }
        });

    public static bool? GetVisibleOnlyInWindowedState(DependencyObject obj)
    {
        return (bool?)obj.GetValue(VisibleOnlyInWindowedStateProperty);
    }

    public static void SetVisibleOnlyInWindowedState(DependencyObject obj, bool? value)
    {
        obj.SetValue(VisibleOnlyInWindowedStateProperty, value);
    }

    /// <summary>
    /// When true, binds Opacity to the window's IsActive, so the element is fully opaque in the
    /// active window and dimmed otherwise; false removes the binding. As with
    /// VisibleOnlyInWindowedState, the element must already be inside a window when the value
    /// changes.
    /// </summary>
    public static readonly DependencyProperty AutoOpacityByFocusProperty = DependencyProperty.RegisterAttached(
        "AutoOpacityByFocus", typeof(bool), typeof(WindowTitleBarHelper),
        new PropertyMetadata
        {
            DefaultValue = false,
            PropertyChangedCallback = (obj, changeEvent) =>
                {
                    if (obj is not UIElement element ||
                        Equals(changeEvent.NewValue, changeEvent.OldValue))
                    {
                        return;
                    }

                    var window = Window.GetWindow(element);
                    if (window == null)
                    {
                        return;
                    }

                    if ((bool)changeEvent.NewValue)
                    {
                        var binding = new Binding
                        {
                            Source = window,
                            Path = new PropertyPath(Window.IsActiveProperty),
                            Converter = new BoolToOpacityConverter()
                        };
                        BindingOperations.SetBinding(element, UIElement.OpacityProperty, binding);
                    }
                    else
                    {
                        BindingOperations.ClearBinding(element, UIElement.OpacityProperty);
                    }
                }
        });

    public static bool? GetAutoOpacityByFocus(DependencyObject obj)
    {
        return (bool?)obj.GetValue(AutoOpacityByFocusProperty);
    }

    public static void SetAutoOpacityByFocus(DependencyObject obj, bool? value)
    {
        obj.SetValue(AutoOpacityByFocusProperty, value);
    }

    /// <summary>
    /// Plain stored value with no change callback; no code in this class reads it.
    /// </summary>
    public static readonly DependencyProperty MarginForModalOverlayWindowsProperty = DependencyProperty.RegisterAttached(
        "MarginForModalOverlayWindows", typeof(Thickness?), typeof(WindowTitleBarHelper),
        new PropertyMetadata(null));

    public static Thickness? GetMarginForModalOverlayWindows(DependencyObject obj)
    {
        return (Thickness?)obj.GetValue(MarginForModalOverlayWindowsProperty);
    }

    public static void SetMarginForModalOverlayWindows(DependencyObject obj, Thickness? value)
    {
        obj.SetValue(MarginForModalOverlayWindowsProperty, value);
    }

    /// <summary>
    /// Maps WindowState to Visibility: Maximized counts as true before Invert is applied, and a
    /// final true gives Collapsed.
    /// </summary>
    private class WindowedToVisibleConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-WindowState value returns UnsetValue, so the binding falls back to its
            // FallbackValue or the property default.
            if (value is not WindowState)
            {
                return DependencyProperty.UnsetValue;
            }

            bool result = ((WindowState)value == WindowState.Maximized);
            result = this.Invert ? !result : result;
            return result ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Bindings using this converter are one-way in effect; DoNothing leaves the window's state
        /// untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Example: an active window (true) gives 1.0, an inactive one 0.72, and a non-bool source
    /// UnsetValue.
    /// </summary>
    private class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not bool)
            {
                return DependencyProperty.UnsetValue;
            }
            return (bool)value ? 1.0 : 0.72;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
    #endregion

    #region Misc. Property
    /// <summary>
    /// When true, a double-click with any mouse button on the element toggles the window between
    /// Maximized and Normal.
    /// </summary>
    public static readonly DependencyProperty HandleDoubleClickAsMaximizeRestoreProperty = DependencyProperty.RegisterAttached(
        "HandleDoubleClickAsMaximizeRestore", typeof(bool), typeof(WindowTitleBarHelper),
        new PropertyMetadata
        {
            DefaultValue = false,
            PropertyChangedCallback = (obj, changeEvent) =>
                {
                    if (obj is not UIElement element ||
                        Equals(changeEvent.NewValue, changeEvent.OldValue))
                    {
                        return;
                    }

                    // The handler is always removed first, so turning the property off, or setting
                    // true twice, never leaves two handlers.
                    element.MouseDown -= HandleDoubleClickAsMaximizeRestore_MouseDown;
                    if ((bool)changeEvent.NewValue)
                    {
                        element.MouseDown += HandleDoubleClickAsMaximizeRestore_MouseDown;
                    }
                }
        });

    public static bool GetHandleDoubleClickAsMaximizeRestore(DependencyObject obj)
    {
        return (bool)obj.GetValue(HandleDoubleClickAsMaximizeRestoreProperty);
    }

    public static void SetHandleDoubleClickAsMaximizeRestore(DependencyObject obj, bool? value)
    {
        obj.SetValue(HandleDoubleClickAsMaximizeRestoreProperty, value);
    }

    /// <summary>
    /// Only ClickCount 2 acts: the first click of a pair (1) and a third click (3) are ignored, so
    /// one double-click toggles once.
    /// </summary>
    private static void HandleDoubleClickAsMaximizeRestore_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount != 2)
        {
            return;
        }
        if (sender is not UIElement userControl)
        {
            return;
        }
        Window window = Window.GetWindow(userControl);
        if (window == null)
        {
            return;
        }
        // canMaximize is false only when all three hold: the window's ResizeMode is NoResize,
        // MaximizeBehavior.GetIsAttached returns true, and GetResizeModeWhenNotMaximized is also
        // NoResize. Example: a NoResize window without MaximizeBehavior still toggles.
        bool isMaxbox = MaximizeBehavior.GetIsAttached(window);
        bool canMaximize = window.ResizeMode != ResizeMode.NoResize || !isMaxbox || MaximizeBehavior.GetResizeModeWhenNotMaximized(window) != ResizeMode.NoResize;
        if (window == null || !canMaximize)
        {
            return;
        }
        bool maximized = window.WindowState == WindowState.Maximized;
        // A minimized window is treated as not maximized, so a double-click maximizes it.
        window.WindowState = maximized ? WindowState.Normal : WindowState.Maximized;
    }
    #endregion

    #region Custom Title Bar Drag Source Capabilities
    /// <summary>
    /// When true, pressing the left mouse button on the element starts a window drag; false removes
    /// that handler.
    /// </summary>
    public static readonly DependencyProperty IsWindowDragSourceProperty = DependencyProperty.RegisterAttached(
        "IsWindowDragSource", typeof(bool), typeof(WindowTitleBarHelper),
            new PropertyMetadata { PropertyChangedCallback = IsWindowDragSourceChanged });

    public static void SetIsWindowDragSource(UIElement target, bool value)
    {
        target.SetValue(IsWindowDragSourceProperty, value);
    }

    public static bool GetIsWindowDragSource(UIElement target)
    {
        return (bool)target.GetValue(IsWindowDragSourceProperty);
    }

    private static void IsWindowDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Non-bool values and non-UIElement targets are ignored.
        if (!(e.NewValue is bool value) ||
            d is not UIElement dragSource)
        {
            return;
        }

        if (value)
        {
            SetAsDragSource(dragSource);
        }
        else
        {
            UnsetAsDragSource(dragSource);
        }
    }

    /// <summary>
    /// Also callable from code without the attached property; a null element is ignored.
    /// </summary>
    public static void SetAsDragSource(UIElement dragSource)
    {
        if (dragSource == null)
        {
            return;
        }

        dragSource.MouseLeftButtonDown -= DragSource_MouseLeftButtonDown;
        dragSource.MouseLeftButtonDown += DragSource_MouseLeftButtonDown;
    }

    public static void UnsetAsDragSource(UIElement dragSource)
    {
        if (dragSource == null)
        {
            return;
        }

        dragSource.MouseLeftButtonDown -= DragSource_MouseLeftButtonDown;
    }

    /// <summary>
    /// DragMove requires the left button to be down, which holds inside a MouseLeftButtonDown
    /// handler, and it runs until the button is released; an element outside any window does
    /// nothing.
    /// </summary>
    private static void DragSource_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not UIElement dragSource)
        {
            // Defensive programming so we never crash if this event is somehow attached to something else.
            return;
        }

        Window.GetWindow(dragSource)?.DragMove();
    }
    #endregion
}
