/*
 * Called when the walk over a visual tree object starts or stops.
 */
using System.Windows;

namespace DentalConfig
{
    public delegate void VisualTreeConfiguratorWalkEventHandler(DependencyObject walkingThisObjectRightNow, bool if_true_started_otherwise_stoped);
}
