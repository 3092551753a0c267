/*
 * Packed 13-byte record: one byte, a four-byte uint, then eight single bytes.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct RawData13Bytes
    {
        public byte loss;

        /// <summary>
        /// Sits at offset 1, unaligned, because Pack = 1 adds no padding.
        /// </summary>
        public uint rawData;

        public byte non_zero1;

        public byte non_zero2;

        public byte non_zero3;

        public byte frame_count;

        public byte time;

        public byte rsv;

        public byte touch;

        public byte rsv2;
    }
}
