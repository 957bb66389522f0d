namespace DentalConfig.FileFilters
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines an interface for provisioning data required for filtering per custom function.
    /// </summary>
    public interface IFilterCustomFunctionHandler
    {
        /// <summary>
        /// Return the file locations needed to process data.
        /// </summary>
        /// <returns>Input directory paths.</returns>
        IEnumerable<string> GetFilesRequired();

        /// <summary>
        /// Asynchronously get the data for processing in the correct order.
        /// </summary>
        /// <param name="ct">Cancelation token.</param>
        /// <param name="progress">Reporting progress callback.</param>
        /// <returns>Ready to filter input arguments.</returns>
        Task<List<string>> GetFinalFiles(CancellationToken ct, IProgress<double> progress);

        /// <summary>
        /// Returns the UI helper for selecting this function's data; its SelectionHelperKey lets
        /// the caller check that the helper matches.
        /// </summary>
        IFilterCustomFunctionDataSelectionHelper GetDataSelectionHelper();
    }
}
