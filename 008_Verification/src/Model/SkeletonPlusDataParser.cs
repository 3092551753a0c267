/*
 * Decodes skeleton-plus frames into 12-keypoint records, runs post-processing on a frame image,
 * and formats the records as CSV rows for the log. SaveData parses the records and, when the frame
 * has any objects, passes the image and payload bytes to the algo_ske_12kp object. ExecuteString
 * and ExecuteStringAttribute use the same column order. That order is box, class, confidence, 12
 * x, 12 y and 12 v values, then id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Verification.ViewModels;
using CommonTool;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Verification.Common;
using System.Windows.Documents;
using System.Windows;

namespace Verification.Model
{
    public class SkeletonPlusDataParser : ICommand
    {
        /// <summary>
        /// One decoded object: the box, class and confidence, three 12-element keypoint arrays, and
        /// an id.
        /// </summary>
        public struct ObjectSkeletonPlus
        {
            public UInt16 x;
            public UInt16 y;
            public UInt16 w;
            public UInt16 h;
            public byte object_class;
            public byte confidence;
            public Int16[] keypoint_x;
            public Int16[] keypoint_y;
            public byte[] keypoint_v;
            public byte id;
        };

        public String prefix = "";
        public List<ObjectSkeletonPlus> obj;
        private Verification.Common.ConfigParser _configParser;
        private string[] result;
        private PostProcess.algo_ske_12kp _algo;
        private int _isfeed_enable = 0;
        /// <summary>
        /// Refers to the same array passed to SaveData as parallel, which post-processing works on.
        /// </summary>
        public byte[] mapImage = null;
        public byte[] mapIndex = null;
        /// <summary>
        /// Keypoint count per object; it sizes the arrays and the loops in both parsing and
        /// formatting.
        /// </summary>
        int NUM_BODY_COORD = 12;

        public SkeletonPlusDataParser(ConfigParser configParser, int isfeed_enable, PostProcess.algo_ske_12kp algo_Ske_12Kp)
        {
            _configParser = configParser;
            _isfeed_enable = isfeed_enable;
            _algo = algo_Ske_12Kp;
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            string feedfilename = "";
            string num = "";
            string tmp = "";

            // As in the detection-plus parser, feed mode writes the text between the first and
            // second '+' as the name.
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
                tmp += string.Format("{0},{1},{2},{3},{4},{5},{6},{7},", feedfilename, num, obj[i].x, obj[i].y, obj[i].w, obj[i].h, obj[i].object_class, obj[i].confidence);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0}," , obj[i].keypoint_x[j]);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0},", obj[i].keypoint_y[j]);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0},", obj[i].keypoint_v[j]);
                // Each object row has 8 leading columns, 36 keypoint columns and the id, 45 in
                // all, matching the header.
                tmp += string.Format("{0}\n" , obj[i].id);

                num = "";
            }

            // An empty frame still logs one row of zeros, with num "0".
            if (obj.Count == 0)
            {
                tmp += string.Format("{0},{1},{2},{3},{4},{5},{6},{7},", feedfilename, num, 0, 0, 0, 0, 0, 0);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0}," , 0);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0},", 0);
                for (int j = 0; j < NUM_BODY_COORD; j++)
                    tmp += string.Format("{0},", 0);
                tmp += string.Format("{0},\n", 0);
            }
            log = tmp;
            fileName = prefix + "_log.csv";
            return Constants.SUCCESS;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            string _logheader_keypoint = "";

            int keypoint_num = 12;

            int i = 0;
            int j = 0;

            string[] _Strname = new string[] { "x", "y", "v" };

            // Builds keypoint_x_0 to keypoint_x_11, then the y group and the v group, and finally
            // id.
            for (j = 0; j < _Strname.Length; j++)
            {
                for (i = 0; i < keypoint_num; i++)
                    _logheader_keypoint += string.Format("keypoint_{0}_{1},", _Strname[j], i.ToString());
            }
            _logheader_keypoint = _logheader_keypoint + string.Format("id,");
           
            
            if (_isfeed_enable == 1)
                _logheader = "filename,num,x,y,w,h,object_class,confidence," + _logheader_keypoint + "\n";
            else
                _logheader = "timestamp,num,x,y,w,h,object_class,confidence," + _logheader_keypoint + "\n";            
            return Constants.SUCCESS;
        }

        /// <summary>
        /// data must hold at least the 2-element header, since mapDataindex is sized data.Length -
        /// 2. The image height comes from the buffer: 1920 * 1080 * 3 bytes with width 1920 gives
        /// 1080. When _algo is null nothing is parsed and obj stays empty. Returns 0 in every case.
        /// </summary>
        public int SaveData(uint[] data, int width, byte[] parallel)
        {
            int widthimage = width;
            int heightimage = 1080;
            int num = 0;
            int offset = 2;
            byte[] mapDataindex = new byte[data.Length - offset];
            obj = new List<ObjectSkeletonPlus>();
            heightimage = parallel.Length / 3 / widthimage;
            mapImage = parallel;
            if(_algo != null)
            {
                num = (int)data[0];                
                // mapDataindex receives every value after the header as a byte, which is the form
                // skeleton_postprocess takes.
                for (int i = 0; i < mapDataindex.Length; i++)
                    mapDataindex[i] = (byte)data[i + offset];
                for (int i = 0; i < num; i++)
                {
                    ObjectSkeletonPlus callback = new ObjectSkeletonPlus();
                    callback.keypoint_x = new Int16[NUM_BODY_COORD];
                    callback.keypoint_y = new Int16[NUM_BODY_COORD];
                    callback.keypoint_v = new byte[NUM_BODY_COORD];
                    
                    // Each record is 71 bytes: four 2-byte box fields, the class and confidence
                    // bytes, 24 bytes of x, 24 of y, 12 visibility bytes and the id.
                    callback.x = (UInt16)DataConvert(data, ref offset, 2);
                    callback.y = (UInt16)DataConvert(data, ref offset, 2);
                    callback.w = (UInt16)DataConvert(data, ref offset, 2);
                    callback.h = (UInt16)DataConvert(data, ref offset, 2);
                    callback.object_class = (byte)DataConvert(data, ref offset, 1);
                    callback.confidence = (byte)DataConvert(data, ref offset, 1);
                    for (int j = 0; j < NUM_BODY_COORD; j++)
                        callback.keypoint_x[j] = (Int16)DataConvert(data, ref offset, 2);
                    for (int j = 0; j < NUM_BODY_COORD; j++)
                        callback.keypoint_y[j] = (Int16)DataConvert(data, ref offset, 2);
                    for (int j = 0; j < NUM_BODY_COORD; j++)
                        callback.keypoint_v[j] = (byte)DataConvert(data, ref offset, 1);
                    callback.id = (byte)DataConvert(data, ref offset, 1);
                    obj.Add(callback);
                }
                
                // Post-processing runs only when the count in data[0] is positive.
                if (num > 0)
                {
                    _algo.skeleton_postprocess(mapImage, heightimage, widthimage, mapDataindex, num, false, true);
                }
            }
            return 0;
        }
        /// <summary>
        /// Little-endian read of the low byte of numbyte elements from offset, advancing offset
        /// past them.
        /// </summary>
        private int DataConvert(uint[] dataIn, ref int offset, int numbyte)
        {
            int sum = 0;
            for (int i = 0; i < numbyte; i++)
                sum += (byte)dataIn[offset + i] << (byte)(8 * i);
            offset += numbyte;
            return sum;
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
