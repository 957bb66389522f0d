/*
 * Change callback that passes the TextPicker itself instead of a value.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalGUIHelper
{
    public delegate void TextPickerValueChangedHandler(TextPicker tp);


}
