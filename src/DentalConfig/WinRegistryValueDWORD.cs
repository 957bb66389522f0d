/*
 * Holds one 32-bit registry value as a nullable signed int.
 */
namespace DentalConfig
{
    /// <summary>
    /// REG_DWORD.
    /// </summary>
    public class WinRegistryValueDWORD : WinRegistryValue
    {
        public int? Value;
    }
}
