/*
 * Opaque 8-byte layout for the controller that the bridge stores in its constructor.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct IPlatformCtrl
{
    private long data;
}
