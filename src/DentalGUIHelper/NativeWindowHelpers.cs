using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DentalGUIHelper;

/// <summary>
/// Changes of native window styles that WPF does not offer.
/// </summary>
public static class NativeWindowHelpers
{
    private const int GWL_STYLE = -16;
    private const int WS_SYSMENU = 0x00080000;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Removes the window menu (and with it the title bar buttons and Alt+Space) from the window.
    /// The window must have its handle (after SourceInitialized).
    /// </summary>
    public static void DisableWindowMenuInTitleBar(Window window)
    {
        IntPtr hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == IntPtr.Zero)
            return;
        SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
    }
}
