/*
 * Decodes a detection frame from a word array into FrameItem boxes and writes them as CSV log
 * rows. DataParse must run first: it rebuilds obj from the raw words and attaches the colour,
 * label, confidence display and font from the ConfigParser entry for each class. ExecuteString
 * then reads obj and prefix to emit one row per object. _isfeed_enable, fixed at construction,
 * picks the first CSV column (filename or timestamp) and decides whether coordinates are moved
 * from the box centre to the top-left corner.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using static Verification.Common.CommonDrawFunc;
using Verification.Common;
using System.Diagnostics;

namespace Verification.Model
{
    public class DetectionDataParser:ICommand
    {
        public string prefix = "";

        public List<FrameItem> obj;

        ConfigParser _configParser;

        string[] result;

        int _isfeed_enable = 0;

        public DetectionDataParser(ConfigParser configParser, int isfeed_enable)
        {
            _configParser = configParser;
            _isfeed_enable = isfeed_enable;
        }
        public override int ExecuteString(ref string log, ref string fileName)
        {
            string log1 = "";
            string temp1 = "";
            string temp2 = "";
            double confidence = 0;
            double x1, y1;
            if (_isfeed_enable == 1)
            {
                // In feed mode the prefix is split on '+', and the second part becomes the first
                // column; with no '+' the whole prefix is used, so "cam+img001" gives "img001".
                result = prefix.Split('+');
                if (result.Length == 1)
                    temp1 = result[0];
                else
                    temp1 = result[1];
            }
            else
            {
                temp1 = prefix;
            }
            temp2 = obj.Count.ToString();

            for (int i = 0; i < obj.Count; i++)
            {
                if (_isfeed_enable == 1)
                {
                    // Feed mode treats X,Y as the box centre and moves to the top-left corner,
                    // clamping at 0: X=50 with Width=120 gives 0 rather than -10.
                    x1 = obj[i].X > obj[i].Width / 2 ? obj[i].X - obj[i].Width / 2 : 0;
                    y1 = obj[i].Y > obj[i].Height / 2 ? obj[i].Y - obj[i].Height / 2 : 0;
                }
                else
                {
                    x1 = obj[i].X;
                    y1 = obj[i].Y;
                }
                // With _is_tp3 set, the confidence is logged raw; otherwise it is scaled by 1/256,
                // so a raw 128 logs as 0.5.
                if (_configParser._is_tp3 == 1)
                    confidence = obj[i].conf;
                else
                    confidence = obj[i].conf / 256.0;

                log1 += String.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", temp1, temp2, x1, y1, obj[i].Width, obj[i].Height,
                    obj[i].classtype, confidence);
                // The object count goes only on the first row; clearing it here leaves that column
                // blank on later rows.
                temp2 = "";
            }
            // An empty frame still yields one row, with count 0 and every field 0, so each frame
            // appears in the log.
            if (obj.Count == 0)
            {
                log1 += String.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", temp1, temp2, 0, 0, 0, 0, 0, 0);
            }
            log = log1;
            // The file name uses the full prefix, not the part kept for the first column.
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            if (_isfeed_enable == 1)
                _logheader = "filename,num,x,y,w,h,class,confidence\n";
            else
                _logheader = "timestamp,num,x,y,w,h,class,confidence\n";
            return 0;
        }

        /// <summary>
        /// Word 0 holds the object count, word 1 is skipped, and each object takes 10 words from
        /// index 2: X, Y, Width and Height as low/high byte pairs, then the class index, then the
        /// confidence. Returns the count, or 0 when the data is too short.
        /// </summary>
        public int DataParse(UInt32[] dataIn)
        {
            int obj_ptr = 2;
            int obj_num = 0;
            int ObjectW = 10;


            obj = new List<FrameItem>();


            // Example: a count of 3 needs at least 3*10+2 = 32 words.
            obj_num = (int)dataIn[0];
            // This bound counts the 2-word header as well as the object words. When the check
            // trips, obj is left empty and 0 is returned.
            if ((dataIn[0] * ObjectW + obj_ptr) > dataIn.Length)
            {
                System.Diagnostics.Trace.TraceInformation("error happend!!");
                return 0;
            }
            for (int i = 0; i < dataIn[0]; i++)
            {
                FrameItem temp = new FrameItem();
                // Each coordinate combines two words as the low byte plus the high byte shifted by
                // 8: the words 0x20 and 0x01 give 0x120 = 288.
                temp.X = dataIn[obj_ptr + i * ObjectW + 0] + (dataIn[obj_ptr + i * ObjectW + 1] << 8); ;
                temp.Y = dataIn[obj_ptr + i * ObjectW + 2] + (dataIn[obj_ptr + i * ObjectW + 3] << 8); ;
                temp.Width = dataIn[obj_ptr + i * ObjectW + 4] + (dataIn[obj_ptr + i * ObjectW + 5] << 8);
                temp.Height = dataIn[obj_ptr + i * ObjectW + 6] + (dataIn[obj_ptr + i * ObjectW + 7] << 8);
                temp.conf = dataIn[obj_ptr + i * ObjectW + 9];
                temp.classtype = (int)dataIn[obj_ptr + i * ObjectW + 8];
                // The class index must be a valid key into _mlinfo; the matching entry supplies
                // the colour string, the label and whether the confidence is shown.
                temp.Colorbgr = _configParser._mlinfo[temp.classtype].colorbgr;
                temp.type = _configParser._mlinfo[temp.classtype].strname;
                temp.showconf = _configParser._mlinfo[temp.classtype].showconf;
                temp.fontsize = _configParser._miscsetting._mlfont;
                obj.Add(temp);
            }
            return obj_num;

        }


        /// <summary>
        /// The flag argument is not used; this returns the list built by the last DataParse, or
        /// null before any call.
        /// </summary>
        public List<FrameItem> GetData(int flag)
        {

            return obj;

        }
    }
}
