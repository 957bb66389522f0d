using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Attached behaviour: setting Active on a Window scales its content so the saved minimum size
    /// fits the screen's working area; clearing it restores the limits and removes the scale.
    /// </summary>
    public class WindowSizeScreenLimitHelper : DependencyObject
    {
        #region Support Property

        // Other properties can not be used to store values because they are not available untill the window is loaded.
        // An alternative would be giving these properties a default value, but this has two downsides:
        // First: Values may be set in the XAML file that may be overwritten by a default value loaded in the C# code.
        // Second: If the values of the window are available and should only be altered the default values would have to be linked.
        private static readonly DependencyProperty OldMinWidthProperty =
            DependencyProperty.RegisterAttached(
                "OldMinWidth",
                typeof(double),
                typeof(WindowSizeScreenLimitHelper));

        private static readonly DependencyProperty OldMinHeightProperty =
            DependencyProperty.RegisterAttached(
                "OldMinHeight",
                typeof(double),
                typeof(WindowSizeScreenLimitHelper));

        private static readonly DependencyProperty OldMaxWidthProperty =
            DependencyProperty.RegisterAttached(
                "OldMaxWidth",
                typeof(double),
                typeof(WindowSizeScreenLimitHelper));

        private static readonly DependencyProperty OldMaxHeightProperty =
            DependencyProperty.RegisterAttached(
                "OldMaxHeight",
                typeof(double),
                typeof(WindowSizeScreenLimitHelper));

        /// <summary>
        /// These values are 0.0 until activation saves the window's limits.
        /// </summary>
        private static double GetOldMinWidth(DependencyObject obj) { return (double)obj.GetValue(OldMinWidthProperty); }
        private static void SetOldMinWidth(DependencyObject obj, double value) { obj.SetValue(OldMinWidthProperty, value); }

        private static double GetOldMinHeight(DependencyObject obj) { return (double)obj.GetValue(OldMinHeightProperty); }
        private static void SetOldMinHeight(DependencyObject obj, double value) { obj.SetValue(OldMinHeightProperty, value); }

        private static double GetOldMaxWidth(DependencyObject obj) { return (double)obj.GetValue(OldMaxWidthProperty); }
        private static void SetOldMaxWidth(DependencyObject obj, double value) { obj.SetValue(OldMaxWidthProperty, value); }

        private static double GetOldMaxHeight(DependencyObject obj) { return (double)obj.GetValue(OldMaxHeightProperty); }
        private static void SetOldMaxHeight(DependencyObject obj, double value) { obj.SetValue(OldMaxHeightProperty, value); }

        #endregion

        // The Active Property contains two informations. Firstly it gives the information for this class
        // to activate it's attached behaviour for the window it is set for. Secondly it stores
        // the information about the state of the modification that this class can apply. This allows
        // for a simpler access by reading the property. The normal property accessor is implemented
        // primarily for assigning values.
        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.RegisterAttached(
                "Active",
                typeof(bool),
                typeof(WindowSizeScreenLimitHelper),
                new PropertyMetadata() { PropertyChangedCallback = (obj, changeEvent) =>
                {
                    // Check if Propertyholder is supportet class.
                    if (!(obj is Window)
                    // Check if Propterty value is actually changed.
                    || ((bool)changeEvent.NewValue == (bool)changeEvent.OldValue))
                        return;
                                            
                    // A loaded window is changed at once; otherwise the work waits for Loaded.
                    if ((obj as Window).IsLoaded) // Is windows content already accessable?
                    {
                        InitializeWindowContentScaling(obj as Window, (bool)changeEvent.NewValue);
                    }
                    else if ((bool)changeEvent.NewValue)
                    {
                        //Remove handle for saftey reason, to avoid double registration.
                        (obj as Window).Loaded -= WindowLoaded;
                        (obj as Window).Loaded += WindowLoaded;
                    }
                    else
                    {
                        (obj as Window).Loaded -= WindowLoaded;
                    }
                }
                });

        public static bool GetActive(DependencyObject obj) { return (bool)obj.GetValue(ActiveProperty); }
        public static void SetActive(DependencyObject obj, bool value) { obj.SetValue(ActiveProperty, value); }

        private static void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window)) { return; }
            // Reads Active at load time, so only the latest value before loading takes effect.
            InitializeWindowContentScaling(sender as Window, GetActive(sender as Window));
        }

        private static void InitializeWindowContentScaling(Window window, bool active)
        {
            if (window == null)
                return;

            // The Content of the window has to be a element that uses FrameworkElement as base.
            var content = window.Content as FrameworkElement;
            if (content == null)
                return;

            if (active)
            {
                // The limits are saved before MakeContentFitScreen overwrites them, and the
                // deactivate branch restores these values.
                SetOldMinWidth(window, window.MinWidth);
                SetOldMinHeight(window, window.MinHeight);
                SetOldMaxWidth(window, window.MaxWidth);
                SetOldMaxHeight(window, window.MaxHeight);

                // Unsubscribing first keeps repeated activation from registering the handler
                // twice.
                window.DpiChanged -= Window_DpiChanged;
                window.DpiChanged += Window_DpiChanged;
                // A fresh ScaleTransform is required, because MakeContentFitScreen returns unless
                // LayoutTransform is a ScaleTransform. A layout transform also shrinks the size
                // layout reserves.
                content.LayoutTransform = new ScaleTransform();
                MakeContentFitScreen(window);
            }
            else
            {
                window.MinWidth = GetOldMinWidth(window);
                window.MinHeight = GetOldMinHeight(window);
                window.MaxWidth = GetOldMaxWidth(window);
                window.MaxHeight = GetOldMaxHeight(window);

                window.DpiChanged -= Window_DpiChanged;

                // Identity removes the scale.
                content.LayoutTransform = Transform.Identity;
            }
            
        }

        private static void Window_DpiChanged(object sender, System.Windows.DpiChangedEventArgs e)
        {
            // Refits when the DPI changes, for example when the window moves to a monitor with a
            // different scale.
            MakeContentFitScreen(sender);
        }

        private static void MakeContentFitScreen(object sender)
        {
            var window = sender as Window;
            var content = window.Content as FrameworkElement;
            if (content == null || window == null)
                return;

            // Scaling applies only while the transform installed on activation is still in place.
            var scaleTransform = content.LayoutTransform as ScaleTransform;
            if (scaleTransform == null)
                return;

            // Scaling factor when using the display with 100% as reference
            SolverenSystemHelper.GetDPISettingsForWindow(out double logicalDpiX, out double logicalDpiY, window);

            var myScreen = WPFScreen.GetScreenFrom(window);

            // The working area of the screen is given in display scaling independent resolution.
            // Reason:  https://learn.microsoft.com/en-us/dotnet/framework/winforms/high-dpi-support-in-windows-forms

            /* From the link:
                 * When an application is not Per-Monitor DPI aware, Win32 APIs, such as Screen.WorkingArea, are scaled by the OS and always return values in a virtual, unscaled device resolution.
                 * This is not related to OS level DPI settings. The OS is simply scaling the resolution as desired by the application, to keep the application usable. Similar scaling occurs for other APIs.
                 * Examples:
                 * Assume a user has enlarged fonts at the OS level, rendering an application unusable. The application is not DPI aware, so Screen.WorkingArea does not include the OS level DPI factor. 
                 *           OS font scaling, however, does not affect Screen.WorkingArea.
                 * Even when an application is System DPI-aware, changing display resolutions later at runtime can cause it to scale as if it were not DPI aware.
                 */
            // See also: https://stackoverflow.com/a/43419231 and especially choice number 1.
            Rect workingArea = myScreen.WorkingArea;
            // Converts the working area to device-independent units. For example, 1920 wide at 144
            // DPI becomes 1280.
            workingArea.Width *= 96.0 / logicalDpiX;
            workingArea.Height *= 96.0 / logicalDpiY;

            // If the fraction is less than 1 = too large. Is fraction more than 1 = too small.
            var fitFraction = Math.Min(Math.Min(workingArea.Width / GetOldMinWidth(window), workingArea.Height / GetOldMinHeight(window)), 1);
            if (fitFraction < 1)
            {
                // Both tests compare the saved minimum, so an earlier pinning does not affect
                // them. An axis whose minimum exceeds the working area is
                // pinned to it; the other axis gets its saved limits.
                window.MaxWidth = GetOldMinWidth(window) >= workingArea.Width ? workingArea.Width : GetOldMaxWidth(window);
                window.MaxHeight = GetOldMinHeight(window) >= workingArea.Height ? workingArea.Height : GetOldMaxHeight(window);
                window.MinWidth = GetOldMinWidth(window) >= workingArea.Width ? workingArea.Width : GetOldMinWidth(window);
                window.MinHeight = GetOldMinHeight(window) >= workingArea.Height ? workingArea.Height : GetOldMinHeight(window);
            }
            else
            {
                window.MinWidth = GetOldMinWidth(window);
                window.MinHeight = GetOldMinHeight(window);
                window.MaxWidth = GetOldMaxWidth(window);
                window.MaxHeight = GetOldMaxHeight(window);
            }

            // The same factor on both axes keeps the aspect ratio. It is 1 when the content fits.
            scaleTransform.ScaleX = fitFraction;
            scaleTransform.ScaleY = fitFraction;
        }
    }
}
