/*
 * Packed smoother record of 14 bytes: a ten-sbyte inline buffer followed by four byte fields.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct FaceIDSmoother
    {
        /// <summary>
        /// Marshaled inline as exactly ten elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public sbyte[] buffer;

        public byte buffer_size;

        public byte current_size;

        public byte index;

        public byte threshold;
    }
}
