using System.Windows;
using System.Windows.Input;

namespace DentalConfig {
    /// <summary>
    /// The ref flag is shared, so later multicast handlers see the value earlier handlers set.
    /// </summary>
    public delegate void HandleHotkeyEventHandler(object sender, Key key, ref bool activateWasHandledFlagToStopProcessing);
    public interface IHotkeyHandler {
        bool HandleHotkey(object sender, Key key);
    }
}
