/*
 * Contract for helpers that narrow lists of input files and dependent files, give a file a display
 * name, and flag whether an external input file is required.
 */
namespace DentalConfig.FileFilters
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines file filter helper functions
    /// </summary>
    public interface IFilterCustomFunctionHandlerHelper
    {
        IEnumerable<string> FilterInputFiles(IEnumerable<string> files);
        string GetHumanReadableName(string file);
        IEnumerable<string> FilterDependentFiles(string inputFile, IEnumerable<string> dependentFiles);
        bool RequiresExternalInputFile { get; }
    }
}
