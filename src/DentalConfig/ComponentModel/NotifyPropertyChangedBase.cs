using CommunityToolkit.Mvvm.ComponentModel;

namespace DentalConfig.ComponentModel;

/// <summary>
/// Base of models that raise PropertyChanged (OnPropertyChanged, SetProperty from
/// ObservableObject).
/// </summary>
public abstract class NotifyPropertyChangedBase : ObservableObject
{
}
