/*
 * Returns the command for a mouse-over on sender with a parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace DentalConfig {
    public interface IMouseOverHandler {
        ICommand ProvideHandlingCommand(object sender, object parameter);
    }
}
