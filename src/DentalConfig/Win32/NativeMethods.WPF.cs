/*
 * Matches the first four one-byte fields of the Windows process environment block. Pack = 1 keeps
 * them at byte offsets 0–3 with no padding, so BeingDebugged is at offset 2.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace DentalConfig.Win32
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NativeProcessEnvironmentBlockHeader
    {
        public byte InheritedAddressSpace;
        public byte ReadImageFileExecOptions;
        public byte BeingDebugged;
        public byte BitField1;
    }
}
