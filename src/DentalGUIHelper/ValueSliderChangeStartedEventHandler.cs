/*
 * Routed-event handler signature for the start of a value slider change.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void ValueSliderChangeStartedEventHandler(object sender, RoutedEventArgs e);
