/*
 * Reports the operating system's current theme as one of two values, Light or Dark.
 */
using Microsoft.Win32;

namespace DentalConfig.Services.UI
{
    public enum SystemTheme
    {
        Light,
        Dark
    }
    public interface ISystemThemeProvider
    {
        SystemTheme GetCurrentSystemTheme();
    }
}
