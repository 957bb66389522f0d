namespace DentalGUIHelper;
/// <summary>
/// Win32 constants used with the native window calls.
/// </summary>
public static class Win32Constants
{
    /// <summary>
    /// The nCmdShow values of ShowWindow, also the showCmd of WINDOWPLACEMENT.
    /// </summary>
    public enum ShowWindowCommands
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11
    }
}
