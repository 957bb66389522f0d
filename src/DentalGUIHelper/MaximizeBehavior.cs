using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace DentalGUIHelper
{
	/// <summary>
	/// Lets a window maximize to the working area of its monitor (a window without system border
	/// would otherwise cover the task bar): while maximized it has no resize border and its
	/// maximum size is the working area; restored, it gets back its resize mode and maximum size.
	/// </summary>
	public static class MaximizeBehavior
	{
		private static readonly DependencyPropertyKey IsAttachedPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
			"IsAttached", typeof(bool), typeof(MaximizeBehavior), new PropertyMetadata(false));

		public static readonly DependencyProperty IsAttachedProperty = IsAttachedPropertyKey.DependencyProperty;

		public static bool GetIsAttached(Window window)
		{
			return (bool)window.GetValue(IsAttachedProperty);
		}

		/// <summary>
		/// The resize mode the window has when it is not maximized.
		/// </summary>
		public static readonly DependencyProperty ResizeModeWhenNotMaximizedProperty = DependencyProperty.RegisterAttached(
			"ResizeModeWhenNotMaximized", typeof(ResizeMode), typeof(MaximizeBehavior), new PropertyMetadata(ResizeMode.CanResize));

		public static ResizeMode GetResizeModeWhenNotMaximized(Window window)
		{
			return (ResizeMode)window.GetValue(ResizeModeWhenNotMaximizedProperty);
		}

		public static void SetResizeModeWhenNotMaximized(Window window, ResizeMode value)
		{
			window.SetValue(ResizeModeWhenNotMaximizedProperty, value);
		}

		private static readonly DependencyProperty MaxSizeWhenNotMaximizedProperty = DependencyProperty.RegisterAttached(
			"MaxSizeWhenNotMaximized", typeof(Size?), typeof(MaximizeBehavior), new PropertyMetadata(null));

		public static void Attach(Window window)
		{
			if (window == null || GetIsAttached(window))
			{
				return;
			}
			window.SetValue(IsAttachedPropertyKey, true);
			SetResizeModeWhenNotMaximized(window, window.ResizeMode);
			window.StateChanged += Window_StateChanged;
			window.Closed += Window_Closed;
			if (window.WindowState == WindowState.Maximized)
			{
				ApplyState(window);
			}
		}

		private static void Window_Closed(object sender, EventArgs e)
		{
			Window window = (Window)sender;
			window.StateChanged -= Window_StateChanged;
			window.Closed -= Window_Closed;
		}

		private static void Window_StateChanged(object sender, EventArgs e)
		{
			ApplyState((Window)sender);
		}

		private static void ApplyState(Window window)
		{
			if (window.WindowState == WindowState.Maximized)
			{
				if (window.GetValue(MaxSizeWhenNotMaximizedProperty) == null)
				{
					window.SetValue(MaxSizeWhenNotMaximizedProperty, new Size(window.MaxWidth, window.MaxHeight));
					SetResizeModeWhenNotMaximized(window, window.ResizeMode);
				}
				window.ResizeMode = ResizeMode.NoResize;
				IntPtr handle = new WindowInteropHelper(window).Handle;
				if (handle != IntPtr.Zero)
				{
					System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromHandle(handle).WorkingArea;
					DpiScale dpi = VisualTreeHelper.GetDpi(window);
					window.MaxWidth = workingArea.Width / dpi.DpiScaleX;
					window.MaxHeight = workingArea.Height / dpi.DpiScaleY;
				}
			}
			else if (window.GetValue(MaxSizeWhenNotMaximizedProperty) is Size maxSize)
			{
				window.MaxWidth = maxSize.Width;
				window.MaxHeight = maxSize.Height;
				window.ClearValue(MaxSizeWhenNotMaximizedProperty);
				window.ResizeMode = GetResizeModeWhenNotMaximized(window);
			}
		}
	}
}
