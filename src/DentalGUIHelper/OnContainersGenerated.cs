/*
 * Called with the ItemsControl whose item containers were generated.
 */
using System.Windows.Controls;

namespace DentalGUIHelper;
public delegate void OnContainersGenerated(ItemsControl ic);
