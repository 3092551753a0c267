/*
 * Opaque 32-byte vendor request block; Size sets its length while one long names the start.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _tagSVendorRequestParameters
{
    private long data;
}
