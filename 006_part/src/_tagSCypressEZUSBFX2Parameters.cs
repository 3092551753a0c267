/*
 * Opaque 8-byte parameter block held through the bridge's m_psCypressEZUSBFX2Parameters pointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _tagSCypressEZUSBFX2Parameters
{
    private int data;
}
