using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DentalGUIHelper;

namespace ExtensionMethods
{
	/// <summary>
	/// The position a window really has on screen. Window.Left and Top give the restore position of
	/// a maximized window, and are in the units of the window's own monitor; these helpers read the
	/// native window rectangle and give it in device independent units of the window's monitor, or
	/// of the monitor of another window when one is given.
	/// </summary>
	public static class WindowExtensions
	{
		public static double ActualLeft(this Window window)
		{
			return ActualLeftTop(window).X;
		}

		public static double ActualTop(this Window window)
		{
			return ActualLeftTop(window).Y;
		}

		public static Point ActualLeftTop(this Window window, Window unitsOfThisWindow = null)
		{
			IntPtr handle = new WindowInteropHelper(window).Handle;
			if (handle == IntPtr.Zero || !GetWindowRect(handle, out RECT rect))
			{
				return new Point(window.Left, window.Top);
			}
			DpiScale dpi = VisualTreeHelper.GetDpi(unitsOfThisWindow ?? window);
			return new Point(rect.Left / dpi.DpiScaleX, rect.Top / dpi.DpiScaleY);
		}

		/// <summary>
		/// Moves the window so that ActualLeftTop gives the position. With useDevicePixels the
		/// window is moved natively in device pixels, which stays exact when the window and the
		/// window whose units are used sit on monitors with different scaling; otherwise Left and
		/// Top are set.
		/// </summary>
		public static void SetActualLeftTop(this Window window, double left, double top, bool useDevicePixels, Window unitsOfThisWindow = null)
		{
			IntPtr handle = new WindowInteropHelper(window).Handle;
			if (useDevicePixels && handle != IntPtr.Zero)
			{
				DpiScale dpi = VisualTreeHelper.GetDpi(unitsOfThisWindow ?? window);
				SetWindowPos(handle, IntPtr.Zero, (int)Math.Round(left * dpi.DpiScaleX), (int)Math.Round(top * dpi.DpiScaleY), 0, 0,
					SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
				return;
			}
			window.Left = left;
			window.Top = top;
		}

		/// <summary>
		/// The native window rectangle in device independent units of the window's monitor.
		/// </summary>
		public static Rect GetWindowRect(Window window)
		{
			IntPtr handle = new WindowInteropHelper(window).Handle;
			if (handle == IntPtr.Zero || !GetWindowRect(handle, out RECT rect))
			{
				return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
			}
			DpiScale dpi = VisualTreeHelper.GetDpi(window);
			return new Rect(rect.Left / dpi.DpiScaleX, rect.Top / dpi.DpiScaleY, (rect.Right - rect.Left) / dpi.DpiScaleX, (rect.Bottom - rect.Top) / dpi.DpiScaleY);
		}

		/// <summary>
		/// The bounds of the monitor that shows (most of) the window, in device independent units
		/// of that monitor.
		/// </summary>
		public static Rect GetScreenRect(Window window)
		{
			IntPtr handle = new WindowInteropHelper(window).Handle;
			System.Windows.Forms.Screen screen = handle == IntPtr.Zero ? System.Windows.Forms.Screen.PrimaryScreen : System.Windows.Forms.Screen.FromHandle(handle);
			DpiScale dpi = VisualTreeHelper.GetDpi(window);
			System.Drawing.Rectangle bounds = screen.Bounds;
			return new Rect(bounds.X / dpi.DpiScaleX, bounds.Y / dpi.DpiScaleY, bounds.Width / dpi.DpiScaleX, bounds.Height / dpi.DpiScaleY);
		}

		private const uint SWP_NOSIZE = 0x0001;
		private const uint SWP_NOZORDER = 0x0004;
		private const uint SWP_NOACTIVATE = 0x0010;

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
	}
}
