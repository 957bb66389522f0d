namespace DentalConfig
{
    /// <summary>
    /// Win32 window message numbers (WM_*).
    /// </summary>
    public enum WindowsMessages : int
    {
        DESTROY = 0x0002,
        ACTIVATE = 0x0006,
        ACTIVATEAPP = 0x001C,
    }
}
