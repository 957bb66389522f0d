/*
 * ReadWrite is written as 1|2, so it equals 3 and holds both.
 */
namespace DentalConfig {
    public enum IOMode {
        None=0,
        Read=1,
        Write=2,
        ReadWrite=1|2
    }
}
