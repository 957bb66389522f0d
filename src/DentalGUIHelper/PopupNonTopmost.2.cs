/*
 * A Popup that turns off the Topmost setting when it is created.
 */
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
