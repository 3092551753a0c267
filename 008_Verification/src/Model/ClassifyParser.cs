/*
 * Turns one raw two-class result into a CSV row for the log queue. DataParse decodes two signed
 * fixed-point scores and applies a softmax. It stores byte 0 and the second class's probability,
 * and ExecuteString formats whatever the latest DataParse stored. The number of fractional bits
 * comes from div, which SetDiv sets and which is 0 by default.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using Verification.ViewModels;
using CommonTool;
using System.Windows;
using Verification.Common;
using static Verification.Common.CommonDrawFunc;
using System.Drawing.Imaging;

namespace Verification.Model
{
    public class ClassifyParser : ICommand
    {
       
        public String prefix = "";
        /// <summary>
        /// Byte 0 of the last frame, then the probability of the second class.
        /// </summary>
        private float[] val = new float[2];
        public uint div = 0;
        public List<FrameItem> obj;
        public override int ExecuteString(ref string log, ref string fileName)
        {
            
            log = string.Format("{0},{1},{2}\n", prefix, val[0], val[1]);
            fileName = prefix + "_log.csv";
            return Constants.SUCCESS;

        }
        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "timestamp,detect,value\n";
            return Constants.SUCCESS;
        }


        public int DataParse(uint[] dataIn)
        {
            byte[] data = new byte[dataIn.Length];
            for (int i = 0; i < dataIn.Length; i++)
                data[i] = (byte)dataIn[i];

            // Bytes 2-3 form a little-endian value, and anything above 2047 is wrapped down by
            // 4096, so 0xFF,0x0F gives 4095 and then -1.
            int idx = (data[2] + (data[3] << 8));
            if (idx > 2047)
                idx -= 4096;
            int idx1 = (data[4] + (data[5] << 8));
            if (idx1 > 2047)
                idx1 -= 4096;

            // The low four bits of div give the fractional bit count: with div 4, a raw 32 becomes
            // 2.0.
            float lgt = (float)idx / (float)Math.Pow(2, div & 0xF);
            float lgt1 = (float)idx1 / (float)Math.Pow(2, div & 0xF);
            // Subtracting the larger score keeps both exponents at or below zero, so Math.Exp
            // cannot overflow; equal scores give 0.5 each.
            double targetval = lgt >= lgt1 ? lgt : lgt1;
            double expval = Math.Exp(lgt - targetval);
            double exp1val = Math.Exp(lgt1 - targetval);
            double sumval = expval + exp1val;
            expval /= sumval;
            exp1val /= sumval;

            // Truncates the probability to six decimal places, so 0.7310586 becomes 0.731058.
            int confval = (int)(exp1val * 1000000.0);

            val[0] = (byte)data[0];
            val[1] = confval / 1000000f;

            return Constants.SUCCESS;
        }

        public int SetDiv(uint _div)
        {
            div = _div;
            return Constants.SUCCESS;

        }
        public float[] GetData()
        {
            return val;
        }

    }
}
