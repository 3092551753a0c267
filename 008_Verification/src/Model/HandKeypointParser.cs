/*
 * Decodes a hand tracking record in which each uint carries one byte, little-endian, into tracker
 * state. The constructor allocates every array and writes the frame size into the parameter table,
 * so it must run first. SaveData reads the record, adds a box for the hand region and crops that
 * region out of a 24-bit image into a 128-pixel-scale buffer. When the record is extended,
 * SaveData also stores the normalised coordinates. When an algorithm object was supplied, it draws
 * reference points, keypoints, side and gesture into the image buffers. ExecuteString and the
 * getters then expose the last results.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Verification.Common;
using Int32Rect = System.Windows.Int32Rect;
using Point = System.Windows.Point;
using Trace = System.Diagnostics.Trace;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    internal class HandKeypointParser : ICommand
    {
        PostProcess.algo_hkp _algo;

        /// <summary>
        /// Count of keypoints; x, y and z are each stored as an array of this size.
        /// </summary>
        private const int NUM_HKP_COORD = 21;
        private const int NUM_REFPTS = 9;
        private const int NUM_GESTURE = 16;
        private const int NUM_FLAG = 3;
        /// <summary>
        /// Also serves as the stride of logvalue, which holds three values per keypoint.
        /// </summary>
        private const int NUM_VECTOR = 3;
        /// <summary>
        /// Length of the smoothed and motion reference point arrays.
        /// </summary>
        private const int NUM_HEATMAP = 18;

        private const int NUM_MOTDATA = 6;

        private handtrck _track;

        private roi _roi;

        public List<FrameItem> obj;

        private ConfigParser _configParser;
        public string prefix = "";
        public byte[] mapImage = null;
        public float[] logvalue = null;
        private int _isfeed_enable = 0;

        public byte[] _coord_image = null;
        public byte[] _refpts_image = null;
        public byte[] _vector_image = null;
        public byte[] _depth_image = null;

        private int _width = 0;
        private int _height = 0;
        /// <summary>
        /// Parameter bytes passed to every overlay call. The constructor rewrites bytes 12 to 19,
        /// and SaveData uses byte 7 as a power-of-two divisor.
        /// </summary>
        private byte[] _hkphwpara = new byte[]
        {
            11, 4,
            11, 4,
            11, 9,
            11, 8,
            11, 9,
            17, 15,
            128, 7,
            56, 4,
            64, 1,
            240, 0,
            128, 0,
            128, 0
        };

        /// <summary>
        /// A null algo leaves _algo null, which turns off all overlay drawing in SaveData.
        /// </summary>
        public HandKeypointParser(ConfigParser configParser, int isfeed_enable, int width, int height, PostProcess.algo_hkp algo)
        {
            int _p = 0;
            int _s = 0;
            if (algo != null)
                _algo = algo;

            this._configParser = configParser;
            _isfeed_enable = isfeed_enable;
            _track = new handtrck();
            _track.output = new handoutput();
            _track.output.keypoint_x = new short[NUM_HKP_COORD];
            _track.output.keypoint_y = new short[NUM_HKP_COORD];
            _track.output.keypoint_z = new short[NUM_HKP_COORD];
            _track.side_smooth = new BinaryState();
            _track.valid_smooth = new BinaryState();
            _track.smooth_refpts = new short[NUM_HEATMAP];
            _track.mot_refpts = new short[NUM_HEATMAP];
            _track.normal_coord = new short[3 * 21];
            _track.smooth_vector = new short[NUM_VECTOR];
            _roi = new roi();

            logvalue = new float[3 * NUM_HKP_COORD];

            _width = width;
            _height = height;
            // Width and height are stored little-endian in bytes 12 to 15. For example, width 640
            // gives 0x80 and 0x02.
            _hkphwpara[12] = (byte)(_width & 0xFF);
            _hkphwpara[13] = (byte)(_width >> 8 & 0xFF);
            _hkphwpara[14] = (byte)(_height & 0xFF);
            _hkphwpara[15] = (byte)(_height >> 8 & 0xFF);
            // For widths of at least 320, bytes 18 and 19 hold height divided by width/320. For
            // example, 640x480 gives _p = 2 and _s = 240. Narrower frames keep the table's values.
            if (_width >= 320)
            {
                _p = _width / 320;
                _s = _height / _p;
                _hkphwpara[18] = (byte)(_s & 0xFF);
                _hkphwpara[19] = (byte)(_s >> 8 & 0xFF);
            }
            // Created once here; SaveData appends to it and nothing in this class clears it, so
            // entries build up across calls.
            obj = new List<FrameItem>();
            _refpts_image = new byte[128 * 128 * 3 * sizeof(byte)];
            _coord_image = new byte[128 * 128 * 3 * sizeof(byte)];
            _depth_image  = new byte[128 * 128 * 3 * sizeof(byte)];
        }

        /// <summary>
        /// Writes one CSV row: the part after the first '+' in prefix (or the whole prefix when it
        /// has none), "N/A", then the 63 values of logvalue. The order matches the header from
        /// ExecuteStringAttribute.
        /// </summary>
        public override int ExecuteString(ref string log, ref string fileName)
        {
            string _logstr = "";
            int i = 0;
            int j = 0;

            string _procmode = prefix;
            // "a+b" gives "b". With more than one '+', only the second part is used.
            string[] subpath = prefix.Split('+');
            if (subpath.Length == 1)
                _procmode = subpath[0];
            else
                _procmode = subpath[1];
            _logstr += _procmode + ",N/A,";

            // logvalue is laid out keypoint by keypoint, three values each, so index j*3+i matches
            // the column keypoints_j_x, _y or _v.
            for (j = 0; j < NUM_HKP_COORD; j++)
            {
                for (i = 0; i < NUM_VECTOR; i++)
                    _logstr += string.Format("{0},", logvalue[j * NUM_VECTOR + i].ToString());
            }
            _logstr += string.Format("\n");

            log = _logstr;
            fileName = prefix + "_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            string _logstr = "";
            string[] _v = new string[3]
            {
                "x","y","v"
            };
            int i = 0;
            int j = 0;

            for (j = 0; j < NUM_HKP_COORD; j++)
            {
                for (i = 0; i < NUM_VECTOR; i++)
                    _logstr += string.Format("keypoints_{0}_{1},", j.ToString(), _v[i]);
            }
            _logheader = "filename, frame," + _logstr + "\n";
            return 0;
        }

        /// <summary>
        /// Little-endian read from the low byte of each entry, moving offset past the bytes
        /// consumed. For example, {0x10, 0xFF} read as two bytes gives 0xFF10, which the callers'
        /// short cast turns into -240.
        /// </summary>
        private int DataConvert(uint[] dataIn, ref int offset, int numbyte)
        {
            int shift = 0;
            int i = 0;

            for (i = 0; i < numbyte; i++)
            {
                shift += (byte)(dataIn[offset + i]) << (byte)(8 * i);
            }
            offset += numbyte;

            return shift;
        }
        /// <summary>
        /// Base record: valid (1), side (1), gesture (2), 63 keypoint values (126) and ROI (8), 138
        /// entries in all. Any longer input is read as also holding the motion block. The width is
        /// in pixels per row of the 24-bit image in parallel.
        /// </summary>
        public int SaveData(uint[] data, int width, byte[] parallel)
        {
            int offset = 0;
            int motdata = 0;
            if (data.Length > 138)
                motdata = 1;
            _track.output.valid = (char)DataConvert(data, ref offset, 1);
            _track.output.side = (char)DataConvert(data, ref offset, 1);
            _track.output.gesture = (char)DataConvert(data, ref offset, 2);
            // A record that is not valid stops here. No box is added, no image is cropped and
            // logvalue keeps the previous frame's values.
            if (_track.output.valid != 1)
                return 0;
            for(int i=0;i< _track.output.keypoint_x.Length; i++)
                _track.output.keypoint_x[i] = (short)DataConvert(data, ref offset, 2);
            for (int i = 0; i < _track.output.keypoint_y.Length; i++)
                _track.output.keypoint_y[i] = (short)DataConvert(data, ref offset, 2);
            for (int i = 0; i < _track.output.keypoint_z.Length; i++)
                _track.output.keypoint_z[i] = (short)DataConvert(data, ref offset, 2);
            _roi.x1 = (short)DataConvert(data, ref offset, 2);
            _roi.y1 = (short)DataConvert(data, ref offset, 2);
            _roi.x2 = (short)DataConvert(data, ref offset, 2);
            _roi.y2 = (short)DataConvert(data, ref offset, 2);

            // The box is centred on the ROI. For example, (10,20)-(50,80) gives X = 30, Y = 50,
            // Width = 40 and Height = 60. Class 2 is fixed, so _mlinfo needs at least three
            // entries.
            FrameItem tempcoord = new FrameItem();
            tempcoord.X = (_roi.x1 + _roi.x2) / 2;
            tempcoord.Y = (_roi.y1 + _roi.y2) / 2;
            tempcoord.Width = _roi.x2 - _roi.x1;
            tempcoord.Height = _roi.y2 - _roi.y1;
            tempcoord.conf = 0;
            tempcoord.classtype = 2;
            tempcoord.Colorbgr = _configParser._mlinfo[tempcoord.classtype].colorbgr;
            tempcoord.type = _configParser._mlinfo[tempcoord.classtype].strname;
            tempcoord.showconf = "no";
            tempcoord.fontsize = _configParser._miscsetting._mlfont;
            obj.Add(tempcoord);
            
            Int32Rect rcstRect = new Int32Rect(_roi.x1, _roi.y1, (_roi.x2 - _roi.x1), (_roi.y2 - _roi.y1));

            // A zero-width or zero-height ROI skips cropping, and _refpts_image keeps its previous
            // contents.
            if (rcstRect.Width != 0 && rcstRect.Height != 0)
            {
                fillcroped_rect(rcstRect, width, parallel, ref _refpts_image);
            }
            if (motdata == 1)
            {
                _track.vx = (short)DataConvert(data, ref offset, 2);
                _track.vy = (short)DataConvert(data, ref offset, 2);
                _track.depth_factor = (short)DataConvert(data, ref offset, 2);
                _track.valid_smooth._value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth._max_value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.max_value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.last_state = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.on_thd = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.off_thd = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth._value = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth._max_value = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth.value = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth.max_value = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth.last_state = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth.on_thd = (char)DataConvert(data, ref offset, 1);
                _track.side_smooth.off_thd = (char)DataConvert(data, ref offset, 1);
                _track.detected = (char)DataConvert(data, ref offset, 1);
                _track.flag = (char)DataConvert(data, ref offset, 1);
                for (int i = 0; i < _track.mot_refpts.Length; i++)
                    _track.mot_refpts[i] = (short)DataConvert(data, ref offset, 2);
                for (int i = 0; i < _track.smooth_refpts.Length; i++)
                    _track.smooth_refpts[i] = (short)DataConvert(data, ref offset, 2);
                for (int i = 0; i < _track.normal_coord.Length; i++)
                {
                    _track.normal_coord[i] = (short)DataConvert(data, ref offset, 2);
                    // Fixed-point to float: each value is divided by 2 raised to byte 7 of
                    // _hkphwpara. If that byte were 4, a raw 32 would be logged as 2.0.
                    logvalue[i] = _track.normal_coord[i] / (float)Math.Pow(2, _hkphwpara[7]);
                }
                for (int i = 0; i < _track.smooth_vector.Length; i++)
                    _track.smooth_vector[i] = (short)DataConvert(data, ref offset, 2);
            }

            if (_algo != null)
            {
                // Reference points drawn here come from smooth_refpts, which is only refreshed by
                // the motion block. Without it, they are the last values read, or the zeros they
                // were created with.
                _algo.overlay_refpts(_refpts_image, _track.smooth_refpts, _hkphwpara);
                _algo.overlay_coord(_coord_image, _track.output.keypoint_x, _track.output.keypoint_y, _track.output.keypoint_z, _hkphwpara);
                _algo.overlay_side(_depth_image, (byte)_track.output.side);
                _algo.overlay_gesture(_depth_image, (byte)_track.output.gesture);
            }
            parallel = null;
            return 0;
        }

        /// <summary>
        /// The rect is in pixels of a Bgr24 image whose rows are pixelperline pixels wide. The rect
        /// must lie inside that image. The result replaces data with a new array rather than
        /// writing into the old one.
        /// </summary>
        public void fillcroped_rect(Int32Rect rect, int pixelperline, byte[] ImageData, ref byte[] data)
        {


            int nWidth = rect.Width;
            int nHeight = rect.Height;
            int SizeWH = 128;
            WriteableBitmap bmp = new WriteableBitmap(nWidth, nHeight, 96, 96, PixelFormats.Bgr24, null);
            Int32Rect targetRect = new Int32Rect(0, 0, nWidth, nHeight);

            // This is bytes per pixel (3 for Bgr24), not a row stride; the row stride is computed
            // from it below.
            int stride = (bmp.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[nWidth * nHeight * 3];
            int ii = 0;
            int i, j = 0;
            int jnd = rect.Y;
            int jta = rect.Y + rect.Height;
            int ind = (rect.X) * 3;
            int ita = (rect.X + rect.Width) * 3;
            // i runs over byte columns (pixel column * 3), so each row copies Width*3 bytes in
            // order, ready for WritePixels.
            for (j = jnd; j < jta; j++)
            {
                for (i = ind; i < ita; i++)
                {
                    pixels[ii++] = ImageData[j * pixelperline * 3 + i];
                }
            }
            int rawStride = (bmp.PixelWidth * stride);


            bmp.WritePixels(targetRect, pixels, rawStride, 0);


            double yScale = 0;
            // The scale factors aim for 128 pixels on each side. For example, a 64x32 rect gives
            // xScale 2 and yScale 4.
            yScale = (double)SizeWH / rect.Height;

            double xScale = 0;
            xScale = (double)SizeWH / rect.Width;
            BitmapSource image = bmp;
            var scaledBitmap = new ScaleTransform(xScale, yScale);
            var transformBitmap = new TransformedBitmap(image, scaledBitmap);

            int imageStride = transformBitmap.PixelWidth * (transformBitmap.Format.BitsPerPixel / 8);

            // The buffer size follows the transformed bitmap's actual pixel size and format.
            data = new byte[imageStride * transformBitmap.PixelHeight];

            transformBitmap.CopyPixels(data, imageStride, 0);

        }
        /// <summary>
        /// These getters return the stored arrays themselves, so later SaveData calls show through
        /// them.
        /// </summary>
        public byte[] getcoordimage()
        {
            return _coord_image;
        }

        public byte[] getrefptsimage()
        {
            return _refpts_image;
        }

        public byte[] getvectorimage()
        {
            return _vector_image;
        }
        public byte[] getdepthimage()
        {
            return _depth_image;
        }

        public float[] getLogData()
        {
            return logvalue;
        }

        public List<FrameItem> GetData(int flag)
        {
            return obj;
        }
    }

    /// <summary>
    /// Decoded output in wire order. Valid must be 1 for the rest of the record to be read.
    /// </summary>
    class handoutput
    {
        public char valid;
        public char side;
        public char gesture;
        public short[] keypoint_x;
        public short[] keypoint_y;
        public short[] keypoint_z;
    }
    /// <summary>
    /// Seven one-byte fields, read by SaveData in declaration order.
    /// </summary>
    class BinaryState
    {
        public char _value;
        public char _max_value;
        public char value;         //0/1
        public char max_value;    //0/1
        public char last_state;
        public char on_thd;
        public char off_thd;
    }
    /// <summary>
    /// Tracker state filled by SaveData. Everything after output is read only from the motion
    /// block.
    /// </summary>
    class handtrck
    {
        public handoutput output;
        public short vx;
        public short vy;
        public short depth_factor;
        public BinaryState valid_smooth;
        public BinaryState side_smooth;
        public char detected;
        public char flag;
        public short[] mot_refpts;
        public short[] smooth_refpts;
        public short[] normal_coord;
        public short[] smooth_vector;
    }
}
