/*
 * Sets a registry value and closes a window by name, reporting success as a bool.
 */
namespace DentalConfig.Services.Interface
{
    public interface IOperatingSystemInteropService
    {
        bool SetRegistryKey(string keyName, string valueName, object value);

        bool CloseWindowByName(string windowName);
    }
}
