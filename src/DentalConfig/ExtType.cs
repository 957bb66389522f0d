/*
 * Open and Closed, plus AllSupported, whose value 3 equals Open | Closed.
 */
namespace DentalConfig {
    public enum ExtType {
        Unknown=0,
        Open=1,
        Closed=2,
        AllSupported=3
    }
}
