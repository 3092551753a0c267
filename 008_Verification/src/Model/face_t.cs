/*
 * Packed face record of 50 bytes: four ushorts and seven shorts (22 bytes), then two seven-short
 * keypoint arrays (28 bytes).
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct face_t
    {
        public ushort x;

        public ushort y;

        public ushort w;

        public ushort h;

        public short roll;

        public short yaw;

        public short pitch;

        public short roi_x1;

        public short roi_y1;

        public short roi_x2;

        public short roi_y2;

        /// <summary>
        /// Each keypoint array is marshaled inline as exactly seven shorts, 14 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public short[] keypoint_x;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public short[] keypoint_y;
    }
}
