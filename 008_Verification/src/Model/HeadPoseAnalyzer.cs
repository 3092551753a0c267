/*
 * Packed head-pose records for native interop: an analyzer holding nine int counts and nine
 * direction entries, 36 plus 72 bytes, 108 in all.
 */
using System.Runtime.InteropServices;

namespace Verification.Model
{
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct HeadPoseAnalyzer
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public int[] captured_count_directions;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public DirectionAngles[] directions;
    }

    /// <summary>
    /// Backed by byte, with nine values from 0 to 8, the same count as the nine-element arrays
    /// above.
    /// </summary>
    public enum HeadPoseDirection : byte
    {
        TOP_LEFT = 0,
        TOP_CENTER,
        TOP_RIGHT,
        MIDDLE_LEFT,
        MIDDLE_CENTER,
        MIDDLE_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT
    }

    /// <summary>
    /// Eight bytes with Pack = 1: a one-byte direction, three shorts, then one byte.
    /// </summary>
    [StructLayout(layoutKind: LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct DirectionAngles
    {
        public HeadPoseDirection direction;

        public short roll;

        public short yaw;

        public short pitch;

        public byte required_count;
    }
}
