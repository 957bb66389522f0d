/*
 * Extends the WPF ICommand with ExecuteAsync, which returns a Task the caller can await.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public interface ICommandAsync : ICommand
    {
        Task ExecuteAsync(object parameter);
    }
}
