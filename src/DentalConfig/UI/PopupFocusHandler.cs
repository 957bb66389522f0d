using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DentalConfig.UI;

/// <summary>
/// Gives the popup's own window the keyboard focus when the user clicks into the popup, so that
/// text boxes in it receive keyboard input. Dispose detaches it from the popup.
/// </summary>
public class PopupFocusHandler : IDisposable
{
	private readonly UIElement _popup;

	public PopupFocusHandler(UIElement popup)
	{
		_popup = popup;
		_popup.PreviewMouseDown += OnPreviewMouseDown;
	}

	[DllImport("user32.dll")]
	private static extern IntPtr GetFocus();

	[DllImport("user32.dll")]
	private static extern IntPtr SetFocus(IntPtr hWnd);

	private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.OriginalSource is Visual visual
			&& PresentationSource.FromVisual(visual) is HwndSource source
			&& GetFocus() != source.Handle)
		{
			SetFocus(source.Handle);
		}
	}

	public void Dispose()
	{
		_popup.PreviewMouseDown -= OnPreviewMouseDown;
	}
}
