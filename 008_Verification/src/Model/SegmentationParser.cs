/*
 * Turns a packed segmentation mask into a byte mask, an optional composited image and a CSV log.
 * SaveData expands each input entry's low byte into eight cells and keeps the result for logging.
 * When an algorithm object was given, it then draws the mask over the frame with a background. The
 * log methods read the expanded mask, so SaveData must run before them.
 */
using System;
using System.Collections.Generic;
using Verification.Common;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    public class SegmentationParser : ICommand
    {
        Segmentation.algo_seg _algo;
        int[] _supportlist;
        public string prefix = "";
        public byte[] segmentationImage = null;
        public byte[] mapImage = null;
        public byte[] mapIndex = null;
        private int _isfeed_enable = 0;
        private int _drawmode = 0;
        /// <summary>
        /// The supported class list is copied into an array, so later changes to the list do not
        /// reach this parser.
        /// </summary>
        public SegmentationParser(int isfeed_enable, Segmentation.algo_seg algo, List<int> supportlist,int drawmode)
        {

            if(algo!=null)
                _algo = algo;
            _isfeed_enable = isfeed_enable;
            _supportlist = new int[supportlist.Count];
            for (int i = 0; i < supportlist.Count; i++)
                _supportlist[i]= supportlist[i];

            _drawmode = drawmode;
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            string _logstr = "";
            int i = 0;
            int j = 0;

            // The mask SaveData expanded is logged as rows of 40 cells; a remainder of less than 40
            // is dropped.
            int height = mapIndex.Length / 40;

            string _procmode = prefix;

            for (j = 0; j < height; j++)
            {
                for (i = 0; i < 40; i++)
                    _logstr += string.Format("{0},", mapIndex[i + j*40].ToString());
            }
            log = _procmode + ",N/A," + _logstr + "\n";
            fileName = prefix + "_log.csv";
            return 0;
        }

        /// <summary>
        /// Writes one "row j - col i" column per cell, in the same 40-wide order as ExecuteString.
        /// </summary>
        public override int ExecuteStringAttribute(ref string _logheader)
        {
            string _logstr = "";

            int height = mapIndex.Length / 40;
            int i = 0;
            int j = 0;

            for (j = 0; j < height; j++)
            {
                for (i = 0; i < 40; i++)
                    _logstr += string.Format("row {0} - col {1},", j.ToString(), i.ToString());
            }
            _logheader = "filename, frame," + _logstr + "\n";
            return 0;
        }
        /// <summary>
        /// The frame buffer holds 3 bytes per pixel and _parallelwidth pixels per row. For example,
        /// a 320x240 frame gives replaceheight 240. The packed mask is 40 cells wide and maskheight
        /// rows high, and the composite is written into a new array the size of parallel.
        /// </summary>
        public int SaveData(uint[] data,int _parallelwidth, int maskheight, byte[] parallel,byte[] bg)
        {
            int i = 0;
            int j = 0;
            int n = 40;
            int _pwidth=_parallelwidth;
            int replaceheight=240;
            int replaceoffset = 960;
            int switchline = 240;
            int mask = 0;
            int imgIndex = 0;
            byte[] bordergen;
            byte[] map = new byte[parallel.Length];
            replaceheight = parallel.Length / 3 / _pwidth;
            bordergen = new byte[data.Length * 8];
            // Bit 0 comes first. For example, 0x05 gives cells 255, 0, 255, 0, 0, 0, 0, 0. Bits
            // above the low byte are ignored.
            for (i = 0; i < data.Length; i++)
            {
                mask = (byte)(data[i] & 0xff);
                for (j = 0; j < 8; j++)
                {
                    if (((mask >> j) & 1)!=0)
                    {
                        bordergen[imgIndex] = 255;
                    }
                    imgIndex++;
                }
            }
            // The mask is kept for logging even without an algorithm object. In that case the
            // image fields keep their previous values.
            mapIndex = bordergen;
            if (_algo != null)
            {
                try
                {
                    
                    _algo.Draw_function(parallel, replaceheight, _pwidth, bg, replaceheight, _pwidth, bordergen, maskheight, n, map, ref switchline, ref replaceoffset, _drawmode, 0.7f);
                    segmentationImage = map;
                    mapImage = bordergen;
                    parallel = null;
                }
                catch(Exception e)
                {
                    segmentationImage = null;
                    System.Diagnostics.Trace.TraceInformation("exception = {0}\r\n", e.ToString());
                }
            }
            return 0;
        }
        public byte[] getImageData()
        {
            return segmentationImage;
        }
        public byte[] getFilterImageData()
        {
            return mapImage;
        }
        public byte[] getLogData()
        {
            return mapIndex;
        }
    }
}
