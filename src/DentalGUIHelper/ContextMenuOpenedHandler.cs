/*
 * WPF handler shape for context-menu events, taking the sender and ContextMenuEventArgs.
 */
using System.Windows.Controls;

namespace DentalGUIHelper;
public delegate void ContextMenuOpenedEventHandler(object sender, ContextMenuEventArgs e);
