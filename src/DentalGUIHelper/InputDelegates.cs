/*
 * Declares input delegates: a position lookup against an IInputElement, a mouse-button handler,
 * and a callback that receives an ItemsControl. The handler shares its name with the WPF one in
 * System.Windows.Input.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    internal delegate Point GetPositionDelegate(IInputElement element);
    public delegate void MouseButtonEventHandler(object sender, System.Windows.Input.MouseButtonEventArgs e);
    public delegate void OnContainersGenerated(ItemsControl ic);
}
