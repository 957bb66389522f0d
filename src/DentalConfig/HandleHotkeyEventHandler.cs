/*
 * Hotkey callback; setting the ref flag to true stops further processing.
 */
using System.Windows.Input;

namespace DentalConfig
{
  public delegate void HandleHotkeyEventHandler(object sender, Key key, ref bool activateWasHandledFlagToStopProcessing);
}
