/*
 * Application lifecycle states; exiting is -1 and Unknown is the default zero.
 */
namespace DentalConfig
{
  public enum SolverenNotificationEnvironmentStatus
  {
    SoftwareExiting = -1,
    Unknown = 0,
    SoftwareStarting = 1,
    NothingIsLoaded = 2,
    SomethingIsLoaded = 3,
    SomethingIsStillLoading = 4,
  }
}
