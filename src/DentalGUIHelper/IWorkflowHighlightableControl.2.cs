/*
 * Exposes the currently active inner element of a composite control.
 */
using System.Windows;

namespace DentalGUIHelper;
public interface IWorkflowHighlightableControl
{
    FrameworkElement ActiveInnerControl { get; }
}
