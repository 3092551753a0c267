/*
 * Decodes detection-plus frames into FrameItem objects and formats them as CSV rows for the log.
 * DataParse reads a count word and then fixed-size object records. For class-1 items wider than a
 * threshold it sign-corrects and scales three angles. It also attaches per-class display settings
 * from ConfigParser. ExecuteString writes one row per object, or a zero row for an empty frame,
 * adjusting coordinates and confidence by the feed mode and the _is_tp3 setting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Verification.ViewModels;
using CommonTool;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using static Verification.Common.CommonDrawFunc;
using Verification.Common;

namespace Verification.Model
{
    public class DetectionPlusDataParser : ICommand
    {
        public String prefix = "";
        public List<FrameItem> obj;
        private Verification.Common.ConfigParser _configParser;
        private string[] result;
        /// <summary>
        /// A value of 1 selects feed mode: the file name comes from the prefix, coordinates are
        /// shifted, and the header starts with a filename column.
        /// </summary>
        private int _isfeed_enable = 0;

        public DetectionPlusDataParser(ConfigParser configParser, int isfeed_enable)
        {
            _configParser = configParser;
            _isfeed_enable = isfeed_enable;
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            string data = "";
            string feedfilename = "";
            string num = "";
            double conf = 0;
            double newX = 0;
            double newY = 0;

            // In feed mode the text between the first and second '+' is written as the name, or
            // the whole prefix when it has no '+'. fileName still uses the full prefix.
            if (_isfeed_enable == 1)
            {
                result = prefix.Split('+');
                if (result.Length == 1)
                    feedfilename = result[0];
                else
                    feedfilename = result[1];
            }
            else
            {
                feedfilename = prefix;
            }

            num = obj.Count.ToString();
            for (int i = 0; i < obj.Count; i++)
            {
                if (_isfeed_enable == 1)
                {
                    // Subtracts half the width and height, clamping at 0: X 100 with width 40
                    // gives 80, while X 10 with width 40 gives 0.
                    newX = obj[i].X > (obj[i].Width / 2.0) ? obj[i].X - (obj[i].Width / 2.0) : 0;
                    newY = obj[i].Y > (obj[i].Height / 2.0) ? obj[i].Y - (obj[i].Height / 2.0) : 0;
                }
                else
                {
                    newX = obj[i].X;
                    newY = obj[i].Y;
                }
                // Without _is_tp3 the confidence is scaled by 1/256, so a raw 192 is logged as
                // 0.75.
                if (_configParser._is_tp3 == 1)
                    conf = obj[i].conf;
                else
                    conf = obj[i].conf / 256.0;
                data += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", feedfilename, num, newX, newY, obj[i].Width, obj[i].Height, obj[i].classtype, conf);
                // The count is written only on the first row of a frame, and later rows leave that
                // column empty.
                num = "";
            }

            // An empty frame still logs one row, with num "0" and zeros in every other column.
            if (obj.Count == 0)
            {
                
                data += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", feedfilename, num, 0, 0, 0, 0, 0, 0);
            }
            log = data;
            fileName = prefix + "_log.csv";
            return Constants.SUCCESS;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            if (_isfeed_enable == 1)
                _logheader = "filename,num,x,y,w,h,class,confidence\n";
            else
                _logheader = "timestamp,num,x,y,w,h,class,confidence\n";
            return Constants.SUCCESS;
        }

        /// <summary>
        /// Returns the count from dataIn[0], or returns 0 without parsing when dataIn is too short
        /// for that count. In both cases obj is replaced with a new list.
        /// </summary>
        public int DataParse(uint[] dataIn)
        {
            int num = 2;
            int Totalnum = 0;
            int length = 24;
            obj = new List<FrameItem>();
            Totalnum = (int)dataIn[0];
            // The check uses 24 bytes per object plus the 2-byte header, matching what parsing consumes.
            if ((dataIn[0] * length + num) > (dataIn.Length))
            {
                Trace.TraceInformation("error happend!!");
                return 0;
            }
            for (int i = 0; i < dataIn[0]; i++)
            {
                FrameItem item = new FrameItem();
                item.X = DataConvert(dataIn, ref num, 2);
                item.Y = DataConvert(dataIn, ref num, 2);
                item.Width = DataConvert(dataIn, ref num, 2);
                item.Height = DataConvert(dataIn, ref num, 2);
                item.classtype = DataConvert(dataIn, ref num, 1);
                item.conf = DataConvert(dataIn, ref num, 1);
                item.roll = DataConvert(dataIn, ref num, 2);
                item.yaw = DataConvert(dataIn, ref num, 2);
                item.pitch = DataConvert(dataIn, ref num, 2);
                item.age = DataConvert(dataIn, ref num, 1);
                item.gender = DataConvert(dataIn, ref num, 1);
                item.azimuth = DataConvert(dataIn, ref num, 2);
                item.altitude = DataConvert(dataIn, ref num, 2);
                item.distance = DataConvert(dataIn, ref num, 2);
                // Only class 1 items wider than the small-face threshold get the display flags and
                // angle adjustment. Other items keep their raw 16-bit angles.
                if (item.classtype == 1)
                {
                    if (item.Width > _configParser._miscsetting._detectionplus_smallface_threshold)
                    {
                        item._showdetectionplus = true;
                        item._showdetectionplus_age = _configParser._miscsetting._detectionplus_age_display;
                        item._showdetectionplus_gender = _configParser._miscsetting._detectionplus_gender_display;
                        // Values above 32768 are read as negative 16-bit numbers and then divided
                        // by 3: 65530 becomes -6 and then -2.
                        if (item.roll > 32768)
                            item.roll = item.roll - 65536;
                        if (item.yaw > 32768)
                            item.yaw = item.yaw - 65536;
                        if (item.pitch > 32768)
                            item.pitch = item.pitch - 65536;
                        item.roll = (int)(item.roll / 3);
                        item.yaw = (int)(item.yaw / 3);
                        item.pitch = (int)(item.pitch / 3);
                    }
                }
                // The class byte indexes _mlinfo directly, so _mlinfo must hold an entry for every
                // class value in the data.
                item.Colorbgr = _configParser._mlinfo[item.classtype].colorbgr;
                item.type = _configParser._mlinfo[item.classtype].strname;
                item.showconf = _configParser._mlinfo[item.classtype].showconf;
                item.fontsize = _configParser._miscsetting._mlfont;

                obj.Add(item);
            }


            return Totalnum;
        }


        /// <summary>
        /// Reads numbyte elements little-endian from offset, keeping only the low byte of each, and
        /// advances offset past them: 0x34,0x12 gives 4660.
        /// </summary>
        private int DataConvert(uint[] dataIn, ref int offset, int numbyte)
        {
            int sum = 0;
            for (int i = 0; i < numbyte; i++)
                sum += (byte)dataIn[offset + i] << (byte)(8 * i);
            offset += numbyte;
            return sum;
        }
        public List<FrameItem> GetData(int flag)
        {
            return obj;
        }


    }

}
