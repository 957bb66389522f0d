using System.Collections.Generic;

namespace DentalConfig.FileFilters
{
  /// <summary>
  /// Results are IEnumerable and may be evaluated lazily, so enumerate once and keep a list if it
  /// is needed again. When RequiresExternalInputFile is true, source files are not moved into
  /// filter processing.
  /// </summary>
  public interface IFilterCustomFunctionHandlerHelper
  {
    /// <summary>
    /// Filters the files before it could be used with the filter processing path
    /// </summary>
    /// <returns>list of files which should go into the filter processing path</returns>
    IEnumerable<string> FilterInputFiles (IEnumerable<string> files);
    /// <summary>
    /// Finds a human readable name for file.
    /// </summary>
    /// <returns>human readable file id</returns>
    string GetHumanReadableName (string file);
    /// <summary>
    /// Processes the input file and tries to acquire a list of files to be used for copying as input files.
    /// </summary>
    IEnumerable<string> FilterDependentFiles (string inputFile, IEnumerable<string> dependentFiles);
    /// <summary>
    /// If this is true, the move source files to filterProcessing shouldn't be executed and the custom code needs
    /// to be called as is. 
    /// </summary>
    bool RequiresExternalInputFile { get; }
  }
}
