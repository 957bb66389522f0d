/*
 * Release stages ordered by value; Unknown is -1, so Release is the default.
 */
namespace DentalConfig
{
  public enum DevelopmentState
  {
    Unknown = -1,
    Release = 0,
    Prototype = 1,
    TestVersion = 2,
    AlphaVersion = 3,
    BetaVersion = 4,
    ReleaseCandidate = 5
  }
}
