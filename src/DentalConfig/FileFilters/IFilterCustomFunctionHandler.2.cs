using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.FileFilters
{
  /// <summary>
  /// GetFilesRequired always runs first, and GetFinalFiles runs once the required files are
  /// prepared. GetFinalFiles returns new files, never ones inside the project directory. progress
  /// is optional.
  /// </summary>
  public interface IFilterCustomFunctionHandler
  {
    /// <summary>
    /// This function is guranteed to be called first before any other functions have been called.
    /// </summary>
    /// <returns>list of file names (not paths). The paths are the project path</returns>
    IEnumerable<string> GetFilesRequired ();
    /// <summary>
    /// This function will be finally called when all files have be prepared.
    /// </summary>
    /// <param name="ct">a cancellation token</param>
    /// <param name="progress">you can either pass a lambda to this function or define a callback interface into which to pass this variable. Its optional</param>
    /// <remarks>
    /// Note that the contract of the function is that it returns A NEW list of files! Whichever code triggers the call then choose which one to keep.
    /// The files in the returned list MUST NOT be located at the project directory location.
    /// </remarks>
    Task<List<string>> GetFinalFiles (CancellationToken ct, IProgress<double> progress);
    /// <summary>
    /// Creates a data selection helper to provide a GUI selector
    /// </summary>
    IFilterCustomFunctionDataSelectionHelper GetDataSelectionHelper ();
  }
}
