/*
 * Signals that the given UI element asks for its window to close.
 */
using System.Windows;

namespace DentalConfig
{
    public delegate void RequestClosingEvent(UIElement sender);
}
