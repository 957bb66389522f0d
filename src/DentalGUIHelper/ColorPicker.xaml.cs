/*
 * The change callback reports a System.Drawing.Color. IColorPicker itself uses the WPF
 * System.Windows.Media.Color and a frame visibility.
 */
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public delegate void ColorPickerValueChangedHandler(object sender, System.Drawing.Color newColor);

    internal interface IColorPicker
    {
        Color Color { get; set; }
        Visibility ColorFrameVisibility { get; set; }
    }
}
