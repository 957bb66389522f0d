/*
 * Delegate type yielding file paths for a working directory and a project id.
 */
namespace DentalConfig.FileFilters
{
    using System.Collections.Generic;

    public delegate IEnumerable<string> FilterCustomFunctionFileProvider(string workingDir, string projectId);
}
