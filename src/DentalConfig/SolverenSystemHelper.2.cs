using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Linq;
using System.Reflection;

namespace DentalConfig
{
  /// <remarks>
  /// This class contains features that address dual-monitoring with different resolutions.
  /// </remarks>
  public static partial class SolverenSystemHelper
  {
    /// <summary>
    /// 96 is the logical DPI at 100% scaling, so DPI divided by 96 is the scale factor, e.g. 144
    /// gives 1.5.
    /// </summary>
    public const double DPIX_Default = 96.0;
    public const double DPIY_Default = 96.0;

    /// <summary>
    /// Gets the horizontal DPI of the current process.
    /// </summary>
    public static double DPI_OfProcess
    {
      get
      {
        // Only the horizontal value is returned; dpiY is dropped.
        double dpiX, dpiY;
        GetDPISettingsForCurrentProcess(out dpiX, out dpiY);
        return dpiX;
      }
    }

    /// <summary>
    /// Extension method for trace output; the numbers use the current culture.
    /// </summary>
    public static string DpiScaleDebugString(this DpiScale dpi) { return "DpiScaleX=" + dpi.DpiScaleX.ToString() + ", DpiScaleY=" + dpi.DpiScaleY.ToString() + ", PixelsPerDip=" + dpi.PixelsPerDip.ToString() + ", PixelsPerInchX=" + dpi.PixelsPerInchX.ToString() + ", PixelsPerInchY=" + dpi.PixelsPerInchY.ToString(); }

    /// <summary>
    /// Marks the cached screen DPI values as outdated.
    /// </summary>
    /// <param name="w">The window whose DPI changed.</param>
    /// <param name="newDPI">The new DPI.</param>
    public static void OnDpiChanged(Window w, DpiScale newDPI)
    {
      // Only the cache flag is reset, so the next query of all screens reads fresh values; w and
      // newDPI are not used.
      _dpiInitialized = false;
    }

    /// <remarks>
    /// Normally the LogPixel resolution is 96 dpi accoring to the Windows designers
    /// and also at 4K with 200% enlargement scaling we still use 96dpi for the logic.
    /// So the use of 96 as the default in our logic is fixed for applications that are
    /// not <c>PerMonitorV2</c> vendor DPI - aware.
    /// </remarks>
    public static double GetPerMonitorDPIScaleFactor(Window windowOrNullForApplicationWIndow)
    {
      // Application is not DPI ready.
      if (!ConfigBase.ApplicationSettings.UseProcessDPIAwareness)
        return 1.0; // scale factor 1.0

      // Any exception here, including one from a missing Application.Current, gives the factor
      // 1.0.
      try
      {
        // A null setting counts as not per-monitor aware.
        if (ConfigBase.ApplicationSettings.IsDPIAwarePerMonitor.GetValueOrDefault(false))
        {
          // Application is DPI PerMonitorV2 vendor DPI -aware.

          var dpiOfWindow = ConfigBase.Windows7OrLaterInterface.GetDpi(windowOrNullForApplicationWIndow ?? System.Windows.Application.Current?.MainWindow, ConfigBase.Windows7OrLaterInterface.DpiType.Effective);

          // With no effective DPI, the code falls through and returns 1.0.
          if (dpiOfWindow != null) // effective
          {
            // Default-DPI for the calculation is Windows DPI [Does not have to be 96].
            // So retrieve the default-DPI of Windows.
            // This reflects the default application DPI given by the Windows system: this
            // value can be changed for example in the control panel.

            var defaultDpi = 96.0;
            System.Windows.PresentationSource source = null;
            {
              // M11 is the main window's device-to-WPF factor (96/dpi). At 100% it is 1, so the
              // divisor stays 96 and a window at 144 dpi gives 1.5.
              if (Application.Current.MainWindow != null && (source = PresentationSource.FromVisual(Application.Current.MainWindow)) != null)
              {
                defaultDpi /= source.CompositionTarget.TransformFromDevice.M11;
              }
              else
              {
                // With no main window or presentation source, the X value of the native query is
                // the divisor. Its out parameters overwrite these starting values.
                double maxDpiXOfAllScreens = 96.0;
                double maxDpiYOfAllScreens = 96.0;
                GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out maxDpiXOfAllScreens, out maxDpiYOfAllScreens);

                defaultDpi = maxDpiXOfAllScreens;
              }
            }

            // Use the PerMonitorV2 DPI scaling per default. 
            return dpiOfWindow.Value.X / defaultDpi;
          }
        }
      }
      catch
      {
        // E.g. NullReferenceException because of Application.Current == null.
      }

