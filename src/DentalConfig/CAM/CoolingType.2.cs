/*
 * Cooling kinds; Unknown, not None, is the default value zero.
 */
namespace DentalConfig.CAM
{
  public enum CoolingType
  {
    Unknown,
    None,
    Water,
    Air
  }
}
