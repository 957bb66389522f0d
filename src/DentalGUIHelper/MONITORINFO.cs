/*
 * Mirrors the Win32 MONITORINFO struct; cbSize must hold the struct size before use.
 */
namespace DentalGUIHelper;
public struct MONITORINFO
{
    public uint cbSize;
    public RECT rcMonitor;
    public RECT rcWork;
    public uint dwFlags;
}
