/*
 * Opaque 16-byte parameter block held via m_psSerialPortParameters; only the first eight bytes are
 * named.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _tagSSerialPortParameters
{
    private long data;
}
