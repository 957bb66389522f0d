/*
 * Handles a key from a sender and returns a boolean result.
 */
using System.Windows.Input;

namespace DentalConfig
{
    public interface IHotkeyHandler
    {
        bool HandleHotkey(object sender, Key key);
    }
}
