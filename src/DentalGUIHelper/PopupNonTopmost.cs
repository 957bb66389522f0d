/*
 * Popup whose constructor disables topmost placement through PopupService.SetTopmost.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class PopupNonTopmost : Popup
    {
        public PopupNonTopmost()
        {
            PopupService.SetTopmost(this, false);
        }
    }
}
