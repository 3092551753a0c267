/*
 * Reads two unsigned 32-bit sums from bytes 0-3 and 4-7, so data needs at least 8 bytes, and logs
 * them as one CSV row to "_log.csv".
 */
using System;

namespace Verification.Model.Parser
{
    class PPG1Parser : ICommand
    {
        public readonly uint on_ySum;
        public readonly uint off_ySum;

        public PPG1Parser(byte[] data)
        {
            on_ySum = BitConverter.ToUInt32(data, 0);
            off_ySum = BitConverter.ToUInt32(data, 4);
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            log = $"{on_ySum},{off_ySum}\n";
            fileName = $"_log.csv";

            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = $"on ySum, off ySum\n";
            return 0;
        }
    }
}
