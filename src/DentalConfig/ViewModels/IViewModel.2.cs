using System.ComponentModel;

namespace DentalConfig.ViewModels;

/// <summary>
/// Interface for a view model in the MVVM sense.
/// </summary>
public interface IViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Is called to load the view model for a given model.
    /// </summary>
    void Load(object model = null);

    /// <summary>
    /// Is called when the view model is no longer needed and
    /// should be cleared up.
    /// </summary>
    void Unload();
}
