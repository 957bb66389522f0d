/*
 * Declares native Windows entry points for finding the process that owns a window, opening that
 * process with query and read rights, reading its executable or module path, mapping DOS device
 * names to their targets, and closing the handle. The class holds these declarations, a shared
 * path buffer and the access flags.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DentalConfig;

public class AppMonitor
{
    /// <summary>
    /// Capacity comes from PathBufferSize; because that is a const, its value is already fixed when
    /// this static initializer runs, even though it is declared further down.
    /// </summary>
    private static readonly StringBuilder _PathBuffer = new((int)PathBufferSize);

    [Flags]
    private enum ProcessAccessFlags : uint
    {
        /// <summary>
        /// The flags combine bitwise, so QueryInformation | Read passed to OpenProcess gives 0x410.
        /// </summary>
        QueryInformation = 0x00000400,
        Read = 0x00000010
    }

    private const uint PathBufferSize = 512;

    [DllImport("psapi.dll")]
    private static extern uint GetModuleFileNameEx(IntPtr hProcess, IntPtr hModule, StringBuilder lpFilename, uint nSize);
    

    [DllImport("psapi.dll")]
    private static extern uint GetProcessImageFileName(IntPtr hProcess, StringBuilder lpImageFileName, uint nSize);    


    [DllImport("kernel32.dll")]
    private static extern IntPtr OpenProcess(ProcessAccessFlags dwDesiredAccess, [In, MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, uint dwProcessId);

    /// <summary>
    /// lpdwSize goes in as the buffer capacity and comes back as the number of characters written.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref uint lpdwSize);

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error report why a lookup failed; LPStr marshals both
    /// strings as ANSI.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint QueryDosDevice([In, MarshalAs(UnmanagedType.LPStr)] string lpDeviceName,
        [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder lpTargetPath, uint uuchMax);

    [DllImport("Kernel32.dll")]
    private static extern IntPtr GetModuleHandle(string lpModuleName);    

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);   

    [DllImport("Kernel32.dll")]
    private static extern bool CloseHandle(IntPtr hObject);
}
