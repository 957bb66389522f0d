/*
 * View-model contract: change notification, Load with an optional model that defaults to null, and
 * Unload. IViewModelWithModel also exposes that model as object.
 */
using System.ComponentModel;
using System.Windows;

namespace DentalConfig.ViewModels
{
    public interface IViewModel : INotifyPropertyChanged
    {
        void Load(object model = null);
        void Unload();
    }

    public interface IViewModelWithModel : IViewModel
    {
        object Model { get; }
    }
}
