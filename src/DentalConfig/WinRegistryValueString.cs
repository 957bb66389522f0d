/*
 * Holds one single-string registry value, its text in Value.
 */
namespace DentalConfig
{
    /// <summary>
    /// REG_SZ.
    /// </summary>
    public class WinRegistryValueString : WinRegistryValue
    {
        public string Value;
    }
}
