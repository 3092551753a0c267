/*
 * Opaque 40-byte extended vendor request block, eight bytes larger than the plain vendor request
 * layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _tagSVendorRequestParametersEx
{
    private long data;
}
