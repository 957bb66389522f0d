/*
 * Returns the processor typed as object.
 */
namespace DentalConfig {
    public interface IProcessorControlProcessor {
        object GetProcessor();
    }
}
