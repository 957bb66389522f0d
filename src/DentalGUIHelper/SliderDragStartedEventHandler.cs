/*
 * Routed-event handler signature for the start of a slider drag.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void SliderDragStartedEventHandler(object sender, RoutedEventArgs e);
