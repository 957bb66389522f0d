namespace DentalGUIHelper;
/// <summary>
/// The hWndInsertAfter values of SetWindowPos that set or clear the topmost state.
/// </summary>
public static class WindowHandlePlacement
{
    public const int HWND_TOPMOST = -1;
    public const int HWND_NOTOPMOST = -2;
}
