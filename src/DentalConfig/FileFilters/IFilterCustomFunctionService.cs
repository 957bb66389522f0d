namespace DentalConfig.FileFilters
{
    /// <summary>
    /// Defines interface for the file filter service, providing functionality to
    /// 1. Access an input file format handler
    /// 2. Access a custom function handler
    /// 3. Perform conversion of file filter vendor IDs to custom function vendor uuids (and vice-versa)
    /// </summary>
    public interface IFilterCustomFunctionService
    {
        /// <summary>
        /// Returns the handler for one custom function in a project's base directory; the overload
        /// below also fixes an input file.
        /// </summary>
        IFilterCustomFunctionHandler GetFilterCustomFunctionHandler(string customFunctionId, string basedir, string projectId);
        IFilterCustomFunctionHandler GetFilterCustomFunctionHandler(string customFunctionId, string basedir, string projectId, string inputFile);
        IFilterCustomFunctionHandlerHelper GetFilterCustomFunctionHandlerHelper(string customFunctionId);
        /// <summary>
        /// Translates the id between its vendor id forms.
        /// </summary>
        string GetCustomFunctionIdTranslation(string customFunctionId);
    }
}
