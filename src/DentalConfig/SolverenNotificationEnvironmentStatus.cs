/*
 * Environment states: -1 is exiting, 0 is unknown, and 1 to 4 run from starting through loading.
 */
namespace DentalConfig
{
    public enum SolverenNotificationEnvironmentStatus
    {
        SoftwareExiting=-1,
        Unknown=0,
        SoftwareStarting=1,
        NothingIsLoaded=2,
        SomethingIsLoaded=3,
        SomethingIsStillLoading=4
    }
}
