/*
 * Reads an unsigned 32-bit ySum from the first four bytes and passes it to HeartRateDemo.Run at
 * construction. The returned heart rate and signal grade are then logged with ySum as one CSV row.
 */
using System;

namespace Verification.Model.Parser
{
    class PPG0Parser : ICommand
    {
        public readonly HeartRateOutput output;
        public PPG0Parser(byte[] buf)
        {
            uint ySum = BitConverter.ToUInt32(buf, 0);

            output = HeartRateDemo.Run(ySum);
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            log = $"{output.heartRate},{output.signalGrade},{output.ySum}\n";
            fileName = $"_log.csv";

            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = $"heart rate, signal grade, ySum\n";
            return 0;
        }
    }
}
