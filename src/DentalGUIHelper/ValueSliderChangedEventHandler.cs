/*
 * Carries the old and new slider values, and either one may be null.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void ValueSliderChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
