/*
 * Cooling kinds, where Unknown is 0 and is distinct from None, which is 1.
 */
namespace DentalConfig.CAM {
    public enum CoolingType {
        Unknown=0,
        None=1,
        Water=2,
        Air=3
    }

}
