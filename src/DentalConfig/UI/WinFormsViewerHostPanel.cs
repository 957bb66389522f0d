using System.Windows.Forms;

namespace DentalConfig.UI
{
	/// <summary>
	/// A WinForms Panel that reports itself as transparent to hit testing,
	/// so mouse input passes through to the window beneath it.
	/// </summary>
	public class WinFormsViewerHostPanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Answers every non-client hit test itself, so mouse input falls through to whatever
		/// window lies beneath the panel.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			const int WM_NCHITTEST = 0x0084;

			if (m.Msg == WM_NCHITTEST)
			{
				// HTTRANSPARENT
				m.Result = (System.IntPtr)(-1);
				// Returning here skips the base handler, so its own hit-test result never replaces
				// HTTRANSPARENT.
				return;
			}

			base.WndProc(ref m);
		}
	}
}
