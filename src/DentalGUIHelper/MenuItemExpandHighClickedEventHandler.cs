/*
 * Routed-event handler for clicks on the ExpandHigh menu item.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void MenuItemExpandHighClickedEventHandler(object sender, RoutedEventArgs e);
