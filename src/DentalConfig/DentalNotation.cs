/*
 * Tooth notations; FDITwoDigit, value 0, is the default of an unset notation.
 */
namespace DentalConfig
{
    public enum DentalNotation
    {
        FDITwoDigit=0,
        UniversalNumberingSystem=1,
        Palmer=2,
        PalmerDigital=3
    }
}
