namespace DentalConfig.FileFilters
{
    /// <summary>
    /// Factory for creating filter custom function handlers based on the supplied customFunctionId
    /// </summary>
    public interface IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// Creates an instance of a custom function handler
        /// </summary>
        /// <param name="customFunctionId">The custom function id.</param>
        /// <param name="basedir">The base directory.</param>
        /// <param name="projectId">The project id.</param>
        /// <returns>
        /// Interface to the created filter custom function handler
        /// </returns>
        IFilterCustomFunctionHandler Create(string customFunctionId, string basedir, string projectId);

        /// <summary>
        /// Same as the overload above, additionally given a specific input file to process.
        /// </summary>
        IFilterCustomFunctionHandler Create(string customFunctionId, string basedir, string projectId, string inputFile);
        /// <summary>
        /// Creates the helper that filters and names files for a custom function, needing no
        /// directory or project.
        /// </summary>
        IFilterCustomFunctionHandlerHelper CreateHelper(string customFunctionId);
    }
}
