/*
 * Delegate signatures for register writes, single and burst reads, and a keyword source.
 */
namespace RegTable.Model
{
    public delegate int RegWrite(int Addr, int Val);
    public delegate int RegRead(int Addr, ref int Val);
    public delegate int RegReadBurst(int Addr, int Length, ref int[] Val);

    public delegate string GetKeyWord();
}
