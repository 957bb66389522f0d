/*
 * Service that resolves custom function identifiers to file handlers, optionally bound to an input
 * file, as well as to helpers and to translated identifiers; the overloads differ only by the
 * extra input path.
 */
namespace DentalConfig.FileFilters
{
  public interface IFilterCustomFunctionService
  {
    IFilterCustomFunctionHandler GetFilterCustomFunctionHandler (string customFunctionId, string basedir, string projectId);
    IFilterCustomFunctionHandler GetFilterCustomFunctionHandler (string customFunctionId, string basedir, string projectId, string inputFile);
    IFilterCustomFunctionHandlerHelper GetFilterCustomFunctionHandlerHelper (string customFunctionId);
    string GetCustomFunctionIdTranslation (string customFunctionId);
  }
}
