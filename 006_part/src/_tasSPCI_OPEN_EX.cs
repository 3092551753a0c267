/*
 * Opaque 64-byte extended open block, reached through the bridge's m_psPCI_Open_Ex pointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[UnsafeValueType]
internal struct _tasSPCI_OPEN_EX
{
    private long data;
}
