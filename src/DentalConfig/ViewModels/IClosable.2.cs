namespace DentalConfig.ViewModels;
/// <summary>
/// The closable interface allows a view model to signal that it should close based on an external event.
/// The using view should close when the <see cref="Close" /> returns true.
/// </summary>
public interface IClosable
{
    /// <summary>
    /// Close returns true, when the view model wants to suggest closing.
    /// </summary>
    /// <returns>True when the using view should close.</returns>
    bool Close();
}
