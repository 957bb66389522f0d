/*
 * Modes for a split button: split, dropdown only, or plain button.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public enum SplitButtonMode
    {
        Split,
        Dropdown,
        Button
    }
}
