using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// Raised by ColorPickerRGB and ColorPickerHSL with the picker and its new colour.
/// </summary>
public delegate void ColorPickerColorChangedHandler(object source, Color color);
