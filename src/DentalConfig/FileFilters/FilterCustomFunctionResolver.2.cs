/*
 * Maps a custom function identifier to its file provider delegate.
 */
namespace DentalConfig.FileFilters
{
  public delegate FilterCustomFunctionFileProvider FilterCustomFunctionResolver (string customFunctionId);
}
