/*
 * Reads a count-prefixed list of detection boxes and logs it as CSV. DataParse takes the count
 * from entry 0 and reads 10-entry records starting at entry 2, resolving each class through the
 * configuration. ExecuteString then writes one row per box, or one zero row when there are none,
 * so DataParse must run first.
 */
using System;
using System.Collections.Generic;
using Verification.Common;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    public class ISPFeedDataParser:ICommand
    {
        public List <FrameItem> obj;

        private ConfigParser _configParser;
        public string prefix = "";
        public string filename = "";
        /// <summary>
        /// Split result of prefix, reused for each row.
        /// </summary>
        string[] result;
        private int _is_algo_enable = 0;
        public ISPFeedDataParser(ConfigParser configParser)
        {
            this._configParser = configParser;
        }

        /// <summary>
        /// Boxes are stored by centre. Each row converts to a top-left corner clamped at zero: X =
        /// 100, W = 40 gives 80, and X = 10, W = 40 gives 0.0.
        /// </summary>
        public override int ExecuteString(ref string log, ref string fileName)
        {
            string _logstr = "";
            string _procmode = "";
            string _objnum = "";
            double _conf = 0;

            for (int i = 0; i < obj.Count; i++)
            {   
                result = prefix.Split('+');
                // Each row uses the part after the first '+' in prefix, or the whole prefix when
                // it has none.
                if (result.Length == 1)
                    _procmode = result[0];
                else
                    _procmode = result[1];
                
                
                // Only the first row carries the object count; later rows leave that column empty.
                if (i == 0)
                    _objnum = obj.Count.ToString();

                // Confidence is logged as stored when _is_tp3 is 1, and otherwise divided by 256:
                // a stored 128 becomes 0.5.
                if (_configParser._is_tp3 == 1)
                    _conf = obj[i].conf;
                else
                    _conf = obj[i].conf / 256.0;

                _logstr += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", _procmode, _objnum, obj[i].X > obj[i].Width / 2.0 ? obj[i].X - obj[i].Width / 2.0 : 0.0, obj[i].Y > obj[i].Height / 2.0 ? obj[i].Y - obj[i].Height / 2.0 : 0.0, obj[i].Width, obj[i].Height, obj[i].classtype, _conf);
                _procmode = "";
                _objnum = "";
            }
            // The empty case uses the whole prefix, unsplit.
            if(obj.Count == 0)
            {
                _procmode = prefix;
                _objnum = obj.Count.ToString();
                _logstr += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}\n", _procmode, _objnum, 0, 0, 0, 0, 0, 0);
            }           
            log = _logstr;
            fileName = prefix+"_log.csv";
            return 0;
        }
        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = "filename,num,x,y,w,h,class,confidence\n";

            return 0;
        }

        /// <summary>
        /// Record z starts at entry 2 + 10z. For example, z = 1 starts at 12. Each field is a low
        /// entry plus the next entry shifted left by 8, with class at +8 and confidence at +9.
        /// Entry 0 gives both the loop count and the return value.
        /// </summary>
        public int DataParse(uint[] dataIn)
        {
            int offset = 2;
            int DataLen = 12;
            int _objcnt = 0;
            uint[] dataOut = new uint[1024];
            int temp;
            obj = new List<FrameItem>();
            temp = _is_algo_enable;
            int _is_aging = temp;
            DataLen = 10;
            for (int z=0;z < dataIn[0]; z++)
            {
                FrameItem tempCoord = new FrameItem();
                tempCoord.X = dataIn[offset + z * DataLen] + (dataIn[offset + z * DataLen + 1]<<8);
                tempCoord.Y = dataIn[offset + z * DataLen +2] + (dataIn[offset + z * DataLen + 3] << 8);
                tempCoord.Width = dataIn[offset + z * DataLen +4] + (dataIn[offset + z * DataLen + 5] << 8);
                tempCoord.Height = dataIn[offset + z * DataLen +6] + (dataIn[offset + z * DataLen + 7] << 8);
                
                tempCoord.conf = (double)dataIn[offset + z * DataLen + 9];
                tempCoord.classtype = (int)dataIn[offset + z * DataLen + 8];
                
                // The class value indexes _mlinfo directly, so every class in the data needs an
                // entry there.
                tempCoord.Colorbgr = _configParser._mlinfo[tempCoord.classtype].colorbgr;
                
                tempCoord.type = _configParser._mlinfo[tempCoord.classtype].strname;
                tempCoord.showconf = _configParser._mlinfo[tempCoord.classtype].showconf;
                tempCoord.fontsize = _configParser._miscsetting._mlfont;

                obj.Add(tempCoord);
            }
            _objcnt = (int)dataIn[0];
            return _objcnt;
        }

        public List<FrameItem> GetData(int flag)
        {
            return obj;
        }
    }
}
