/*
 * Lets an implementer state, through one read-only flag, whether a tool window hides during
 * execution.
 */
namespace DentalGUIHelper
{
    public interface DentalToolWindowAllowHiddenWindowExecutionInterface
    {
        bool DentalToolWindowHideDuringExecution { get; }
    }
}
