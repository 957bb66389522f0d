/*
 * Lets a tool window report whether it hides while execution runs.
 */
namespace DentalGUIHelper;
public interface DentalToolWindowAllowHiddenWindowExecutionInterface
{
    bool DentalToolWindowHideDuringExecution { get; }
}