      // Scale by process, main landmark for the operation monitor.
      return 1.0;
    }

    /// <summary>
    /// Gets the DPI Config on a per process basis. Internally uses the
    /// main window of the application. If there is no main window the system DPI
    /// is read from <see cref="SystemParameters"/>.
    /// Internally uses Matrix.
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    /// <param name="windowOrNullForMainWindow"></param>
    public static void GetDPISettingsForWindow(out double dpiX, out double dpiY, Window windowOrNullForMainWindow)
    {
      // DEFAULT
      dpiX = 96; dpiY = 96;

      // Stays false when no window or presentation source is found; the SystemParameters fallback
      // below then runs.
      bool ok = false;

      PresentationSource source = null;
      {
        // The main window is used only while a WPF Application exists, as it may not when hosted
        // in Windows Forms.
        if (windowOrNullForMainWindow == null && Application.Current != null)
          windowOrNullForMainWindow = Application.Current.MainWindow;
        if (windowOrNullForMainWindow != null && (source = PresentationSource.FromVisual(windowOrNullForMainWindow)) != null)
        {
          // TransformFromDevice.M11 is 96/dpi, so 96 divided by it gives the device DPI back, e.g.
          // M11 0.6667 gives 144.
          dpiX /= source.CompositionTarget.TransformFromDevice.M11; // Map from device coordinates to WPF coordinates. 
          dpiY /= source.CompositionTarget.TransformFromDevice.M22; // Map from device coordinates to WPF coordinates. 

          ok = true;
        }
      }
      if (!ok)
      {
        // This relies on the non-public static properties "DpiX" and "Dpi" of WPF's
        // SystemParameters; the casts below need them to be int.
        var dpiXInfo = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
        var dpiYInfo = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

        dpiX = (int)dpiXInfo.GetValue(null, null);
        dpiY = (int)dpiYInfo.GetValue(null, null);
      }
    }

    /// <summary>
    /// Uses <see cref="GetDPISettingsForWindow(out double, out double, Window)"/>.
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    /// <param name="fmt"></param>
    public static void GetDPISettingsForFrameworkElement(out double dpiX, out double dpiY, FrameworkElement fmt)
    {
      if (fmt == null)
      {
        GetDPISettingsForWindow(out dpiX, out dpiY, null);
        return;
      }

      // Window.GetWindow returns null for an element outside any window, and then the main window
      // is used as well.
      GetDPISettingsForWindow(out dpiX, out dpiY, Window.GetWindow(fmt));
    }

    public static double GetDPIScalingForFrameworkElement(FrameworkElement fmt)
    {
      double dpiX, dpiY;
      GetDPISettingsForFrameworkElement(out dpiX, out dpiY, fmt);

      // Scaling
      return dpiX / DPIX_Default; // uses 96 implicit here
    }

    /// <summary>
    /// Uses <see cref="GetDPISettingsForHwnd(out double, out double, IntPtr)"/>
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    /// <param name="fmt"></param>
    public static void GetDPISettingsForWindowsFormsControl(out double dpiX, out double dpiY, System.Windows.Forms.Control fmt)
    {
      // Reading Handle would create the window handle, so the code checks IsHandleCreated first
      // and uses the main window instead.
      if (fmt == null || !fmt.IsHandleCreated)
      {
        GetDPISettingsForWindow(out dpiX, out dpiY, null);
        return;
      }

      GetDPISettingsForHwnd(out dpiX, out dpiY, fmt.Handle);

    }

    public static DpiScale GetDPISettingsForWindowsFormsControl(System.Windows.Forms.Control fmt)
    {
      double dpiX, dpiY;
      GetDPISettingsForWindowsFormsControl(out dpiX, out dpiY, fmt);

      return new DpiScale(dpiX, dpiY);
    }

