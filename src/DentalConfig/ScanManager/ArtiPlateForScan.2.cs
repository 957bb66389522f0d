/*
 * Three scan choices: Lower (0), Upper (1) or Both (2).
 */
namespace DentalConfig.ScanManager;
public enum ArtiPlateForScan
{
    Lower = 0,
    Upper = 1,
    Both = 2
}
