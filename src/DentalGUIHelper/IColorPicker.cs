/*
 * Internal color picker contract: a WPF media color plus frame visibility.
 */
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper;
internal interface IColorPicker
{
    Color Color { get; set; }
    Visibility ColorFrameVisibility { get; set; }
}
