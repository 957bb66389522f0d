/*
 * Records feature usage by name, once or with a count, returning an int.
 */
namespace DentalConfig.Services.ApplicationMonitoring
{
	public interface IApplicationStatisticsService
	{
        int StatisticsLogUsage(string FeatureName);

        int StatisticsLogUsageWithCount(string FeatureName, uint count);

    }
}
