/*
 * Statistics callback that receives a feature or function name and an unsigned event count.
 */
namespace welnodor.Maintenance
{
    public delegate void SolverenAppStatisticEventHandler(string FeatureOrFunctionName, uint countOfEvents);
}
