/*
 * Packed record holding only a 128-short array, marshaled inline as 256 bytes.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct fr_output_t
    {
        [MarshalAs(unmanagedType: UnmanagedType.ByValArray, SizeConst = 128)]
        public short[] feature;
    }
}
