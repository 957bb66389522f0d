/*
 * Routed-event handler for clicks on the CutHigh menu item.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void MenuItemCutHighClickedEventHandler(object sender, RoutedEventArgs e);
