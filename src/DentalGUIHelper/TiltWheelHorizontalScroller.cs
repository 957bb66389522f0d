/*
 * Setting the attached flag to true hooks the message loop of the element's window, once for each
 * window source, and waits for Loaded if the element has no window yet. On each tilt-wheel message
 * the hook walks up from the element under the mouse and scrolls the first flagged scroll viewer
 * that can scroll sideways. Setting the flag back to false removes no hook.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper;

/// <summary>
/// Lets scroll viewers scroll sideways with the tilt wheel (WM_MOUSEHWHEEL), which WPF ignores.
/// A notch moves by the wheel delta divided by ApplicationSettings.ScrollViewerScrollHorizontalFactor
/// (the default -10 moves 12 pixels to the right for a tilt to the right).
/// </summary>
public static class TiltWheelHorizontalScroller
{
    private const int WM_MOUSEHWHEEL = 0x020E;

    // the window sources that already have the hook
    private static readonly ConditionalWeakTable<HwndSource, object> HookedSources = new ConditionalWeakTable<HwndSource, object>();

    public static readonly DependencyProperty EnableTiltWheelScrollProperty =
        DependencyProperty.RegisterAttached("EnableTiltWheelScroll", typeof(bool), typeof(TiltWheelHorizontalScroller),
            new PropertyMetadata(false, OnEnableTiltWheelScrollChanged));

    public static bool GetEnableTiltWheelScroll(DependencyObject obj) => (bool)obj.GetValue(EnableTiltWheelScrollProperty);

    public static void SetEnableTiltWheelScroll(DependencyObject obj, bool value) => obj.SetValue(EnableTiltWheelScrollProperty, value);

    private static void OnEnableTiltWheelScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only turning the flag on acts here; a viewer whose flag is off is skipped later in
        // WndProc.
        if (d is not FrameworkElement element || !(bool)e.NewValue)
            return;

        if (element.IsLoaded)
            HookWindowOf(element);
        else
            element.Loaded += Element_Loaded;
    }

    private static void Element_Loaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        // Detaches first, so later Loaded events of the same element do not run this again.
        element.Loaded -= Element_Loaded;
        HookWindowOf(element);
    }

    private static void HookWindowOf(FrameworkElement element)
    {
        if (PresentationSource.FromVisual(element) is not HwndSource source || HookedSources.TryGetValue(source, out _))
            return;
        HookedSources.Add(source, null);
        source.AddHook(WndProc);
    }

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg != WM_MOUSEHWHEEL)
            return IntPtr.Zero;

        // A factor of 0 turns the feature off and avoids a division by zero.
        int factor = ConfigBase.ApplicationSettings.ScrollViewerScrollHorizontalFactor;
        if (factor == 0)
            return IntPtr.Zero;

        // The high word of wParam is the signed delta: 120 with factor -10 gives offset - (120 /
        // -10), so the offset grows by 12.
        short delta = (short)((wParam.ToInt64() >> 16) & 0xFFFF);
        // A viewer with nothing to scroll is passed over, so an outer viewer can take the notch.
        for (DependencyObject d = Mouse.DirectlyOver as DependencyObject; d != null; d = GetParent(d))
        {
            if (d is ScrollViewer viewer && GetEnableTiltWheelScroll(viewer) && viewer.ScrollableWidth > 0)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - delta / (double)factor);
                handled = true;
                // Returning non-zero with handled set stops the window from processing the message
                // further.
                return new IntPtr(1);
            }
        }
        return IntPtr.Zero;
    }

    private static DependencyObject GetParent(DependencyObject d)
    {
        // Text elements such as Run are not visuals, so their logical parent is followed.
        return d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
    }
}
