/*
 * Supplies a command to run for a mouse-over sender and parameter.
 */
using System.Windows.Input;

namespace DentalConfig
{
    public interface IMouseOverHandler
    {
        ICommand ProvideHandlingCommand (object sender, object parameter);
    }
}
