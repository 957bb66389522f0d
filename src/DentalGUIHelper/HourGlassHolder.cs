using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalGUIHelper
{
	/// <summary>
	/// Shows the wait cursor while at least one holder lives (using (new HourGlassHolder()) { ... });
	/// BackgroundHourGlassHolder shows the arrow-with-hourglass cursor instead, and a full holder
	/// wins over a background one. While a TemporaryDisabledLock lives (for example around a
	/// message box) no hourglass is shown. When Windows hides the cursor because touch or pen is
	/// used, a small busy indicator is shown beside the last pointer position instead.
	/// </summary>
	public class HourGlassHolder : IDisposable
	{
		public static bool HandleIsCursorSupressedDueToTouchScreenOrPen = true;
		public static bool HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground = true;
		public static int TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX = 5;
		public static int TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY = 5;

		private static readonly object _lock = new object();
		private static int _fullCount;
		private static int _backgroundCount;
		private static int _disabledCount;
		private static bool _cursorSetHere;
		private static Popup _touchIndicator;

		private readonly bool _background;
		private bool _disposed;

		public HourGlassHolder() : this(false)
		{
		}

		protected HourGlassHolder(bool background)
		{
			_background = background;
			lock (_lock)
			{
				if (_background) _backgroundCount++; else _fullCount++;
			}
			Update();
		}

		public void Dispose()
		{
			lock (_lock)
			{
				if (_disposed)
				{
					return;
				}
				_disposed = true;
				if (_background) _backgroundCount--; else _fullCount--;
			}
			Update();
		}

		public class TemporaryDisabledLock : IDisposable
		{
			private bool _disposed;

			public TemporaryDisabledLock()
			{
				lock (_lock)
				{
					_disabledCount++;
				}
				Update();
			}

			public void Dispose()
			{
				lock (_lock)
				{
					if (_disposed)
					{
						return;
					}
					_disposed = true;
					_disabledCount--;
				}
				Update();
			}
		}

		private static void Update()
		{
			Dispatcher dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null)
			{
				return;
			}
			if (!dispatcher.CheckAccess())
			{
				dispatcher.BeginInvoke(new Action(Update));
				return;
			}

			HourGlassHolderState state;
			lock (_lock)
			{
				state = _disabledCount > 0 ? HourGlassHolderState.None
					: _fullCount > 0 ? HourGlassHolderState.FullHourGlassIsShown
					: _backgroundCount > 0 ? HourGlassHolderState.BackgroundHourGlassIsShown
					: HourGlassHolderState.None;
			}

			if (state == HourGlassHolderState.None)
			{
				if (_cursorSetHere)
				{
					Mouse.OverrideCursor = null;
					_cursorSetHere = false;
				}
			}
			else
			{
				Mouse.OverrideCursor = state == HourGlassHolderState.FullHourGlassIsShown ? Cursors.Wait : Cursors.AppStarting;
				_cursorSetHere = true;
			}

			bool handleTouch = state == HourGlassHolderState.FullHourGlassIsShown ? HandleIsCursorSupressedDueToTouchScreenOrPen
				: state == HourGlassHolderState.BackgroundHourGlassIsShown && HandleIsCursorSupressedDueToTouchScreenOrPen && HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground;
			ShowTouchIndicator(handleTouch && IsCursorSuppressed());
		}

		private static void ShowTouchIndicator(bool show)
		{
			if (!show)
			{
				if (_touchIndicator != null)
				{
					_touchIndicator.IsOpen = false;
				}
				return;
			}
			if (_touchIndicator == null)
			{
				_touchIndicator = new Popup
				{
					AllowsTransparency = true,
					Placement = PlacementMode.AbsolutePoint,
					IsHitTestVisible = false,
					Child = new ProgressBar { IsIndeterminate = true, Width = 32, Height = 8 },
				};
			}
			if (WINDOWPLACEMENT.GetCursorPos(out POINT position))
			{
				// The pointer position is in device pixels; the popup offsets are in device
				// independent units of the primary monitor.
				double scale = SystemParameters.PrimaryScreenWidth > 0 ? SystemParameters.PrimaryScreenWidth / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width : 1.0;
				_touchIndicator.HorizontalOffset = (position.X + TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX) * scale;
				_touchIndicator.VerticalOffset = (position.Y + TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY) * scale;
			}
			_touchIndicator.IsOpen = true;
		}

		private static bool IsCursorSuppressed()
		{
			CURSORINFO info = new CURSORINFO { cbSize = Marshal.SizeOf(typeof(CURSORINFO)) };
			return GetCursorInfo(ref info) && (info.flags & CURSOR_SUPPRESSED) != 0;
		}

		private const int CURSOR_SUPPRESSED = 0x00000002;

		[StructLayout(LayoutKind.Sequential)]
		private struct CURSORINFO
		{
			public int cbSize;
			public int flags;
			public IntPtr hCursor;
			public POINT ptScreenPos;
		}

		[DllImport("user32.dll")]
		private static extern bool GetCursorInfo(ref CURSORINFO pci);
	}
}
