/*
 * Parses two kinds of box-detection records into lists of drawable items and CSV rows. In each
 * record every element carries one byte. A header is followed by 10-element boxes holding
 * little-endian x, y, width and height, then a class and a confidence. DataParse replaces obj on
 * every call, so ExecuteString and GetData reflect the last parsed record. The class value indexes
 * the config table for colour, label and confidence display.
 */
using System;
using System.Collections.Generic;
using Verification.Common;



namespace Verification.Model
{
    class ThermalHumanParser : ICommand
    {
        

        public string prefix="";
        public List<Common.CommonDrawFunc.FrameItem> obj;
        private Verification.Common.ConfigParser _configParser;

        public ThermalHumanParser( Verification.Common.ConfigParser configParser)
        {
            _configParser = configParser;
        }
        /// <summary>
        /// Writes one row per box; only the first row carries the name and box count, so later rows
        /// start with two empty fields. An empty list still writes one row of zeros, so every frame
        /// appears in the log.
        /// </summary>
        public override  int ExecuteString(ref string log,ref string fileName)
        {
            string logcontext = "";
            string tempprefix ="" ;
            string tempobjcs ="" ;
            for (int j = 0; j < obj.Count; j++)
            {
                if(j==0)
                {
                    tempprefix =  prefix;
                    tempobjcs = obj.Count.ToString();
                }
                logcontext += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", tempprefix, tempobjcs,obj[j].X, obj[j].Y, obj[j].Width, obj[j].Height, obj[j].classtype, obj[j].conf);
                tempprefix = "";
                tempobjcs = "";
            }
            if (obj.Count == 0)
            {
                tempprefix =  prefix;
                tempobjcs =obj.Count.ToString();
                logcontext += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", tempprefix,tempobjcs, 0,0,0,0, 0, 0);
            }
            log  = logcontext;
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "timestamp,num,x,y,w,h,class,confidence\n";
            return 0;
        }
        public int DataParse(UInt32[] dataIn)
        {
            // The header is 11 elements long; records shorter than that give an empty list and a
            // count of 0.
            int offset = 11;
            int NumOfBox = 0;
            int boxlen = 10;
            obj = new List<CommonDrawFunc.FrameItem>();
            if (dataIn.Length < offset)
                return 0;
            // The count is the sum of elements 9 and 10, plus one more when element 9 is zero.
            NumOfBox = (int)(dataIn[9] + dataIn[10]);

            if (dataIn[9] == 0)
                NumOfBox++;
            // The count is capped by how many whole boxes fit after the header; with 41 elements,
            // 9 = 0 and 10 = 2, the count is 3 and the cap is 30/10 = 3.
            NumOfBox = Math.Min(NumOfBox, (dataIn.Length - offset) / boxlen);
            for (int i = 0; i < NumOfBox; i++)
            {
                CommonDrawFunc.FrameItem fitem =new CommonDrawFunc.FrameItem();
                // Each field joins two elements as low byte plus high byte shifted by 8; 0x20 and
                // 0x01 give 288.
                fitem.X = dataIn[offset + i * boxlen] + (dataIn[offset + i * boxlen + 1] << 8);
                fitem.Y = dataIn[offset + i * boxlen + 2] + (dataIn[offset + i * boxlen + 3] << 8);
                fitem.Width = dataIn[offset + i * boxlen + 4] + (dataIn[offset + i * boxlen + 5] << 8);
                fitem.Height = dataIn[offset + i * boxlen + 6] + (dataIn[offset + i * boxlen + 7] << 8);
                fitem.conf = dataIn[offset + i * boxlen + 9] ;
                fitem.classtype = (int)dataIn[offset + i * boxlen + 8] ;
                // The class value must be a valid index into the config table, because it is used
                // directly.
                fitem.Colorbgr = _configParser._mlinfo[fitem.classtype].colorbgr;
                fitem.type = _configParser._mlinfo[fitem.classtype].strname ;
                fitem.showconf =  _configParser._mlinfo[fitem.classtype].showconf;
                fitem.fontsize = _configParser._miscsetting._mlfont;
                obj.Add(fitem);
            }
            return NumOfBox;
        }
        public List<Common.CommonDrawFunc.FrameItem> GetData(int flag)
        {
            return obj;
        }
    }

    /// <summary>
    /// Uses the same box layout and log format as the thermal parser, with a shorter header and the
    /// count read from a single element.
    /// </summary>
    public class TofDataParser : ICommand
    {


        public string prefix = "";
        public List<Common.CommonDrawFunc.FrameItem> obj;
        private Verification.Common.ConfigParser _configParser;

        public TofDataParser(Verification.Common.ConfigParser configParser)
        {
            _configParser = configParser;
        }
        public override int ExecuteString(ref string log, ref string fileName)
        {
            string logcontext = "";
            string tempprefix = "";
            string tempobjcs = "";
            for (int j = 0; j < obj.Count; j++)
            {
                if (j == 0)
                {
                    tempprefix = prefix;
                    tempobjcs = obj.Count.ToString();
                }
                logcontext += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", tempprefix, tempobjcs, obj[j].X, obj[j].Y, obj[j].Width, obj[j].Height, obj[j].classtype, obj[j].conf);
                tempprefix = "";
                tempobjcs = "";
            }
            if (obj.Count == 0)
            {
                tempprefix = prefix;
                tempobjcs = obj.Count.ToString();
                logcontext += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", tempprefix, tempobjcs, 0, 0, 0, 0, 0, 0);
            }
            log = logcontext;
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "timestamp,num,x,y,width,height,class,confidence\n";
            return 0;
        }
        public int DataParse(UInt32[] dataIn)
        {
            // The header is 6 elements, and element 4 holds the box count; a record shorter than 6
            // gives an empty list.
            int offset = 6;
            int NumOfBox = 0;
            int boxlen = 10;
            if (dataIn.Length < offset)
            {
                obj = new List<CommonDrawFunc.FrameItem>();
                return 0;
            }
            NumOfBox = (int)(dataIn[4]);
            // With 36 elements and element 4 = 5, only (36-6)/10 = 3 boxes are read and 3 is
            // returned.
            NumOfBox = Math.Min(NumOfBox, (dataIn.Length - offset) / boxlen);

            obj = new List<CommonDrawFunc.FrameItem>();
            for (int i = 0; i < NumOfBox; i++)
            {
                CommonDrawFunc.FrameItem fitem = new CommonDrawFunc.FrameItem();
                fitem.X = dataIn[offset + i * boxlen] + (dataIn[offset + i * boxlen + 1] << 8);
                fitem.Y = dataIn[offset + i * boxlen + 2] + (dataIn[offset + i * boxlen + 3] << 8);
                fitem.Width = dataIn[offset + i * boxlen + 4] + (dataIn[offset + i * boxlen + 5] << 8);
                fitem.Height = dataIn[offset + i * boxlen + 6] + (dataIn[offset + i * boxlen + 7] << 8);
                fitem.conf = dataIn[offset + i * boxlen + 9];
                fitem.classtype = (int)dataIn[offset + i * boxlen + 8];
                fitem.Colorbgr = _configParser._mlinfo[fitem.classtype].colorbgr;
                fitem.type = _configParser._mlinfo[fitem.classtype].strname;
                fitem.showconf = _configParser._mlinfo[fitem.classtype].showconf;
                fitem.fontsize = _configParser._miscsetting._mlfont;
                obj.Add(fitem);
            }
            return NumOfBox;
        }
        public List<Common.CommonDrawFunc.FrameItem> GetData(int flag)
        {
            return obj;
        }
    }
}
