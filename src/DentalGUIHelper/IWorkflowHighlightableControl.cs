/*
 * Lets a control expose its currently active inner FrameworkElement.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public interface IWorkflowHighlightableControl
    {
        FrameworkElement ActiveInnerControl { get; }
    }
}
