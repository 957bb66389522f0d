/*
 * A read-only nullable dialog result, where null means none was set.
 */
namespace DentalConfig {
    public interface IDentalToolWindowDialogResult {
        bool? DialogResult { get; }
    } 
}
