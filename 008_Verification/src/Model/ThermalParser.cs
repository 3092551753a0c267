/*
 * Decodes a thermal sensor frame, carried one byte per word, into detection boxes, an 8x8 grid of
 * temperatures and head-temperature readings, and logs the grid as CSV. DataParse fills the
 * thermaloutput record, rebuilds obj and overwrites uiThermalArray in place. The getters and
 * ExecuteString then read that state, so they reflect the last parsed frame. The box colour, label
 * and font come from the ConfigParser entry for each class index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using static Verification.Common.CommonDrawFunc;
using Verification.Common;

namespace Verification.Model
{
    class ThermalParser:ICommand
    {
        public string prefix = "";

        string _logHeader = "";

        thermaloutput _thermaloutput;
        public List<FrameItem> obj;
        public float[] uiThermalArray;

        ConfigParser _configParser;
        RegDataCalculatorClass _rCalc = new RegDataCalculatorClass();

        public byte[] rgbImage = null;
        public ThermalParser(ConfigParser configParser)
        {
            _thermaloutput = new thermaloutput();
            // object_num in the data must not exceed 5, the number of slots created here.
            _thermaloutput.obj = new detectionoutput[5];
            for (int i = 0; i < 5; i++)
            {
                _thermaloutput.obj[i] = new detectionoutput();
            }
            _thermaloutput.pixel_temp = new Int16[64];
            uiThermalArray = new float[64];
            _configParser = configParser;
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            // _logHeader is never assigned, so the log starts with a blank line before the grid
            // that LogFormatter formats from the 64 values and 8.
            log = _logHeader + "\n";
            LogFormatter lf = new LogFormatter();
            log = log + lf.FormatLog<float>(uiThermalArray, 8);
            fileName = prefix + ".csv";
            return 0;
        }

        /// <summary>
        /// Combines numbyte words into a little-endian integer, taking the low byte of each, and
        /// advances offset: the words 0x34 and 0x12 give 0x1234.
        /// </summary>
        int DataConvert(UInt32[] dataIn, ref int offset, int numbyte)
        {
            int ret = 0;
            for (int i = 0; i < numbyte; i++)
                ret += (byte)dataIn[offset + i] << (byte)(8*i);

            offset += numbyte;

            return ret;
        }

        public int DataParse(UInt32[] dataIn)
        {
            int ret = 1;
            int offset = 0;

            // The header holds the head temperature, its flag and the mask as 4 bytes each, then
            // the object count and a reserved byte, 14 bytes in all.
            _thermaloutput.headtemp = (UInt32)DataConvert(dataIn, ref offset, 4);
            _thermaloutput.headtemp_flag = (UInt32)DataConvert(dataIn, ref offset, 4);
            // The head temperature is kept only when its flag equals 1.
            if (_thermaloutput.headtemp_flag != 1)
                _thermaloutput.headtemp = 0;
            _thermaloutput.is_mask = (char)DataConvert(dataIn, ref offset, 4);
            _thermaloutput.object_num = (char)DataConvert(dataIn, ref offset, 1);
            _thermaloutput.reserved = (char)DataConvert(dataIn, ref offset, 1);

            // With no objects, the head temperature is cleared and the flag is set to 1000.
            if (_thermaloutput.object_num == 0)
            {
                _thermaloutput.headtemp = 0;
                _thermaloutput.headtemp_flag = 1000;
            }

            obj = new List<FrameItem>();

            // The return value is the first input word as an int.
            ret = (int)dataIn[0];

            // Object records follow the header at offset 14, 10 bytes each: x, y, w and h as
            // 16-bit values, then the class and confidence bytes. Five records end exactly at
            // offset 64.
            for (int i = 0; i < _thermaloutput.object_num; i++)
            {
                FrameItem temp = new FrameItem();
                _thermaloutput.obj[i].x = (Int16)DataConvert(dataIn, ref offset, 2);
                _thermaloutput.obj[i].y = (Int16)DataConvert(dataIn, ref offset, 2);
                _thermaloutput.obj[i].w = (Int16)DataConvert(dataIn, ref offset, 2);
                _thermaloutput.obj[i].h = (Int16)DataConvert(dataIn, ref offset, 2);
                _thermaloutput.obj[i].classtype = (char)DataConvert(dataIn, ref offset, 1);
                _thermaloutput.obj[i].confidence = (char)DataConvert(dataIn, ref offset, 1);

                temp.X = _thermaloutput.obj[i].x;
                temp.Y = _thermaloutput.obj[i].y;
                temp.Width = _thermaloutput.obj[i].w;
                temp.Height = _thermaloutput.obj[i].h;
                // The confidence is copied unscaled.
                temp.conf = _thermaloutput.obj[i].confidence;
                temp.classtype = _thermaloutput.obj[i].classtype;
                temp.Colorbgr = _configParser._mlinfo[temp.classtype].colorbgr;
                temp.type = _configParser._mlinfo[temp.classtype].strname;
                temp.showconf = _configParser._mlinfo[temp.classtype].showconf;
                temp.fontsize = _configParser._miscsetting._mlfont;
                obj.Add(temp);
            }

            // The second block starts at a fixed offset of 64 whatever the object count. The
            // ambient value sits at 64, the 64 pixel values at 66-193, the target point at 194-197
            // and three 32-bit temperatures at 198-209, so dataIn needs at least 210 words.
            offset = 64;
            _thermaloutput.ta_temp = (Int16)DataConvert(dataIn, ref offset, 2);

            for (int i = 0; i < 64; i++)
            {
                _thermaloutput.pixel_temp[i] = (Int16)DataConvert(dataIn, ref offset, 2);
                // Each pixel value is divided by 16: 0x0170 (368) becomes 23.0.
                uiThermalArray[i] = _rCalc.Calc16Bit2sComplement(_thermaloutput.pixel_temp[i], 16);
            }

            _thermaloutput.target_x = (Int16)DataConvert(dataIn, ref offset, 2);
            _thermaloutput.target_y = (Int16)DataConvert(dataIn, ref offset, 2);
            // Integer division by 100 drops the remainder, so 3650 becomes 36.
            _thermaloutput.raw_temp = (UInt32)DataConvert(dataIn, ref offset, 4) / 100;
            _thermaloutput.bg_temp = (UInt32)DataConvert(dataIn, ref offset, 4) / 100;
            _thermaloutput.core_temp = (UInt32)DataConvert(dataIn, ref offset, 4) / 100;

            return ret;
        }

        /// <summary>
        /// The flag argument is not used; this returns the list from the last DataParse.
        /// </summary>
        public List<FrameItem> GetData(int flag)
        {

            return obj;

        }

        /// <summary>
        /// Returns the same array every time, so a reference that a caller holds changes on the
        /// next DataParse.
        /// </summary>
        public float[] GetData()
        {

            return uiThermalArray;

        }

        public uint GetForHeadTemp()
        {
            return _thermaloutput.headtemp;
        }

        public uint GetForHeadFlag()
        {
            return _thermaloutput.headtemp_flag;
        }

        public Int16 GetForHeadPointX()
        {
            return _thermaloutput.target_x;
        }

        public Int16 GetForHeadPointY()
        {
            return _thermaloutput.target_y;
        }

    }

    /// <summary>
    /// One detection as read from the frame, before it is turned into a FrameItem.
    /// </summary>
    class detectionoutput
    {
        public Int16 x;
        public Int16 y;
        public Int16 w;
        public Int16 h;
        public char classtype;
        public char confidence;
    }

    /// <summary>
    /// Fields are in frame order; raw_temp, bg_temp and core_temp hold their values after division
    /// by 100.
    /// </summary>
    class thermaloutput
    {
        public uint headtemp;
        public uint headtemp_flag;
        public char is_mask;
        public char object_num;
        public char reserved;
        public detectionoutput[] obj;
        public Int16 ta_temp;
        public Int16[] pixel_temp;
        public Int16 target_x;
        public Int16 target_y;
        public uint raw_temp;
        public uint bg_temp;
        public uint core_temp;
    }
}
