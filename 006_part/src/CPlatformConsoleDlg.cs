/*
 * Opaque 280-byte layout for the console dialog, held through the bridge's dialog pointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 280)]
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct CPlatformConsoleDlg
{
    private long data;
}
