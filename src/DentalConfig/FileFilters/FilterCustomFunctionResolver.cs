/*
 * Maps a custom function id to the matching file provider delegate.
 */
namespace DentalConfig.FileFilters
{
    public delegate FilterCustomFunctionFileProvider FilterCustomFunctionResolver(string customFunctionId);
}
