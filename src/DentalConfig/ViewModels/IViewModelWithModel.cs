namespace DentalConfig.ViewModels;
/// <summary>
/// Interface for a view model, which stores a model object.
/// </summary>
public interface IViewModelWithModel : IViewModel
{
    /// <summary>
    /// The model for this view model.
    /// </summary>
    object Model { get; }
}
