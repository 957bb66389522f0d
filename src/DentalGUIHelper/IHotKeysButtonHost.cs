/*
 * Contract for a control that hosts a hot-keys button. It holds the Hotkey list, optional custom
 * content with its title, and flags that enable the button and let its popup move.
 */
using System.Collections.Generic;

namespace DentalGUIHelper
{
    public interface IHotKeysButtonHost
    {
        object HotKeysButtonCustomContent { get; set; }
        string HotKeysButtonCustomContentTitle { get; set; }
        List<Hotkey> HotKeys { get; set; }
        bool HotKeysButtonEnabled { get; set; }
        bool HotKeysPopupMovable { get; set; }
    }
}
