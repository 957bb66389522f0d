/*
 * Imports Windows StrCmpLogicalW, which compares digit runs numerically, so "file2" sorts before
 * "file10".
 */
using System.Runtime.InteropServices;
using System.Security;

namespace DentalConfig.Utils
{
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);
    }
}
