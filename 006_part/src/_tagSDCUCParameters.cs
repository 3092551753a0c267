/*
 * Opaque 24-byte parameter block; the Size attribute fixes its length beyond the single int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[UnsafeValueType]
internal struct _tagSDCUCParameters
{
    private int data;
}
