/*
 * Works out display DPI for WPF windows, framework elements, Windows Forms controls, hosted HWNDs
 * and the screen as a whole, falling back to 96 when nothing better can be read. Window-based
 * queries derive DPI from the WPF presentation source transform, and handle-based ones from the
 * device context and GetDpiForWindow. Screen-wide values, the maximum across screens and the
 * process DPI are computed once under a lock into static fields. They are reused until
 * OnDpiChanged clears the initialized flag. A nullable flag records whether the newer user32 DPI
 * functions exist, so later calls skip them after an EntryPointNotFoundException. A disposable
 * helper switches a thread's DPI awareness context and later restores it, and a DEVMODE struct is
 * prepared for EnumDisplaySettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using DentalConfig.Utils;

namespace DentalConfig
{
    public static class SolverenSystemHelper
    {
        #region DPI
        // ------------
        // DPI Settings
        // ------------
        /// <summary>
        /// Windows default DPI setting of "Medium".
        /// </summary>
        public const double DPIX_Default = 96.0;

        /// <summary>
        /// Windows default DPI setting of "Medium".
        /// </summary>
        public const double DPIY_Default = 96.0;
        /// <summary>
        /// Gives the DPI Windows reports for a window. Callers catch EntryPointNotFoundException
        /// for systems that lack this function.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetDpiForWindow(IntPtr hWnd);

        // The following function retrieves the current system DPI. This is the DPI the system (and processes) scale for by default.
        // It is used only ONCE by the WPF framework during process initialization and does not reflect the current screen scaling factor.
        // Also it cannot be changed during the process runtime.
        [DllImport("user32.dll")]
        private static extern int GetSystemDpiForProcess(IntPtr hWnd);

        /// <summary>
        /// Returns the thread's previous awareness context, which the disposable lock below stores
        /// so it can restore it later.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr DPI_AWARENESS_CONTEXT);

        [DllImport("user32.dll")]
        private static extern IntPtr GetThreadDpiAwarenessContext();

        /// <summary>
        /// Set once the screen device context has been read. Clearing it makes the next query
        /// recompute the combined and maximum values.
        /// </summary>
        private static bool _dpiInitialized = false;
        private static readonly object _dpiLock = new object();
        private static double _dpiXOfVirtualScreenCombination;
        private static double _dpiYOfVirtualScreenCombination;
        /// <summary>
        /// Largest DPI reported by any screen; it falls back to the combined value when no screen
        /// reports a number.
        /// </summary>
        private static double _dpiXMaximumOfAllScreens;
        private static double _dpiYMaximumOfAllScreens;
        /// <summary>
        /// Stays 0 until GetSystemDpiForProcess returns a positive value. A zero tells
        /// GetDPISettingsForCurrentProcess to use the combined screen value, and resetting the flag
        /// does not clear it.
        /// </summary>
        private static double _dpiXForProcess;
        private static double _dpiYForProcess;

        /// <summary>
        /// Returns the horizontal process DPI only; the vertical value is dropped.
        /// </summary>
        public static double DPI_OfProcess
        {
            get
            {
                GetDPISettingsForCurrentProcess(out double dpiX, out double dpiY);
                return dpiX;
            }
        }

        /// <summary>
        /// Null until probed, then true or false depending on whether the newer user32 DPI
        /// functions could be called. Both the window probe and the process probe share it.
        /// </summary>
        private static bool? GetDpiForWindowSupported;

        public static string DpiScaleDebugString(this DpiScale dpi)
        {
            return "DpiScaleX=" + dpi.DpiScaleX + ", DpiScaleY=" + dpi.DpiScaleY + ", PixelsPerDip=" + dpi.PixelsPerDip + ", PixelsPerInchX=" + dpi.PixelsPerInchX + ", PixelsPerInchY=" + dpi.PixelsPerInchY;
        }

        /// <summary>
        /// Only the flag is reset, so the cached screen values are rebuilt on the next query rather
        /// than here.
        /// </summary>
        public static void OnDpiChanged(Window w, DpiScale newDPI)
        {
            // Setze alle bestehenden DPI Flags zurück.
            _dpiInitialized = false;
        } // OnDpiChanged()

        /// <summary>
        /// Calculate and retrieve the per monitor DPI scaling factor. 
        /// </summary>
        /// <param name="windowOrNullForApplicationWIndow">On a window or null if the current main window the user is working with should be used. For example Division bar windows this would be important.</param>
        public static double GetPerMonitorDPIScaleFactor(Window windowOrNullForApplicationWIndow)
        {
            // Returns 1.0 unless process DPI awareness is on and per-monitor awareness is
            // explicitly true.
            if (!ConfigBase.ApplicationSettings.UseProcessDPIAwareness)
                return 1.0;

            try
            {
                if (ConfigBase.ApplicationSettings.IsDPIAwarePerMonitor == true)
                {
                    // PerMonitor DPI Awareness wird aktiv durchgeführt
                    Window w = windowOrNullForApplicationWIndow ?? Application.Current?.MainWindow;
                    // Effective DPI of the monitor holding the chosen window; a null result leaves
                    // the return value at 1.0.
                    System.Drawing.Point? pt = ConfigBase.Windows7OrLaterInterface.GetDpi(w, ConfigBase.Windows7OrLaterInterface.DpiType.Effective);
                    if (pt != null)
                    {
                        double _baseDPI = DPIX_Default;
                        PresentationSource ps = null;
                        if (Application.Current.MainWindow != null && (ps = PresentationSource.FromVisual(Application.Current.MainWindow)) != null)
                        {

                            // TransformFromDevice.M11 is 96 divided by the main window's DPI, so
                            // dividing 96 by it recovers that DPI. At 144 DPI, M11 is 0.667 and
                            // the base becomes 144.
                            _baseDPI = _baseDPI / ps.CompositionTarget.TransformFromDevice.M11;
                        }
                        else
                        {
                            GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out double defDPIx, out double defDPIy);

                            _baseDPI = defDPIx;
                        }

                        // Ratio of the window's monitor DPI to the main window's DPI. For example,
                        // a window on a 192 DPI monitor with the main window at 144 gives 1.333.
                        // Any exception on the way is swallowed, and 1.0 is returned.
                        return pt.Value.X / _baseDPI;
                    }
                }
            }
            catch
            { }

            return 1.0;
        }

        public static void GetDPISettingsForWindow(out double dpiX, out double dpiY, Window windowOrNullForMainWindow)
        {
            // 96 is the base that the transform divides. At 125% scaling, M11 and M22 are 0.8, so
            // both results become 120.
            dpiX = DPIX_Default;
            dpiY = DPIY_Default;

            PresentationSource ps = null;
            if (windowOrNullForMainWindow == null && Application.Current != null)
                windowOrNullForMainWindow = Application.Current.MainWindow;
            if (windowOrNullForMainWindow != null && (ps = PresentationSource.FromVisual(windowOrNullForMainWindow)) != null)
            {
                dpiX = dpiX / ps.CompositionTarget.TransformFromDevice.M11;
                dpiY = dpiY / ps.CompositionTarget.TransformFromDevice.M22;
            }
            else
            {
                // if no window specified, try to get the global dpi value from SystemParameters (this is an undocumented API)
                PropertyInfo pi = typeof(SystemParameters).GetProperty("DpiX",
                    BindingFlags.Static | BindingFlags.NonPublic);

                PropertyInfo pi2 = typeof(SystemParameters).GetProperty("Dpi",
                    BindingFlags.Static | BindingFlags.NonPublic);

                dpiX = (int)pi.GetValue(null, null);
                dpiY = (int)pi2.GetValue(null, null);
            }
        } // GetDPISettingsForWindow()

        public static void GetDPISettingsForFrameworkElement(out double dpiX, out double dpiY, FrameworkElement fmt)
        {
            if (fmt == null)
                GetDPISettingsForWindow(out dpiX, out dpiY, null);
            else
                GetDPISettingsForWindow(out dpiX, out dpiY, Window.GetWindow(fmt));
        } // GetDPISettingsForFrameworkElement()

        /// <summary>
        /// Horizontal scaling relative to 96; for example, 120 DPI gives 1.25.
        /// </summary>
        public static double GetDPIScalingForFrameworkElement(FrameworkElement fmt)
        {
            double dpiX;
            double dpiY;

            GetDPISettingsForFrameworkElement(out dpiX, out dpiY, fmt);

            return dpiX / SolverenSystemHelper.DPIX_Default;
        } // GetDPIScalingForFrameworkElement()

        public static void GetDPISettingsForWindowsFormsControl(out double dpiX, out double dpiY, System.Windows.Forms.Control fmt)
        {
            // Reading Handle would create the control's window, so a control without a handle
            // falls back to the main WPF window instead.
            if (fmt == null || !fmt.IsHandleCreated)
                GetDPISettingsForWindow(out dpiX, out dpiY, null);
            else
                SolverenSystemHelper.GetDPISettingsForHwnd(out dpiX, out dpiY, fmt.Handle);
        } // GetDPISettingsForWindowsFormsControl()

        public static DpiScale GetDPISettingsForWindowsFormsControl(System.Windows.Forms.Control fmt)
        {
            GetDPISettingsForWindowsFormsControl(out double x, out double y, fmt);
            return new DpiScale(x, y);
        }

        /// <summary>
        /// A zero handle means the hosted window does not exist yet, so the main WPF window is used
        /// instead.
        /// </summary>
        public static void GetDPISettingsForHwndHost(out double dpiX, out double dpiY, HwndHost fmt)
        {
            if (fmt == null || fmt.Handle == IntPtr.Zero)
                GetDPISettingsForWindow(out dpiX, out dpiY, null);
            else
                SolverenSystemHelper.GetDPISettingsForHwnd(out dpiX, out dpiY, fmt.Handle);
        } // GetDPISettingsForHwndHost()

        /// <summary>
        /// Get the current DPI setting for the window or control specified. If no device context can be obtained,
        /// the function returns a WPF compatible DPI of 96.
        /// </summary>
        public static void GetDPISettingsForHwnd(out double dpiX, out double dpiY, IntPtr hwnd)
        {
            // Every device context obtained here is paired with ReleaseDC in the finally block,
            // which also runs on the early return below.
            IntPtr hdcScreen = GetDC(hwnd);
            if (hdcScreen != IntPtr.Zero)
            {
                try
                {
                    dpiX = GetDeviceCaps(hdcScreen, (int)DeviceCap.LOGPIXELSX);
                    dpiY = GetDeviceCaps(hdcScreen, (int)DeviceCap.LOGPIXELSY);

                    // Only positive device-context values are kept. Otherwise execution falls
                    // through to the 96 defaults after the device context is released.
                    if (dpiX > 0 && dpiY > 0)
                    {
                        if (GetDpiForWindowSupported != false) // try each time not supported because maybe another main thread had
                        {
                            // activated it!

                            try
                            {
                                // v1.607 use GetDpiForWindow(hwnd) if available
                                int dpi = GetDpiForWindow(hwnd);
                                if (dpi > 0)
                                {
                                    double xy = dpi;
                                    // When the per-window DPI differs, it replaces X and Y is
                                    // scaled by the same ratio. Caps of 96 and 120 with a window
                                    // DPI of 144 give a ratio of 1.5, so X becomes 144 and Y
                                    // becomes 180.
                                    if (xy != dpiX)
                                    {
                                        if (dpiX == dpiY)
                                        {
                                            dpiX = xy;
                                            dpiY = xy;
                                        }
                                        else
                                        {
                                            double dxy = xy / dpiX;
                                            dpiX = xy;
                                            dpiY = dpiY * dxy;
                                        }
                                    }
                                }

                                GetDpiForWindowSupported = true;
                            }
                            catch (System.EntryPointNotFoundException)
                            {
                                // Marks the function as missing so later calls skip the probe.
                                GetDpiForWindowSupported = false;
                            }
                        }

                        return;
                    }
                }
                finally
                {
                    ReleaseDC(hwnd, hdcScreen);
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("GetDPISettingsNative-GetDC returned IntPtr.Zero");
            }

            dpiX = DPIX_Default;
            dpiY = DPIY_Default;
        } // GetDPISettingsForHwnd()

        /// <summary>
        /// Reads the screen device context once, using double-checked locking, and fills the cached
        /// DPI fields. Its outputs are the combined screen values, or 96 when the device context
        /// could not be obtained.
        /// </summary>
        private static void GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out double dpiX, out double dpiY)
        {
            if (!_dpiInitialized)
            {
                lock (_dpiLock)
                {
                    if (!_dpiInitialized)
                    {
                        _dpiXOfVirtualScreenCombination = DPIX_Default;
                        _dpiYOfVirtualScreenCombination = DPIY_Default;
                        _dpiXMaximumOfAllScreens = 0;
                        _dpiYMaximumOfAllScreens = 0;

                        IntPtr hdcScreen = GetDC(IntPtr.Zero);
                        if (hdcScreen != IntPtr.Zero)
                        {
                            try
                            {
                                _dpiXOfVirtualScreenCombination = GetDeviceCaps(hdcScreen, (int)DeviceCap.LOGPIXELSX);
                                _dpiYOfVirtualScreenCombination = GetDeviceCaps(hdcScreen, (int)DeviceCap.LOGPIXELSY);

                                // Set only after a successful read. A failed GetDC leaves the flag
                                // false, so the whole block runs again on the next call.
                                _dpiInitialized = true;
                            }
                            finally
                            {
                                ReleaseDC(IntPtr.Zero, hdcScreen);
                            }
                        }
                        else
                        {
                            Trace.WriteLine("GetDPISettingsNative-GetDC returned IntPtr.Zero");
                        }


                        // DpiAbsolute values that are NaN are ignored when taking the maximum for
                        // each axis.
                        foreach ( var s in WPFScreen.AllScreens)
                        {
                            
                            Vector v = s.DpiAbsolute;
                            if (!double.IsNaN(v.X))
                                _dpiXMaximumOfAllScreens = Math.Max(_dpiXMaximumOfAllScreens, v.X);
                            if (!double.IsNaN(v.Y))
                                _dpiYMaximumOfAllScreens = Math.Max(_dpiYMaximumOfAllScreens, v.Y);
                        }

                        if( _dpiXMaximumOfAllScreens == 0 )
                        {
                            _dpiXMaximumOfAllScreens = _dpiXOfVirtualScreenCombination;
                        }
                        if (_dpiYMaximumOfAllScreens == 0)
                        {
                            _dpiYMaximumOfAllScreens = _dpiYOfVirtualScreenCombination;
                        }


                        if (GetDpiForWindowSupported != false) // try each time not supported because maybe another main thread had
                        {
                            // activated it!
                            try
                            {
                                // A positive result is also recorded in the error-report metadata.
                                // The same support flag used for GetDpiForWindow gates this call.
                                int dpi = GetSystemDpiForProcess(Process.GetCurrentProcess().Handle);
                                if (dpi > 0)
                                {
                                    _dpiXForProcess = dpi;
                                    _dpiYForProcess = dpi;

                                    ErrorReporting.AddMetaData("DpiOfProcess", dpi.ToString());
                                }

                                GetDpiForWindowSupported = true;
                            }
                            catch (System.EntryPointNotFoundException)
                            {
                                GetDpiForWindowSupported = false;
                            }
                        }
                    }
                }

            }

            dpiX = _dpiXOfVirtualScreenCombination;
            dpiY = _dpiYOfVirtualScreenCombination;
        }

        /// <summary>
        /// Runs the shared initialization if needed, then returns the maximum across screens for
        /// each axis.
        /// </summary>
        public static void GetDPISettingsMaximumOfAllScreens(out double dpiX, out double dpiY)
        {
            if (!_dpiInitialized)
                GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out double _, out double _);

            dpiX = _dpiXMaximumOfAllScreens;
            dpiY = _dpiYMaximumOfAllScreens;
        } // GetDPISettingsMaximumOfAllScreens()

        /// <summary>
        /// Prefers the process DPI once it has been read, otherwise the combined screen DPI.
        /// </summary>
        public static void GetDPISettingsForCurrentProcess(out double dpiX, out double dpiY)
        {
            GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out dpiX, out dpiY);
            if (_dpiXForProcess > 0)
            {
                dpiX = _dpiXForProcess;
                dpiY = _dpiYForProcess;
            }
        }

        /// <summary>
        /// Converts the window height from device-independent units to pixels and divides by the
        /// screen's pixel height. For example, 900 units at 120 DPI are 1125 pixels, which on a
        /// 1080-pixel screen is a ratio of about 1.04. A ratio above the configured limit returns
        /// false, while a null window, zero height or missing screen returns true.
        /// </summary>
        public static bool IsScreenHeightSufficient(Window w)
        {
            if (w != null && w.ActualHeight != 0)
            {
                GetDPISettingsForFrameworkElement(out double _, out double dpiY, w);

                WPFScreen s = WPFScreen.GetScreenFrom(w);
                if (s != null)
                {
                    if ((w.ActualHeight * dpiY / DPIX_Default / s.DeviceBounds.Height) > ConfigBase.ApplicationSettings.WarnIfWizardWindowIsTooLargeOnScreenRatio)
                        return false;
                }
            }

            return true;
        }

        public static bool DpiAdvancedWindowsOperatingSystemFunctionalsSupported
        {
            get
            {
                // Runs the shared initialization, which probes the newer functions when it has not
                // already run.
                if (!GetDpiForWindowSupported.HasValue)
                    GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out double _, out double _);

                return GetDpiForWindowSupported == true;
            }
        }

        /// <summary>
        /// 
        /// Known DPI Awareness Context handles.
        /// </summary>
        private enum DPI_AWARENESS
        {
            DPI_AWARENESS_INVALID = -1,
            DPI_AWARENESS_UNAWARE = 0,
            DPI_AWARENESS_SYSTEM_AWARE = 1,
            DPI_AWARENESS_PER_MONITOR_AWARE = 2
        }

        public enum DeviceCap
        {
            VERTRES = 10,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
            DESKTOPVERTRES = 117
        }

        private enum PROCESS_DPI_AWARENESS
        {
            PROCESS_DPI_UNAWARE = 0,
            PROCESS_SYSTEM_DPI_AWARE = 1,
            PROCESS_PER_MONITOR_DPI_AWARE = 2
        }
        #endregion DPI

        #region Pinvokes
        /// <summary>
        /// Null until the first lock is constructed. Null counts as supported, so the first
        /// construction attempts the API call.
        /// </summary>
        private static Nullable<bool> TemporaryDisableThreadDpiAwarenessLockSupported;

        /// <summary>
        /// Dispose of this instance to re-enable the DPI awareness on thread construction.
        /// </summary>
        public class TemporaryDisableThreadDpiAwarenessLock : IDisposable
        {
            /// <summary>
            /// Holds the previous context only when the switch succeeded; null makes Dispose do
            /// nothing.
            /// </summary>
            private Nullable<IntPtr> oldValue;

            public TemporaryDisableThreadDpiAwarenessLock()
            {
                if( !TemporaryDisableThreadDpiAwarenessLockSupported.GetValueOrDefault(true))
                {
                    // not windows or only windows 7
                    return;
                }

                try
                {
                    // Switches the calling thread's awareness context to the handle value -1 and
                    // keeps the context it had before.
                    this.oldValue = SetThreadDpiAwarenessContext(new IntPtr(-1));
                    TemporaryDisableThreadDpiAwarenessLockSupported = true;
                }
                catch (System.EntryPointNotFoundException)
                {
                    TemporaryDisableThreadDpiAwarenessLockSupported = false;
                }

            }

            /// <summary>
            /// Restores the saved context once, and a second Dispose does nothing. The context
            /// belongs to the thread, so this has to run on the thread that constructed the lock.
            /// </summary>
            public void Dispose()
            {
                if (this.oldValue.HasValue)
                {
                    SetThreadDpiAwarenessContext(this.oldValue.Value);
                    this.oldValue = null;
                }
            }
        }

        #endregion

        #region DEVMODE

        /// <summary>
        /// Managed layout of the structure that EnumDisplaySettings fills; the two 32-character
        /// strings are marshaled in place.
        /// </summary>
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;

            public short dmSpecVersion;

            public short dmDriverVersion;

            public short dmSize;

            public short dmDriverExtra;

            public int dmFields;

            public int dmPositionX;

            public int dmPositionY;

            public int dmDisplayOrientation;

            public int dmDisplayFixedOutput;

            public short dmColor;

            public short dmDuplex;

            public short dmYResolution;

            public short dmTTOption;

            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;

            public short dmLogPixels;

            public short dmBitsPerPel;

            public int dmPelsWidth;

            public int dmPelsHeight;

            public int dmDisplayFlags;

            public int dmDisplayFrequency;

            public int dmICMMethod;

            public int dmICMIntent;

            public int dmMediaType;

            public int dmDitherType;

            public int dmReserved1;

            public int dmReserved2;

            public int dmPanningWidth;

            public int dmPanningHeight;
        }

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Passing IntPtr.Zero returns the device context of the whole screen, which is how the
        /// combined DPI is read.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Returns a DEVMODE ready to pass to EnumDisplaySettings: both strings are preset to 32
        /// characters and dmSize holds the marshaled size of the struct.
        /// </summary>
        public static DEVMODE getDevmode()
        {
            DEVMODE devmode = default(DEVMODE);
            devmode.dmDeviceName = new string(new char[32]);
            devmode.dmFormName = new string(new char[32]);
            devmode.dmSize = (short)Marshal.SizeOf<DEVMODE>(devmode);

            return devmode;
        }

        #endregion
    }
}
