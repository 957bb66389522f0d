/*
 * Callback with the sender and the new System.Drawing color after a change.
 */
using System.Drawing;

namespace DentalGUIHelper;
public delegate void ColorPickerValueChangedHandler(object sender, Color newColor);
