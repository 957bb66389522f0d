/*
 * Wraps the Win32 calls the PDF service needs: closing a top-level window found by its exact title
 * and writing a value under HKEY_CURRENT_USER.
 */
using DentalConfig.Services.Interface;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace DentalConfig.Services
{
	public class Win32Service : IOperatingSystemInteropService
	{
		const uint WM_CLOSE = 0x0010;

		[DllImport("user32")]
		private static extern IntPtr FindWindowA(string lpClassName, string lpWindowName);

		[DllImport("user32")]
		private static extern IntPtr SendNotifyMessageA(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		public bool CloseWindowByName(string windowName)
		{
			// A null class name makes FindWindowA match by window title only, and it returns the
			// first matching window.
			var hWnd = FindWindowA(null, windowName);
			if (hWnd == IntPtr.Zero)
			{
				return false;
			}

			// SendNotifyMessageA returns without waiting when the window belongs to another
			// thread, so the window may still be open when this method returns true.
			CloseWindow(hWnd);
			return true;
		}

		public bool SetRegistryKey(string keyName, string valueName, object value)
		{
			try
			{
				// Opened writable; a missing key returns false instead of being created, and any
				// exception also returns false.
				using var result = Registry.CurrentUser.OpenSubKey(keyName, true);

				if (result == null)
				{
					return false;
				}

				result.SetValue(valueName, value);

				return true;
			}
			catch (Exception _)
			{
				return false;
			}
		}

		private IntPtr CloseWindow(IntPtr hWnd)
		{
			return SendNotifyMessageA(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
