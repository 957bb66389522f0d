/*
 * Imports the Windows shell's StrCmpLogicalW. It compares Unicode strings and reads runs of digits
 * as numbers, so "file2" sorts before "file10"; the result is negative, zero or positive.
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
