/*
 * Local handler with the same signature as WPF's mouse button delegate.
 */
using System.Windows.Input;

namespace DentalGUIHelper;
public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
