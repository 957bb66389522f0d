/*
 * Alert button choices (none, OK, cancel), plus a handler that receives a routed change of a
 * string value.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public enum SolverenAlertButton
    {
        None,
        Ok,
        Cancel
    }

    public delegate void ProcessMessageBoxDelegateHandler(object sender, RoutedPropertyChangedEventArgs<string> e);
}
