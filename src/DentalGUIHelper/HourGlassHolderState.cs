/*
 * Which busy indicator is shown: none (0, the default), full, or background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    public enum HourGlassHolderState { None=0, FullHourGlassIsShown, BackgroundHourGlassIsShown };
}