    /// <summary>
    /// Uses <see cref="GetDPISettingsForHwnd"/>.
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    /// <param name="fmt"></param>
    public static void GetDPISettingsForHwndHost(out double dpiX, out double dpiY, HwndHost fmt)
    {
      // An HwndHost has no handle until its window is built; until then the main window is used.
      if (fmt == null || fmt.Handle == IntPtr.Zero)
      {
        GetDPISettingsForWindow(out dpiX, out dpiY, null);
        return;
      }

      GetDPISettingsForHwnd(out dpiX, out dpiY, fmt.Handle);

    }

    private static bool _dpiInitialized = false;
    private static object _dpiLock = new object();
    /// <summary>
    /// Get the maximum dpi of all screens.
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    public static void GetDPISettingsMaximumOfAllScreens(out double dpiX, out double dpiY)
    {
      // Whatever this call writes to dpiX and dpiY is replaced below by the cached maxima.
      if (!_dpiInitialized)
      {
        GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out dpiX, out dpiY);
      }

      dpiX = _dpiXMaximumOfAllScreens;
      dpiY = _dpiYMaximumOfAllScreens;
    }

    /// <summary>
    /// Use this function when you do not have any windows handle.
    /// </summary>
    /// <param name="dpiX"></param>
    /// <param name="dpiY"></param>
    public static void GetDPISettingsForCurrentProcess(out double dpiX, out double dpiY)
    {
      GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out dpiX, out dpiY);

      // Zero, the static default, means no process value is set; then the native result is kept.
      if (_dpiXForProcess > 0) // Override because of special case of Vendor DPI Awareness [PerMonitorV2]
      {
        dpiX = _dpiXForProcess;
        dpiY = _dpiYForProcess;
      }
    }

    public static bool DpiAdvancedWindowsOperatingSystemFunctionalsSupported
    {
      get
      {
        // Null means not yet probed, so the native query runs first; if the value is still unset
        // afterwards, false is returned.
        if (!SolverenSystemHelper.GetDpiForWindowSupported.HasValue)
        {
          double _w1;
          double _w2;
          GetDPISettingsNativeOfAllVirtualCombinedScreensIndependentFromAnyWindowAndWithoutAllowingDifferentDPIPerMonitor(out _w1, out _w2);
        }
        return SolverenSystemHelper.GetDpiForWindowSupported.GetValueOrDefault(false);
      }
    }

    public static DEVMODE getDevmode()
    {
      DEVMODE dMode = new DEVMODE();

      // The 32-character strings match the ByValTStr size. dmSize must hold the marshalled struct
      // size before EnumDisplaySettings is called.
      dMode.dmDeviceName = new string(new char[32]);
      dMode.dmFormName = new string(new char[32]);
      dMode.dmSize = (short)Marshal.SizeOf(dMode);

      return dMode;
    }

    /// <summary>
    /// The sequential ANSI layout has to match the Win32 DEVMODE display layout field by field; do
    /// not reorder or retype fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
      /// <summary>
      /// Device name.
      /// Eg: "\\.\DISPLAY1" is the primary screen. subsequent screens will increment this number
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string dmDeviceName;
      public short dmSpecVersion;
      public short dmDriverVersion;
      public short dmSize;
      public short dmDriverExtra;
      public int dmFields;
      /// <summary>
      /// These 3 are context dependent, and polymorphic. Reference the following link:
      /// https://msdn.microsoft.com/en-us/library/windows/desktop/dd183565(v=vs.85).aspx
      /// </summary>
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
      /// <summary>
      /// Horizontal resolution, Eg: 1366.
      /// </summary>
      public int dmPelsWidth;
      /// <summary>
      /// Vertical resolution, Eg: 768.
      /// </summary>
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

    /// <summary>
    /// The values are fixed by the Win32 API.
    /// </summary>
    private enum DPI_AWARENESS : int
    {
      DPI_AWARENESS_INVALID = -1,
      DPI_AWARENESS_UNAWARE = 0,
      DPI_AWARENESS_SYSTEM_AWARE = 1,
      DPI_AWARENESS_PER_MONITOR_AWARE = 2,
    }

    private enum PROCESS_DPI_AWARENESS : int
    {
      PROCESS_DPI_UNAWARE = 0,
      PROCESS_SYSTEM_DPI_AWARE = 1,
      PROCESS_PER_MONITOR_DPI_AWARE = 2
    }

    /// <summary>
    /// Three states: null means not yet probed, otherwise the result of the probe.
    /// </summary>
    private static Nullable<bool> GetDpiForWindowSupported = null;

    /// <summary>
    /// Each DC from GetDC must be handed back with ReleaseDC.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetDC")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "ReleaseDC")]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("user32.dll", EntryPoint = "EnumDisplaySettings")]
    public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

    /// <summary>
    /// LogPixelsX.
    /// </summary>
    private static double _dpiXOfVirtualScreenCombination;

    /// <summary>
    /// LogPixelsY;
    /// </summary>
    private static double _dpiYOfVirtualScreenCombination;

    private static double _dpiXMaximumOfAllScreens;
    private static double _dpiYMaximumOfAllScreens;

    [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
    private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

    /// <summary>
    /// Retrieves the dots-per-inch (dpi) value for the associated window.
    /// [WIN 10].
    /// </summary>
    /// <param name="hWnd"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern int GetDpiForWindow(IntPtr hWnd);

    /// <summary>
    /// This function is DEPRECATED. Although this function is marked for 8.1
    /// you should always query the monitor specifically intead.
    /// </summary>
    /// <param name="hWnd"></param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern int GetSystemDpiForProcess(IntPtr hWnd);

    /// <summary>
    /// These are GetDeviceCaps index values fixed by Win32.
    /// </summary>
    public enum DeviceCap : int
    {
      /// <summary>
      /// Logical pixels inch in X
      /// </summary>
      LOGPIXELSX = 88,
      /// <summary>
      /// Logical pixels inch in Y
      /// </summary>
      LOGPIXELSY = 90,

      /// <summary>
      /// Vertical height of entire desktop in pixels
      /// </summary>
      DESKTOPVERTRES = 117,
      /// <summary>
      /// Vertical height in pixels
      /// </summary>
      VERTRES = 10
    }

    /// <summary>
    /// The preview for a DPI value retrieved from <see cref="GetSystemDpiForProcess"/>.
    /// </summary>
    private static double _dpiXForProcess;
    /// <summary>
    /// The preview for a DPI value retrieved from <see cref="GetSystemDpiForProcess"/>.
    /// </summary>
    private static double _dpiYForProcess;

    /// <summary>
    /// Returns the previous context, which the lock stores so it can restore it; this entry point
    /// is missing on older Windows.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr DPI_AWARENESS_CONTEXT);

    [DllImport("user32.dll")]
    private static extern IntPtr GetThreadDpiAwarenessContext();

    /// <summary>
    /// Helper class useful for disposing out-of-thread-processes.
    /// </summary>
    public class TemporaryDisableThreadDpiAwarenessLock : IDisposable
    {
      /// <summary>
      /// SetThreadDpiAwarenessContext() is available since Windows 10 (v1607), but the old API still has to support different OS stages.
      /// </summary>
      private static Nullable<bool> TemporaryDisableThreadDpiAwarenessLockSupported = null;

      /// <summary>
      /// Null means there is nothing to restore: the call is unsupported or the lock is already
      /// disposed.
      /// </summary>
      private Nullable<IntPtr> oldValue = null;

      public TemporaryDisableThreadDpiAwarenessLock()
      {
        // Null means not tried yet, so the first instance makes the call; after an
        // EntryPointNotFoundException, all later instances skip it.
        if (!TemporaryDisableThreadDpiAwarenessLockSupported.GetValueOrDefault(true))
          return;

        try
        {
          this.oldValue = SetThreadDpiAwarenessContext(new IntPtr(-1)); // announce in thread context independently of the base system configuration.

          TemporaryDisableThreadDpiAwarenessLockSupported = true;
        }
        catch (EntryPointNotFoundException)
        {
          TemporaryDisableThreadDpiAwarenessLockSupported = false;
        }
      }

      public void Dispose()
      {
        // The context belongs to the thread, so Dispose has to run on the thread that made the
        // lock. Clearing oldValue makes a second Dispose do nothing.
        if (this.oldValue != null)
        {
          SetThreadDpiAwarenessContext(this.oldValue.Value);

          this.oldValue = null;
        }
      }
    }
  }
}
