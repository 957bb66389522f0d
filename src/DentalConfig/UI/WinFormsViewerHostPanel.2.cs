using System;
using System.Windows.Forms;

namespace DentalConfig.UI;

/// <summary>
/// Panel that lets mouse hit-testing pass through to the window beneath it
/// </summary>
public class WinFormsViewerHostPanel : Panel
{
	protected override void WndProc(ref Message m)
	{
		// 0x84 = WM_NCHITTEST, -1 = HTTRANSPARENT
		if (m.Msg == 132)
		{
			// Reporting the panel as transparent makes the hit test fall through to the window
			// underneath.
			m.Result = new IntPtr(-1);
			return;
		}

		base.WndProc(ref m);
	}
}
