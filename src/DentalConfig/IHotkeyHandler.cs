/*
 * Handles a key for a sender; the bool reports whether it was handled.
 */
using System.Windows;
using System.Windows.Input;

namespace DentalConfig {
    public interface IHotkeyHandler {
        bool HandleHotkey(object sender, Key key);
    }
}
