/*
 * Reports whether Shift or Ctrl is held, from the WPF keyboard state read at each call.
 */
using System.Windows.Input;

namespace DentalConfig.Services
{
	public class KeyboardService : IKeyboardService
	{
		/// <summary>
		/// The mask test is also true when other modifiers are held at the same time.
		/// </summary>
		public bool IsShiftPressed => (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
		public bool IsCtrlPressed => (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
	}
}
