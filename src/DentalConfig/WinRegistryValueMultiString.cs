/*
 * Holds one multi-string registry value as an array of strings.
 */
namespace DentalConfig
{
    /// <summary>
    /// REG_MULTI_SZ.
    /// </summary>
    public class WinRegistryValueMultiString : WinRegistryValue
    {
        public string[] Values;
    }
}
