using System.Runtime.InteropServices;

namespace DentalGUIHelper;
/// <summary>
/// Layout of the Win32 POINT, in device pixels.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct POINT
{
    public int X;
    public int Y;

    public POINT(int x, int y)
    {
        X = x;
        Y = y;
    }
}
