/*
 * Yields file names for a working directory and project identifier.
 */
using System.Collections.Generic;

namespace DentalConfig.FileFilters
{
  public delegate IEnumerable<string> FilterCustomFunctionFileProvider (string workingDir, string projectId);
}
