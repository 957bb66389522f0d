/*
 * Exposes a tool window's dialog result, which may be null.
 */
namespace DentalConfig
{
    public interface IDentalToolWindowDialogResult
    {
        bool? DialogResult { get; }
    }
}
