/*
 * Attached properties that let a window and its title-bar elements react to the window's state.
 * The two WindowChrome properties feed one path: a change on a Window applies at once if the
 * window is loaded, or waits for Loaded. It then subscribes to StateChanged and, on each change,
 * puts the fullscreen chrome on a maximized window and the windowed chrome otherwise. The other
 * properties bind an element's Visibility to the window state or its Opacity to whether the window
 * is active, or toggle maximize and restore on a double-click. The Visibility and Opacity
 * properties find the window only at the moment the value changes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shell;

namespace DentalGUIHelper;

/// <summary>
/// Only static members are used, so the class acts as a holder for attached properties and their
/// handlers.
/// </summary>
public class WindowTitleBarHelper
{
    /// <summary>
    /// Chrome used while the owning Window is maximized. Setting it anywhere other than on a Window
    /// is ignored by CustomChromeChanged.
    /// </summary>
    public static readonly DependencyProperty FullscreenCustomChromeProperty =
        DependencyProperty.RegisterAttached(
            "FullscreenCustomChrome",
            typeof(WindowChrome),
            typeof(WindowTitleBarHelper),
            new PropertyMetadata()
            {
                PropertyChangedCallback = CustomChromeChanged
            });


    public static WindowChrome GetFullscreenCustomChrome(DependencyObject obj)
    {
        return (WindowChrome)obj.GetValue(FullscreenCustomChromeProperty);
    }
    public static void SetFullscreenCustomChrome(DependencyObject obj, WindowChrome value)
    {
        obj.SetValue(FullscreenCustomChromeProperty, value);
    }

    /// <summary>
    /// Chrome used for every state other than Maximized, which includes Normal and Minimized.
    /// </summary>
    public static readonly DependencyProperty WindowedCustomChromeProperty =
        DependencyProperty.RegisterAttached(
            "WindowedCustomChrome",
            typeof(WindowChrome),
            typeof(WindowTitleBarHelper),
            new PropertyMetadata()
            {
                PropertyChangedCallback = CustomChromeChanged
            });


    public static WindowChrome GetWindowedCustomChrome(DependencyObject obj)
    {
        return (WindowChrome)obj.GetValue(WindowedCustomChromeProperty);
    }
    public static void SetWindowedCustomChrome(DependencyObject obj, WindowChrome value)
    {
        obj.SetValue(WindowedCustomChromeProperty, value);
    }

    private static void CustomChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // WindowChrome has no equality operator, so this compares references. Assigning the same
        // instance again does nothing.
        if (d is not Window window || e.NewValue as WindowChrome == e.OldValue as WindowChrome) return;

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);

        // Before load the chrome is not applied. The handler is removed and then added, so
        // repeated changes leave exactly one Loaded subscription. It is not removed once it fires,
        // so every later Loaded runs the setup again.
        if (window.IsLoaded)
            InitializeCustomChrome(window, fullscreenChrome, windowedChrome);
        else if (fullscreenChrome != null || windowedChrome != null)
        {
            window.Loaded -= new RoutedEventHandler(CustomChrome_Loaded);
            window.Loaded += new RoutedEventHandler(CustomChrome_Loaded);
        }
        else
            window.Loaded -= new RoutedEventHandler(CustomChrome_Loaded);
    }

    private static void CustomChrome_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Window window) return;

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);

        InitializeCustomChrome(window, fullscreenChrome, windowedChrome);
    }

    private static void InitializeCustomChrome(Window? window, WindowChrome? fullscreenChrome, WindowChrome? windowedChrome)
    {
        // With neither chrome set there is nothing to choose between, and existing subscriptions
        // are left as they are.
        if (window == null || (fullscreenChrome == null && windowedChrome == null))
            return;

        // Removing before adding keeps a single StateChanged subscription when setup runs again,
        // for example on a second Loaded or another property change.
        window.StateChanged -= new EventHandler(CustomChrome_StateChanged);
        window.StateChanged += new EventHandler(CustomChrome_StateChanged);
        // StateChanged fires only on later changes, so the current state is applied here directly.
        CustomChrome_StateChanged(window, EventArgs.Empty);
    }

    private static void CustomChrome_StateChanged(object sender, EventArgs e)
    {
        if (sender is not Window window) return;

        WindowChrome fullscreenChrome = GetFullscreenCustomChrome(window);
        WindowChrome windowedChrome = GetWindowedCustomChrome(window);

        SetupCustomChrome(window, fullscreenChrome, windowedChrome);
    }

    private static void SetupCustomChrome(Window? window, WindowChrome? fullscreenChrome, WindowChrome? windowedChrome)
    {
        if(window == null || (fullscreenChrome == null && windowedChrome == null))
            return;

        // For example, a maximized window with only the windowed chrome set gets null here. The
        // WindowChrome value is then cleared, and the maximized window falls back to its default
        // frame.
        WindowChrome windowChrome = window.WindowState == WindowState.Maximized ? fullscreenChrome : windowedChrome;
        if (windowChrome != null)
            window.SetValue(WindowChrome.WindowChromeProperty, windowChrome);
        else
            window.ClearValue(WindowChrome.WindowChromeProperty);
    }


    public static readonly DependencyProperty VisibleOnlyInWindowedStateProperty =
        DependencyProperty.RegisterAttached(
            "VisibleOnlyInWindowedState",
            typeof(bool?),
            typeof(WindowTitleBarHelper),
            new PropertyMetadata()
            {
                DefaultValue = null,
                PropertyChangedCallback = (obj, changeEvent) =>
                {
                    // A null value or an unchanged value does nothing. Only UIElements take part.
                    if (obj is not UIElement uiElement || changeEvent.NewValue as bool? == changeEvent.OldValue as bool?)
                        return;

                    bool? newValue = changeEvent.NewValue as bool?;

                    // If the element is not yet inside a window, the change is dropped and is not
                    // tried again later.
                    Window window = Window.GetWindow(uiElement);
                    if (window == null) return;

                    // in case of empy visibility reset back to binding visibility of the element 
                    if (newValue == null)
                        BindingOperations.ClearBinding(uiElement, UIElement.VisibilityProperty);
                    else
                        BindingOperations.SetBinding(uiElement,
                                UIElement.VisibilityProperty,
                                new Binding
                                {
                                    Source = window,
                                    Path = new PropertyPath(Window.WindowStateProperty),
                                    Converter = new WindowedToVisibleConverter
                                    {
                                        Invert = !newValue.Value
                                    }
                                });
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
    /// With Invert false, Maximized gives Collapsed and any other state gives Visible. With Invert
    /// true this is swapped: Maximized gives Visible and Normal gives Collapsed. So a value of true
    /// shows the element only when it is not maximized.
    /// </summary>
    private class WindowedToVisibleConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-WindowState input yields UnsetValue, so Visibility falls back to its default
            // instead of a wrong value.
            if (value is not WindowState) return DependencyProperty.UnsetValue;

            bool isMaximized = (WindowState)value == WindowState.Maximized;
            isMaximized = Invert ? !isMaximized : isMaximized;

            return isMaximized ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The binding only reads the window state. A Visibility change is never written back to
        /// the window.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }



    /// <summary>
    /// A true value dims the element while its window is inactive. A false value removes the
    /// binding.
    /// </summary>
    public static readonly DependencyProperty AutoOpacityByFocusProperty =
         DependencyProperty.RegisterAttached(
             "AutoOpacityByFocus",
             typeof(bool),
             typeof(WindowTitleBarHelper),
             new PropertyMetadata()
             {
                 DefaultValue = false,
                 PropertyChangedCallback = (obj, changeEvent) =>
                 {
                     // Casting both values to bool is valid only because the default is false, so
                     // OldValue is never null.
                     if (obj is not UIElement uiElement || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue) return;

                     bool newValue = (bool)changeEvent.NewValue;

                     Window window = Window.GetWindow(uiElement);
                     if (window == null) return;

                     // ClearBinding clears the property value, so Opacity returns to its style or
                     // default value rather than to any earlier local value.
                     if (!newValue)
                         BindingOperations.ClearBinding(uiElement, UIElement.OpacityProperty);
                     else
                     {
                         Binding binding = new()
                         {
                             Source = window,
                             Path = new PropertyPath(Window.IsActiveProperty),
                             Converter = new BoolToOpacityConverter()
                         };
                         BindingOperations.SetBinding(uiElement, UIElement.OpacityProperty, binding);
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

    private class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not bool) return DependencyProperty.UnsetValue;

            // An active window gives full opacity (1). An inactive one gives 0.72.
            return (bool)value ? 1 : 0.72;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }



    /// <summary>
    /// Only stores a nullable Thickness. It has no change callback, so setting it starts no
    /// behaviour in this class.
    /// </summary>
    public static readonly DependencyProperty MarginForModalOverlayWindowsProperty =
   DependencyProperty.RegisterAttached(
        "MarginForModalOverlayWindows",
        typeof(Thickness?),
        typeof(WindowTitleBarHelper),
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
    /// A true value makes a double-click on the element toggle between maximized and normal.
    /// </summary>
    public static readonly DependencyProperty HandleDoubleClickAsMaximizeRestoreProperty =
        DependencyProperty.RegisterAttached(
            "HandleDoubleClickAsMaximizeRestore",
            typeof(bool),
            typeof(WindowTitleBarHelper),
            new PropertyMetadata()
            {
                DefaultValue = false,
                PropertyChangedCallback = (obj, changeEvent) =>
                {
                    if (obj is not UIElement uiElement || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue)
                        return;

                    // The handler is always removed first, so switching the value on twice never
                    // subscribes twice.
                    uiElement.MouseDown -= HandleDoubleClickAsMaximizeRestore_MouseDown;
                    if ((bool)changeEvent.NewValue)
                        uiElement.MouseDown += HandleDoubleClickAsMaximizeRestore_MouseDown;
                }
            });

    public static bool GetHandleDoubleClickAsMaximizeRestore(DependencyObject obj)
    {
        return (bool)obj.GetValue(HandleDoubleClickAsMaximizeRestoreProperty);
    }
    public static void SetHandleDoubleClickAsMaximizeRestore(DependencyObject obj, bool value)
    {
        obj.SetValue(HandleDoubleClickAsMaximizeRestoreProperty, value);
    }

    private static void HandleDoubleClickAsMaximizeRestore_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only the second press of a click sequence counts. Single clicks and third clicks
        // (ClickCount 3) pass through.
        if (e.ClickCount != 2 || sender is not UIElement uiElement) return;

        Window window = Window.GetWindow(uiElement);
        if (window == null) return;
        bool isAttached = MaximizeBehavior.GetIsAttached(window);
        // The window counts as resizable if its own ResizeMode allows resizing. It also counts if
        // MaximizeBehavior is attached and the resize mode stored for the non-maximized state
        // allows it. For example, a window that is NoResize now but has CanResize stored still
        // toggles.
        bool isResizable = window.ResizeMode != ResizeMode.NoResize || (isAttached && MaximizeBehavior.GetResizeModeWhenNotMaximized(window) != ResizeMode.NoResize);
        if (!isResizable) return;
        bool isMaximized = window.WindowState == WindowState.Maximized;
        // Any state other than Maximized, including Minimized, becomes Maximized. Maximized
        // becomes Normal.
        window.WindowState = isMaximized ? WindowState.Normal : WindowState.Maximized;
    }

}
