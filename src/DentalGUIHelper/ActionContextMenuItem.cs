/*
 * Declares five click-handler delegate types, one for each context-menu action: reset, expand high
 * or low, cut high or low. All share the routed-event handler signature but are distinct types, so
 * an instance of one cannot be assigned to a variable of another.
 */
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public delegate void MenuItemResetClickedEventHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void MenuItemExpandHighClickedEventHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void MenuItemExpandLowClickedEventHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void MenuItemCutHighClickedEventHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void MenuItemCutLowClickedEventHandler(object sender, System.Windows.RoutedEventArgs e);
}
