/*
 * Reads the SystemUsesLightTheme value from the Windows Personalize registry key and maps it to a
 * theme: 0 is Dark, while 1, a missing value or anything else is Light.
 */
namespace DentalConfig.Services.UI
{
    public class WindowsRegistryThemeProvider : ISystemThemeProvider
    {
        private const string SYSTEM_USE_LIGHT_THEME_KEY = "SystemUsesLightTheme";

        public SystemTheme GetCurrentSystemTheme()
        {
            return ConvertRegistryEntryToSystemTheme(_registryEditor.GetInt32(SYSTEM_USE_LIGHT_THEME_KEY));
        }

        private static SystemTheme ConvertRegistryEntryToSystemTheme(int? registryValue)
        {
            return registryValue switch
            {
                0 => SystemTheme.Dark,
                1 => SystemTheme.Light,
                _ => SystemTheme.Light
            };
        }

        /// <summary>
        /// Although declared last, this field is initialized when the object is constructed, before
        /// any method can read it.
        /// </summary>
        private readonly RegistryEditorBase _registryEditor = new("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize");
    }
}
