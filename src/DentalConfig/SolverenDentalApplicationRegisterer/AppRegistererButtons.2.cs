/*
 * Identifies the registerer dialog button that was pressed: Apply or Cancel.
 */
namespace DentalConfig.SolverenDentalApplicationRegisterer
{
  public enum AppRegistererButtons : int
  {
    Apply = 0,
    Cancel = 1
  }
}
