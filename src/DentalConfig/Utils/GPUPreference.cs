/*
 * GPU preference levels. UseWindowsSettings is -1, so it lies outside the 0–2 range of the other
 * three.
 */
namespace DentalConfig.Utils
{
    public enum GPUPreference
    {
        UseWindowsSettings = -1,
        LetWindowsDecide = 0,
        EnergySaving = 1,
        HighPerformance = 2
    }
}
