/*
 * Holds one binary registry value: its raw bytes in data, plus Name.
 */
namespace DentalConfig
{
    /// <summary>
    /// REG_BINARY.
    /// </summary>
    public class WinRegistryValueBinary : WinRegistryValue
    {
        public byte[] data;
    }
}
