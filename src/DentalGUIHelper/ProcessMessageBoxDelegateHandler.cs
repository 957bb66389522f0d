/*
 * Takes the sender and old and new nullable doubles through routed property-change args.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void ProcessMessageBoxDelegateHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
