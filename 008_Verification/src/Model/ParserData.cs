/*
 * Plain data holder for parsed results: a prefix string, a byte array, a uint array and control
 * and event flags.
 */
namespace Verification.Model
{
    public class ParserData
    {
        public string _parserPrefix;
        public byte[] _parallelrgbarray;
        public uint[] _data;
        public uint _localcontrol;
        public uint _Eventflag;
        public int _SubEventflag;
    }
}
