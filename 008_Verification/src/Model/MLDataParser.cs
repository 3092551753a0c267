/*
 * Reads a list of detection boxes and writes it as CSV. DataParse takes the object count from
 * entry 4 and reads 12-entry records starting at entry 6. ExecuteString writes one row per box
 * with the raw stored values, or one zero row when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Verification.Common;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    public class MLDataParser : ICommand
    {
        /// <summary>
        /// Rebuilt by each DataParse. It is left empty when the count is zero.
        /// </summary>
        public List<FrameItem> obj;

        public string prefix = "";

        /// <summary>
        /// Only the first row carries prefix and the count; later rows leave both columns empty.
        /// Values are written as stored, with no scaling.
        /// </summary>
        public override int ExecuteString(ref string log, ref string fileName)
        {
            string _logstr = "";
            string _procmode = "";
            string _objnum = "";

            for (int i = 0; i < obj.Count; i++)
            {               
                if (i == 0)
                {
                    _procmode = prefix;
                    _objnum = obj.Count.ToString();
                }

                _logstr += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", _procmode, _objnum, obj[i].X, obj[i].Y, obj[i].Width, obj[i].Height, obj[i].classtype, obj[i].conf);
                _procmode = "";
                _objnum = "";
            }
            if (obj.Count == 0)
            {
                _procmode = prefix;
                _objnum = obj.Count.ToString();
                _logstr += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", _procmode, _objnum, 0, 0, 0, 0, 0, 0);
            }
            log = _logstr;
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "timestamp,num,x,y,width,height,class,confidence\n";
            return 0;
        }

        

        /// <summary>
        /// Record z starts at 6 + 12z: object id, X, Y, Width and Height as low/high byte pairs,
        /// then class and confidence. A count of zero returns -1 with an empty list.
        /// </summary>
        public int DataParse(uint[] dataIn)
        {
            int offset = 6;
            int DataLen = 12;
            int objcnt = (int)dataIn[4];
            uint[] dataOut = new uint[1024];

            obj = new List<FrameItem>();

            if (objcnt == 0)
                return -1;

            // The copy target has 1024 entries, so Array.Copy throws for any input longer than
            // that.
            Array.Copy(dataIn, dataOut, dataIn.Length);
            for (int z = 0; z < dataOut[4]; z++)
            {
                FrameItem tempCoord = new FrameItem();
                tempCoord.objid = dataOut[offset + z * DataLen] + (dataOut[offset + z * DataLen + 1] << 8);
                tempCoord.X = dataOut[offset + z * DataLen + 2] + (dataOut[offset + z * DataLen + 3] << 8);
                tempCoord.Y = dataOut[offset + z * DataLen + 4] + (dataOut[offset + z * DataLen + 5] << 8);
                tempCoord.Width = dataOut[offset + z * DataLen + 6] + (dataOut[offset + z * DataLen + 7] << 8);
                tempCoord.Height = dataOut[offset + z * DataLen + 8] + (dataOut[offset + z * DataLen + 9] << 8);
                tempCoord.classtype = (int)dataOut[offset + z * DataLen + 10];
                tempCoord.conf = dataOut[offset + z * DataLen + 11];
                obj.Add(tempCoord);
            }
            // The return value is taken from the object count at index 4 that
            // drives the loop.
            objcnt = (int)dataOut[4];
            return objcnt;
        }

        public List<FrameItem> GetData(int flag)
        {
            return obj;
        }
    }
}
