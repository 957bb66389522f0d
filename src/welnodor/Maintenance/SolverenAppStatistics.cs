/*
 * Statistics callback with a feature name and an event count, plus package information.
 */
using System.Collections.Concurrent;

namespace welnodor.Maintenance;

public delegate void SolverenAppStatisticEventHandler(string FeatureOrFunctionName, uint countOfEvents);

public struct InstalledPackageInformation
{
    public string VersionDateString;
    public string PackageName;
}
