namespace DentalConfig.FileFilters
{
  public interface IFilterCustomFunctionHandlerFactory
  {
    /// <summary>
    /// Creates a new handler for handling files. When called, this assumes that welnodor wants to use the filter function.
    /// </summary>
    IFilterCustomFunctionHandler Create (string customFunctionId, string basedir, string projectId);
    /// <summary>
    /// Adds inputFile, matching the second GetFilterCustomFunctionHandler overload on
    /// IFilterCustomFunctionService.
    /// </summary>
    IFilterCustomFunctionHandler Create (string customFunctionId, string basedir, string projectId, string inputFile);
    IFilterCustomFunctionHandlerHelper CreateHelper (string customFunctionId);
  }
}
