using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Point = System.Windows.Point;
 
using Screen = System.Windows.Forms.Screen;
 
namespace DentalConfig.Utils
{
    /// <summary>
    /// Wraps one System.Windows.Forms.Screen and adds DPI values and helpers that place WPF windows
    /// in device pixels.
    /// </summary>
    public class WPFScreen
    {
        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const double USER_DEFAULT_SCREEN_DPI = 96;

        #region GetScreenFrom  & GetCurrentScreen
        public static WPFScreen Primary
        {
            get
            {
                // The screen flagged primary is preferred, then the first listed screen; the
                // result is null only when no screens exist.
                Screen[] screens = Screen.AllScreens;
                foreach (Screen screen in screens)
                {
                    if (screen.Primary)
                    {
                        return new WPFScreen(screen);
                    }
                }
                if (screens.Length > 0)
                {
                    return new WPFScreen(screens[0]);
                }
                return null;
            }
        }
 
        public static IList<WPFScreen> AllScreens
        {
            get
            {
                List<WPFScreen> list = new List<WPFScreen>();
                Screen[] screens = Screen.AllScreens;
                foreach (var item in screens)
                {
                    list.Add(new WPFScreen(item));
                }
                return list;
            }
        }
 
        /// <summary>
        /// Determines if a Left & Top point is within the boundaries of the current screens
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <returns>Returns true if position is on any screen</returns>
        public static Boolean IsPositionInsideOfScreens(double left, double top)
        {
            try
            {
                // With no screens the result is false. Any exception skips the remaining checks
                // and falls through to true.
                if (System.Windows.Forms.Screen.AllScreens.Count() > 0)
                {
                    //  Create a list of all screens
                    List<System.Windows.Forms.Screen> sortedScreens = System.Windows.Forms.Screen.AllScreens.ToList();
 
                    //  sort the result by X and Y so the left top most screen is first always
                    sortedScreens.Sort((s1, s2) => (s1.Bounds.X < s2.Bounds.X) ? -1 : ((s1.Bounds.X > s2.Bounds.X) ? 1 : (s1.Bounds.Y < s2.Bounds.Y) ? -1 : ((s1.Bounds.Y > s2.Bounds.Y) ? 1 : 0)));
                    
                    //  get the left top most screen
                    if (left < sortedScreens[0].WorkingArea.Left)
                    {
                        //  the left point is to the left of any screens
                        return false;
                    }
                    
                    //  get the right boundary of the right most screen
                    if (left > sortedScreens[sortedScreens.Count - 1].WorkingArea.Right)
                    {
                        //  the left point is to the right of any screens
                        return false;
                    }
                    
                    
                    // The loop falls back to the first screen. A working area that spans both left
                    // and top means the position is inside; otherwise top is checked against the
                    // last area spanning left in X-then-Y order. Both edges count as inside.
                    var currentScreen = sortedScreens[0];
                    foreach (var screen in sortedScreens)
                    {
                        if (left>= screen.WorkingArea.Left)
                        {
                            // Screens are not arranged side by side but on top of each other
                            if(left<= screen.WorkingArea.Right)
                            {
                                currentScreen = screen;
                                if (top >= screen.WorkingArea.Top && top <= screen.WorkingArea.Bottom)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    
                    if (top < currentScreen.WorkingArea.Top)
                    {
                        return false;
                    }
                    if (top > currentScreen.WorkingArea.Bottom)
                    {
                        return false;
                    }
 
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
 
            return true;
        }
 
 
        public static WPFScreen GetScreenFrom(Window window)
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(window);
            Screen screen = Screen.FromHandle(interopHelper.Handle);
            
            
            
            return new WPFScreen(screen);
        }
 
        public static WPFScreen GetScreenFrom(Point windowPoint)
        {
            // WPF coordinates are rounded to whole pixels with Math.Round's default to-even rule
            // (2.5 gives 2) and are used as device pixels without DPI conversion.
            int realPixelsX = (int)Math.Round(windowPoint.X);
            int realPixelsY = (int)Math.Round(windowPoint.Y);
            var drawingPoint = new System.Drawing.Point(realPixelsX, realPixelsY);
            return GetScreenFrom(drawingPoint);
        }
 
        public static WPFScreen GetScreenFrom(System.Drawing.Point drawingPoint)
        {
            
            // FromPoint picks the nearest screen. A fresh wrapper is built from the AllScreens
            // entry with the same device name, and null is returned if none matches.
            Screen screen = Screen.FromPoint(drawingPoint);
            foreach (var wpfScreen in Screen.AllScreens)
            {
                if (screen.DeviceName == wpfScreen.DeviceName)
                {
                    return new WPFScreen(wpfScreen);
                }
            }
            
            return null;
            
            
        }
        #endregion
 
        /// <summary>
        /// Set window screen, windowstate is kept.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="wpfscreen"></param>
        public static void SetWindowScreen(Window window, WPFScreen wpfscreen, bool keepRelativePosition = false)
        {
            // wpfscreen itself must not be null; the early return covers only a missing wrapped
            // Screen.
            Screen screen = wpfscreen.screen;
            if (screen == null)
                return;
 
            /*
             * When centering the window on a new screen we can use SetWindowPosition.
             * However, when centering using the WindowStartPosition feature, the window will get moved to the primary screen just before it is loaded.
             * If our new position is on a non-primary screen the result is that the window center will be positioned on the side line between the screens.
             * So the fix is to set the window to the current screen before the window is loaded, and then we can position it on a different screen later.
             * We can not depend on the SourceInitialized event because that will be too late in the window startup process.
             */
            if (!window.IsLoaded)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }
 
            Rectangle toScreenArea = screen.WorkingArea;
 
            WPFScreen fromScreen = GetScreenFrom(window);
            // Screens are compared by the hash of the wrapped Screen. When the target is the
            // current screen, nothing moves for a maximized or minimized window, or when relative
            // position is requested.
            if (fromScreen.GetHashCode() == wpfscreen.GetHashCode() && (window.WindowState != WindowState.Normal || keepRelativePosition))
                return;
 
            Point fromDpiFactor = GetDpiScaleFactor(fromScreen);
 
            // The size is turned from WPF units into device pixels with the source screen's
            // factor, for example 800 units at 1.5 gives 1200 px. The position starts at the
            // target working area's top-left corner.
            Rectangle newWindowRect = new Rectangle(toScreenArea.X,
                                             toScreenArea.Y,
                                             (int)(window.ActualWidth * fromDpiFactor.X),
                                             (int)(window.ActualHeight * fromDpiFactor.Y));
 
            WindowState previousWindowState = window.WindowState;
 
            if (keepRelativePosition && previousWindowState==System.Windows.WindowState.Normal && fromScreen!=null)
            {
                // The position is measured on the current screen and mapped onto the target area
                // using the pixel size computed above.
                Point windowPositionNorm = WindowRectToNormalizedPositionInScreen(window);
                Point newPosition = TopLeftFromNormalizedPosition(windowPositionNorm, toScreenArea, newWindowRect.Width, newWindowRect.Height);
                newWindowRect.X = (int)newPosition.X;
                newWindowRect.Y = (int)newPosition.Y;
            }
 
            // The window is switched to Normal before the move and its earlier state is set again
            // afterwards, so it returns to that state after moving.
            if (previousWindowState != WindowState.Normal)
            {
                window.WindowState = WindowState.Normal;
            }
 
            MoveThisWindow(window, newWindowRect);
 
            if (previousWindowState != WindowState.Normal)
            {
                window.WindowState = previousWindowState;
            }
        }
 
        /// <summary>
        /// Set window screen, windowstate is kept.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="wpfScreen"></param>
        public static void SetToScreenPosition(Window window, WPFScreen wpfScreen, double left, double top)
        {
            Screen screen;
            if (wpfScreen == null || ((screen = wpfScreen.screen) == null))
                return;
 
            /*
             * When centering the window on a new screen we can use SetWindowPosition.
             * However, when centering using the WindowStartPosition feature, the window will get moved to the primary screen just before it is loaded.
             * If our new position is on a non-primary screen the result is that the window center will be positioned on the side line between the screens.
             * So the fix is to set the window to the current screen before the window is loaded, and then we can position it on a different screen later.
             * We can not depend on the SourceInitialized event because that will be too late in the window startup process.
             */
            if (!window.IsLoaded)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }
 
            Rectangle currentWindowArea = screen.WorkingArea;
 
            WPFScreen fromScreen = GetScreenFrom(window);
            
            Point fromDpiFactor = GetDpiScaleFactor(fromScreen);
 
            // left and top are used as device pixels and truncated toward zero; only the size is
            // scaled by the source DPI.
            Rectangle newWindowRect = new Rectangle(
                                             (int)left,
                                             (int)top,
                                             (int)(window.ActualWidth * fromDpiFactor.X),
                                             (int)(window.ActualHeight * fromDpiFactor.Y));
            
            WindowState previousWindowState = window.WindowState;
 
            if (previousWindowState != WindowState.Normal)
            {
                window.WindowState = WindowState.Normal;
            }
 
            MoveThisWindow(window, newWindowRect);
 
            if (previousWindowState != WindowState.Normal)
            {
                window.WindowState = previousWindowState;
            }
        }
 
        /// <summary>
        /// Get normalized window position. 
        /// x=0, y=0 means window is located entirely within top left corner of screen. 
        /// x=1, y=1 means window is located entirely within bottom right corner of screen. 
        /// </summary>
        /// <param name="window"></param>
        /// <param name="clampToScreen">Ensure that window position never returns a value outside the boundaries of the screen</param>
        /// <returns>(0,0)-(1,1)</returns>
        public static Point WindowRectToNormalizedPositionInScreen(Window window, bool clampToScreen = true)
        {
            if (window == null)
            {
                return new Point();
            }
            // The rectangle uses Left, Top, Width and Height, truncated to integers, rather than
            // ActualWidth and ActualHeight.
            return WindowRectToNormalizedPositionInScreen(new Rectangle((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height), GetScreenFrom(window), clampToScreen);
        }
        
        /// <summary>
        /// Get normalized window position. 
        /// x=0, y=0 means window is located entirely within top left corner of screen. 
        /// x=1, y=1 means window is located entirely within bottom right corner of screen. 
        /// </summary>
        /// <param name="windowRect"></param>
        /// <param name="screen"></param>
        /// <param name="clampToScreen">Ensure that window position never returns a value outside the boundaries of the screen</param>
        /// <returns>(0,0)-(1,1)</returns>
        public static Point WindowRectToNormalizedPositionInScreen(Rectangle windowRect, WPFScreen screen, bool clampToScreen = true)
        {
            if (screen == null)
            {
                return new Point();
            }
 
            var screenFactor = GetDpiScaleFactor(screen);
 
            // Normalize Position 0-1
            Point normPosition = new Point(((Math.Max(windowRect.Left, screen.WorkingArea.X / screenFactor.X) - screen.WorkingArea.Left / screenFactor.X) / ((screen.WorkingArea.Width - windowRect.Width * screenFactor.X) / screenFactor.X)),
                                    ((Math.Max(windowRect.Top, screen.WorkingArea.Y / screenFactor.Y) - screen.WorkingArea.Top / screenFactor.Y) / ((screen.WorkingArea.Height - windowRect.Height * screenFactor.Y) / screenFactor.Y)));
 
            // A window exactly as large as the area makes the divisor zero; 0/0 is NaN and becomes
            // 0 here. A nonzero offset over zero room gives infinity, which only the clamp below
            // limits.
            normPosition.X = double.IsNaN(normPosition.X) ? 0 : normPosition.X;
            normPosition.Y = double.IsNaN(normPosition.Y) ? 0 : normPosition.Y;
 
            // Can these values ever be outside 0-1 ? If the window is outside the screen boundaries we use coerced values above. Let's clamp it to 0-1 just in case.
            if (clampToScreen)
            {
                normPosition.X = Math.Max(0, Math.Min(1, normPosition.X));
                normPosition.Y = Math.Max(0, Math.Min(1, normPosition.Y));
            }
 
            return normPosition;
        }
 
        /// <summary>
        /// Converts a normalized position to actual pixel position for top left part of window.
        /// (x=0,y=0 is top left position of targetWorkingArea, x=1,y=1 is bottom right position. All positions between 0-1 are interpolated.)
        /// </summary>
        /// <param name="normalizedPosition">Normalized window position to be converted to top left position</param>
        /// <param name="targetWorkingArea">Target screen</param>
        /// <param name="windowWidth">Width of window to be moved</param>
        /// <param name="windowHeight">Height of window to be moved</param>
        /// <param name="clampToScreen">Ensure that window position never returns a value outside the boundaries of the screen</param>
        /// <returns>Top Left position of window to be moved</returns>
        public static Point TopLeftFromNormalizedPosition(Point normalizedPosition, Rectangle targetWorkingArea, int windowWidth, int windowHeight, bool clampToScreen = true)
        {
            // This is the inverse of the normalization: origin plus free room times fraction.
            // Example: area X 1920, width 2560, window 1000 wide, fraction 0.5 gives 1920 + 1560 *
            // 0.5 = 2700.
            Point windowTopLeft = new Point(targetWorkingArea.X + (targetWorkingArea.Width - windowWidth) * normalizedPosition.X,
                                            targetWorkingArea.Y + (targetWorkingArea.Height - windowHeight) * normalizedPosition.Y);
 
            if (clampToScreen)
            {
                // If the window is wider or taller than the area, Min drops below the origin and
                // Max wins, so the left or top edge lands on the area origin.
                windowTopLeft.X = Math.Max(targetWorkingArea.X, Math.Min(targetWorkingArea.X + targetWorkingArea.Width - windowWidth, windowTopLeft.X));
                windowTopLeft.Y = Math.Max(targetWorkingArea.Y, Math.Min(targetWorkingArea.Y + targetWorkingArea.Height - windowHeight, windowTopLeft.Y));
            }
 
            return windowTopLeft;
        }
 
        /// <summary>
        /// Get dpi factor for a WPFScreen. Use case examples:
        ///     - You have trouble positioning a Window via its Top, Left properties on different monitors.
        /// </summary>
        /// <returns></returns>
        public static Point GetDpiScaleFactor(WPFScreen screen)
        {
            // A null screen gives factor 1, so callers then treat WPF units as pixels.
            if (screen == null)
            {
                return new Point(1, 1);
            }
 
            return new Point(screen.DpiScaleFactor.DpiScaleX, screen.DpiScaleFactor.DpiScaleY);
        }
 
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
 
        [DllImport("User32.dll")]
        static extern IntPtr MonitorFromPoint([In]System.Drawing.Point pt, [In]uint dwFlags);
 
        private static void MoveThisWindow(Window window, Rectangle rect)
        {
            // WPF reports a zero handle until the window's source exists. The result of MoveWindow
            // is not checked.
            IntPtr hWnd = new WindowInteropHelper(window).Handle;
            MoveWindow(hWnd, rect.Left, rect.Top, rect.Width, rect.Height, true);
        }

        #region Forwarders for System.Windows.Forms.Screen
        public Screen WindowsFormsScreen => screen;
 
        public Rectangle WindowsFormsScreenBounds => screen.Bounds;
        #endregion
 
        #region DPI
        public Vector DpiAbsolute
        {
            get
            {
                // A point one pixel inside the top-left corner of the bounds selects this monitor.
                // MONITOR_DEFAULTTONEAREST still returns a handle when the point is off every
                // monitor.
                IntPtr hmon = MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), MONITOR_DEFAULTTONEAREST);
                ConfigBase.Windows7OrLaterInterface.GetDpiForMonitorDelegate gdpi = ConfigBase.Windows7OrLaterInterface.GetDpiForMonitorFunction;
 
                uint dpiX, dpiY;
                // Only a zero return is taken as success. A missing function or any other result
                // falls back to 96 dpi on both axes.
                if (gdpi != null && gdpi(hmon, (int)DpiScaleType.Default, out dpiX, out dpiY) == IntPtr.Zero)
                {
                    return new Vector(dpiX, dpiY);
                }
 
                // Default value https://msdn.microsoft.com/en-us/library/windows/desktop/ms969894.aspx :  A DPI setting of 96 pixels per inchequals 100 percent scaling.
                return new Vector(USER_DEFAULT_SCREEN_DPI, USER_DEFAULT_SCREEN_DPI);
            }
        }
 
        public DpiScale DpiScaleFactor
        {
            get
            {
                Vector dpiAbs = DpiAbsolute;
                // The factor is relative to 96 dpi, for example 144 dpi gives 1.5 and 96 gives 1.
                return new DpiScale(dpiAbs.X / USER_DEFAULT_SCREEN_DPI, dpiAbs.Y / USER_DEFAULT_SCREEN_DPI);
            }
        }
 
        #endregion
 
        #region Comparing & HashCode
        public override bool Equals(object obj)
        {
            var otherScreen = obj as WPFScreen;
            if (otherScreen == null)
                return false;

            // Equality follows the wrapped Screen, matching GetHashCode below; anything that is
            // not a WPFScreen is unequal.
            return screen.Equals(otherScreen.screen);
        }
 
        public override int GetHashCode()
        {
            return screen.GetHashCode();
        }
        #endregion
 
        #region Properties
        public System.Windows.Rect DeviceBounds => GetRect(screen.Bounds);

        public System.Windows.Rect WorkingArea => GetRect(screen.WorkingArea);

        private System.Windows.Rect GetRect(System.Drawing.Rectangle value)
        {
            return new Rect()
            {
                X = value.X,
                Y = value.Y,
                Width = value.Width,
                Height = value.Height
            };
        }
 
        public bool IsPrimary => screen.Primary;
 
        public string DeviceName => screen.DeviceName;
        #endregion

        #region Convert relative coordinates to absolute virtual screen coordinates (to support multi-monitor)
 
        private double AbsolutePositionX => DeviceBounds.X;

        public Point GetVirtualScreenPoint(Point pointOnMonitor)
        {
            // Only X is shifted by the monitor's left bound; Y is returned unchanged.
            return new Point(pointOnMonitor.X + AbsolutePositionX, pointOnMonitor.Y);
        }
 
        /// <summary>
        /// Left bound plus width, for example X 1920, width 2560 gives 4480.
        /// </summary>
        public double RightBoundary => DeviceBounds.X + DeviceBounds.Width;

        public double LeftBoundary => AbsolutePositionX;

        #endregion
 
        public static void SetWindowScreen(Window moveThisWindow, Window toScreenOfThisWindow)
        {
            // The target is the screen holding the other window's handle; relative position is not
            // kept.
            SetWindowScreen(moveThisWindow, GetScreenFrom(toScreenOfThisWindow), false);
        }
 
        internal WPFScreen(Screen screen)
        {
            this.screen = screen;
        }
 
        #region Fields
        private readonly Screen screen;
        #endregion
 
    }
}
