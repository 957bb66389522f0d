/*
 * Side choice for a scan; Lower is 0, Upper 1 and Both 2.
 */
namespace DentalConfig.ScanManager
{
    public enum ArtiPlateForScan
    {
        Lower, 
        Upper, 
        Both
    }
}
