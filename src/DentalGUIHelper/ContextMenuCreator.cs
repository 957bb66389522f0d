/*
 * Handler signature for context-menu events: sender plus WPF ContextMenuEventArgs.
 */
using DentalConfig.Utils;

namespace DentalGUIHelper
{
    public delegate void ContextMenuOpenedEventHandler(object sender, System.Windows.Controls.ContextMenuEventArgs e);
}
