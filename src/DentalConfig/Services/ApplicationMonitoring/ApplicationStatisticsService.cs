/*
 * Forwards feature-usage logging calls to SolverenAppInfo and returns its integer result
 * unchanged. The class keeps no state.
 */
using welnodor.Maintenance;

namespace DentalConfig.Services.ApplicationMonitoring;

public class ApplicationStatisticsService : IApplicationStatisticsService
{
    public int StatisticsLogUsage(string FeatureName)
    {
        return SolverenAppInfo.StatisticsLogUsage(FeatureName);
    }

    public int StatisticsLogUsageWithCount(string FeatureName, uint count)
    {
        return SolverenAppInfo.StatisticsLogUsageWithCount(FeatureName, count);
    }
}
