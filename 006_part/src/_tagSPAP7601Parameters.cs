/*
 * Opaque 4-byte parameter block, exactly one int wide, held via m_psPAP7601Parameters.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _tagSPAP7601Parameters
{
    private int data;
}
