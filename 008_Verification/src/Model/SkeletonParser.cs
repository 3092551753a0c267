/*
 * Turns skeleton output records into CSV log rows and hands them to an optional post-processing
 * algo that draws onto the frame. SaveData stores the frame as mapImage and the byte payload as
 * mapIndex, and records the person count. ExecuteString later decodes mapIndex, one 78-byte record
 * per person, into 18 keypoints of x, y and a visibility flag. The log depends on SaveData having
 * run with an algo, because only then are mapIndex and totalnum set.
 */
using System;
using Verification.Common;
using System.Windows;

namespace Verification.Model
{
    class SkeletonParser : ICommand
    {

        PostProcess.algo_ske _algo;
        public string prefix = "";
        public byte[] mapImage = null;
        public byte[] mapIndex = null;
        private int _isfeed_enable = 0;
        private bool _smoothflag = false;
        private UInt32 totalnum = 0;
        private UInt32 _isnot_240 = 0;

        public SkeletonParser(int isfeed_enable, UInt32 smoothflag,PostProcess.algo_ske algo)
        {
            if (algo != null)
                _algo = algo;
            // Only bit 0 of smoothflag is looked at; any other bits are ignored.
            if ((smoothflag & 0x1) != 0)
                _smoothflag = true;
            _isfeed_enable = isfeed_enable;
            return;
        }
        public override int ExecuteString(ref string log,ref string fileName)
        {
            string logcontext = "";
            int j = 0,k = 0;
            // Each person record holds 18 x bytes at offset 0, 18 y bytes at offset 18, and 18
            // two-byte visibility values at offset 40. The divisors scale x by 80 and y by 60, or
            // by 44 when the frame height is not a multiple of 240.
            int[] offset = new int[] { 0, 18, 40 };
            int[] value = new int[] { 80, 60, 65535 };
            int numofkepoint = 18;
            int pitch = 78;
            string tempprefix = prefix;
            float tempvalue=0;
            if(_isnot_240 == 1)  value[1] = 44;

            for (int n = 0; n < totalnum; n++)
            {
                string[] part = prefix.Split(new char[] { '+' });
                if (part.Length == 1)
                    tempprefix = part[0];
                else
                    tempprefix = part[1];
                logcontext += tempprefix + ",N/A,";
                for (j = 0; j < numofkepoint; j++)
                {
                    for (k = 0; k < 3; k++) {
                        // The visibility value is little-endian; divided by 65535, it is below 1
                        // unless the raw value is 65535. So every other value logs 1, and only
                        // 65535 logs 0.
                        if (k==2)
                        {
                            tempvalue = (float)(mapIndex[n * pitch + j * 2 + offset[k]] + (mapIndex[n * pitch + j * 2 + 1 + offset[k]] << 8)) / value[k];
                            tempvalue = (tempvalue < 1) ? 1 : 0;
                        }
                        else
                        {
                            // For person n=1, keypoint j=2, the x byte is at 78+2=80 and the y
                            // byte is at 78+2+18=98.
                            tempvalue = (float)mapIndex[n * pitch + j + offset[k]] / value[k];
                        }
                        logcontext += string.Format("{0},", tempvalue.ToString());
                    }
                    
                }
                logcontext += string.Format("\n");
            }
            log = logcontext;
            fileName = prefix + "_log.csv";
           
            return 0;
        }
        public override int ExecuteStringAttribute(ref string _logheader)
        {
            string kpbody = "";
            string[] kpatt = new string[] { "x", "y", "v" };
            int numofkepoint = 18;
            int k = 0;
            int j = 0;

            for (j = 0; j < numofkepoint; j++)
            {
                for (k = 0; k < 3; k++)
                    kpbody += string.Format("keypoints_{0}_{1},", j.ToString(), kpatt[k]);
            }
            // The header names 54 columns, keypoints_0_x through keypoints_17_v, in the same order
            // as the rows.
            _logheader = "filename, frame," + kpbody + "\n";
            return 0;
        }
        public int SaveData(UInt32[] data, int width, byte[] parallel)
        {
            int px_perline = width;
            int height = 1080;
            int  datalen = 2;
            // The first two elements are a header; data[0] holds the person count, and the rest
            // become the byte payload, each element cut to its low byte.
            byte[] input = new byte[data.Length - datalen];
            UInt32 inputnum=0;
            // Height is derived from the Bgr24 frame size; 1920×1080×3 bytes with width 1920 gives
            // 1080.
            height = parallel.Length / 3 / px_perline;
            mapImage = parallel;
            inputnum = data[0];
            if (_algo != null)
            {
                for (int i = 0; i < input.Length; i++)
                    input[i] = (byte)data[i + datalen];
                mapIndex = input;
                if (inputnum != 0)
                {
                    _algo.skeleton_postprocess(mapImage, height, px_perline, input, (int)inputnum, _smoothflag, false);
                }
                totalnum = inputnum;
                // 1080 % 240 = 120, so a 1080-line frame sets the flag. Nothing here clears it, so
                // it stays set for later frames.
                if ((height % 240)!=0)
                    _isnot_240 = 1;
            }
            return 0;
        }

        public byte[] getImageData()
        {
            return mapImage;
        }
        public byte[] getLogData()
        {
            return mapIndex;
        }
    }
}
