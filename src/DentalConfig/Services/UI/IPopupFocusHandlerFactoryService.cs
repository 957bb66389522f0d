/*
 * Builds a PopupFocusHandler for a given popup UIElement.
 */
namespace DentalConfig.Services.UI
{
    using System.Windows;

    using DentalConfig.UI;

    public interface IPopupFocusHandlerFactoryService
    {
        PopupFocusHandler Create(UIElement popup);
    }
}
