using System.Runtime.InteropServices;

namespace DentalGUIHelper;
/// <summary>
/// Layout of the Win32 RECT: the right and bottom edges are exclusive.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct RECT
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public int Width => Right - Left;

    public int Height => Bottom - Top;
}
