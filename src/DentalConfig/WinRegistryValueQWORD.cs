/*
 * Holds one 64-bit registry value as a nullable signed long.
 */
namespace DentalConfig
{
    /// <summary>
    /// REG_QWORD.
    /// </summary>
    public class WinRegistryValueQWORD : WinRegistryValue
    {
        public long? Value;
    }
}
