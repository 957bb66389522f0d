/*
 * Creates a new PopupFocusHandler for the given popup element on each call, so handlers are never
 * shared.
 */
using System.Windows;
using DentalConfig.UI;

namespace DentalConfig.Services.UI
{
    internal class PopupFocusHandlerFactoryService : IPopupFocusHandlerFactoryService
    {
        public PopupFocusHandler Create(UIElement popup)
        {
            return new PopupFocusHandler(popup);
        }
    }
}
