using System.Runtime.InteropServices;

namespace DentalGUIHelper;
/// <summary>
/// Layout of the Win32 WINDOWPLACEMENT, with the native calls that read and write it.
/// For top-level windows without WS_EX_TOOLWINDOW the positions are in workspace coordinates
/// (relative to the primary monitor's work area), otherwise in screen coordinates.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct WINDOWPLACEMENT
{
    public int length;
    public int flags;
    public int showCmd;
    public POINT minPosition;
    public POINT maxPosition;
    public RECT normalPosition;

    public static int LengthOfStruct => Marshal.SizeOf(typeof(WINDOWPLACEMENT));

    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int MONITOR_DEFAULTTONEAREST = 2;
    private const int MONITOR_DEFAULTTOPRIMARY = 1;
    private const uint RDW_INVALIDATE = 0x0001;
    private const uint RDW_ALLCHILDREN = 0x0080;
    private const uint RDW_UPDATENOW = 0x0100;
    private const uint RDW_FRAME = 0x0400;

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromRect([In] ref RECT lprc, int dwFlags);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    /// <summary>
    /// Invalidates the window with its frame and children and repaints it at once.
    /// </summary>
    public static void InvalidateAndUpdateWindow(IntPtr hWnd)
    {
        if (hWnd == IntPtr.Zero)
            return;
        RedrawWindow(hWnd, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_FRAME | RDW_ALLCHILDREN | RDW_UPDATENOW);
    }

    /// <summary>
    /// True where Windows reads and writes the placement in workspace coordinates, i.e. for
    /// windows that are not tool windows.
    /// </summary>
    public static bool WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates(IntPtr hWnd)
    {
        return (GetWindowLong(hWnd, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) == 0;
    }

    /// <summary>
    /// Moves (and where larger, shrinks) the normal rectangle into the work area of the monitor
    /// nearest to it.
    /// </summary>
    public void ClampToScreen(bool workspaceCoordinates)
    {
        // workspace coordinates are relative to the primary monitor's work area
        int offsetX = 0, offsetY = 0;
        if (workspaceCoordinates && GetInfo(MonitorFromPoint(new POINT(0, 0), MONITOR_DEFAULTTOPRIMARY), out MONITORINFO primary))
        {
            offsetX = primary.rcWork.Left - primary.rcMonitor.Left;
            offsetY = primary.rcWork.Top - primary.rcMonitor.Top;
        }

        RECT r = new RECT(normalPosition.Left + offsetX, normalPosition.Top + offsetY, normalPosition.Right + offsetX, normalPosition.Bottom + offsetY);
        if (!GetInfo(MonitorFromRect(ref r, MONITOR_DEFAULTTONEAREST), out MONITORINFO mi))
            return;

        RECT work = mi.rcWork;
        int width = Math.Min(r.Width, work.Width);
        int height = Math.Min(r.Height, work.Height);
        int left = Math.Max(work.Left, Math.Min(r.Left, work.Right - width));
        int top = Math.Max(work.Top, Math.Min(r.Top, work.Bottom - height));

        normalPosition = new RECT(left - offsetX, top - offsetY, left - offsetX + width, top - offsetY + height);
    }

    /// <summary>
    /// Applies this placement to the window. Once the window has rendered, it is repainted
    /// right away.
    /// </summary>
    public void SetWindowPlacement(IntPtr hWnd, bool clampToScreen, bool windowHasRendered)
    {
        if (hWnd == IntPtr.Zero)
            return;

        length = LengthOfStruct;
        if (clampToScreen)
            ClampToScreen(WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates(hWnd));

        SetWindowPlacement(hWnd, ref this);

        if (windowHasRendered)
            InvalidateAndUpdateWindow(hWnd);
    }

    private static bool GetInfo(IntPtr hMonitor, out MONITORINFO info)
    {
        info = new MONITORINFO();
        info.cbSize = (uint)Marshal.SizeOf(typeof(MONITORINFO));
        return hMonitor != IntPtr.Zero && GetMonitorInfo(hMonitor, ref info);
    }
}
