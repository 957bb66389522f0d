using System.Windows;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    /// <summary>
    /// Direction the spinner will spin in.
    /// </summary>
    public enum BizzySpinnerDirection { Clockwise, CounterClockwise }
}
