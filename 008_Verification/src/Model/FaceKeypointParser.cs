/*
 * Converts raw per-frame output records into face boxes, CSV log rows and overlay images. SaveData
 * unpacks a little-endian byte stream, one byte per uint element, into the keypoint, Euler-angle
 * and box fields. When the record is long enough, it also unpacks the tracking block, whose
 * normalised coordinates become the logged values. Each valid frame appends one box item to obj,
 * crops that box out of the frame, and, if an algo_fkp object was given, draws the reference
 * points, coordinates and angles into three byte buffers. ExecuteStringAttribute gives the CSV
 * header that matches the rows ExecuteString builds from logvalue.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Verification.Common;

namespace Verification.Model
{
    class FaceKeypointParser : ICommand
    {
        PostProcess.algo_fkp _algo;
        private const int NUM_FKP_COORD = 21;
        private const int NUM_FKP_REFPTS = 5;
        private const int NUM_FLAG = 2;
        private const int NUM_HEATMAP = 18;
        private const int NUM_MOTDATA = 6;
        private const int NUM_DIRECTION = 5;
        private const int NUM_EULER_ANGLES = 3;
        private facetrck _track;
        private roi _roi ;

        /// <summary>
        /// Receives one box item for each valid SaveData call; nothing in this class removes items,
        /// so the list grows across frames and GetData returns all of them.
        /// </summary>
        public List<Common.CommonDrawFunc.FrameItem> obj;
        public string prefix = "";
        public byte[] mapImage = null;
        /// <summary>
        /// Holds 21 × 3 = 63 floats. They change only when SaveData reads the tracking block;
        /// otherwise ExecuteString logs whatever the last tracking frame left, or zeros.
        /// </summary>
        public float[] logvalue = null;
        private Verification.Common.ConfigParser _configParser;
        private int _isfeed_enable = 0;
        public byte[] _coord_image=null;
        public byte[] _refpts_image=null;
        public byte[] _euler_image=null;
        /// <summary>
        /// Parameter table passed unchanged to every overlay call. The constructor overwrites bytes
        /// 10 to 13 and, for wide frames, 16 and 17. Byte 5 sets the fixed-point shift used to
        /// scale logvalue.
        /// </summary>
        byte[]  _fkphwpara = new byte[] { 11, 4, 11, 9, 11, 8, 11, 9, 17, 15, 128, 7, 56, 4, 64, 1, 240, 0, 128, 0, 128, 0 };
        int _width=0;
        int _height=0;
        public FaceKeypointParser(Verification.Common.ConfigParser configparser, int isfeed_enable, int width, int height,PostProcess.algo_fkp algo)
        {
            int bigheatmap_cropping_height=0;
            int heatmap_step =0;
            if (algo != null)
                _algo = algo;
            _configParser = configparser;
            _isfeed_enable= isfeed_enable;
            _track = new facetrck();
            _track.output = new faceoutput();
            _track.output.keypoint_x = new short[NUM_FKP_COORD];
            _track.output.keypoint_y = new short[NUM_FKP_COORD];
            _track.output.keypoint_z = new short[NUM_FKP_COORD];
            _track.valid_smooth = new BinaryState();
            _track.smooth_refpts = new short[NUM_FKP_REFPTS * 2];
            _track.mot_refpts = new short[NUM_FKP_REFPTS * 2];
            _track.normal_coord = new short[NUM_FKP_COORD * 3];
            _track.smooth_coord = new short[NUM_FKP_COORD * 3];
            _track.direction = new short[NUM_DIRECTION * 2];
            _roi = new roi();
            logvalue = new float[NUM_FKP_COORD * 3];
            _width = width;
            _height = height;
            // Width and height are stored as little-endian 16-bit values; a width of 1920 (0x780)
            // writes 0x80 into byte 10 and 0x07 into byte 11.
            _fkphwpara[10] = (byte)(_width & 0xff);
            _fkphwpara[11] = (byte)(_width >> 8 & 0xff);
            _fkphwpara[12] = (byte)(_height & 0xff);
            _fkphwpara[13] = (byte)(_height >> 8 & 0xff);
            // The step is the integer number of 320-pixel widths in the frame, and the height is
            // divided by it; 1920×1080 gives step 6 and 180. Frames narrower than 320 leave bytes
            // 16 and 17 at their initial values.
            if (_width >= 320)
            {
                heatmap_step = _width / 320;
                bigheatmap_cropping_height = _height / heatmap_step;
                _fkphwpara[16] = (byte)(bigheatmap_cropping_height & 0xff);
                _fkphwpara[17] = (byte)(bigheatmap_cropping_height >> 8 & 0xff);
            }
            // Initial 48×32 three-byte buffers; the overlay calls draw into them, and
            // fillcroped_rect replaces _refpts_image with a 128×128 crop.
            _coord_image = new byte[48 * 32 * 3];
            _euler_image = new byte[48 * 32 * 3];
            _refpts_image = new byte[48 * 32 * 3];
            obj = new List<CommonDrawFunc.FrameItem>();
         }
        public override int ExecuteString(ref string log,ref string fileName)
        {
            string logcontext = "";
            int j = 0;
            int i = 0;
            string tempprefix = prefix;
            // A prefix such as "a+b" logs only "b"; a prefix with no '+' is logged whole. The file
            // name still uses the full prefix.
            string[] part = prefix.Split(new char[] { '+' });
            if (part.Length == 1)
                tempprefix = part[0];
            else
                tempprefix = part[1];
            // Each row is the name, the literal "N/A" in the frame column, then 63 values with a
            // trailing comma and a newline.
            logcontext += tempprefix + ",N/A,";
            for (i = 0; i < NUM_FKP_COORD; i++)
            for (j = 0; j < 3; j++)
                    logcontext += string.Format("{0},", logvalue[i*3+j].ToString());
            logcontext += string.Format("\n");
            log  = logcontext;
            fileName = prefix + "_log.csv";
            return 0;
        }
        public override int ExecuteStringAttribute(ref string _logheader)
        {
            string fkpbody = "";
            string[] fkpatt =new string[]{ "x", "y", "v"};
            int j = 0;
            int i = 0;
            for (i = 0; i < NUM_FKP_COORD; i++)
            for (j = 0; j < 3; j++)
                        fkpbody += string.Format("keypoints_{0}_{1},", i.ToString(), fkpatt[j]);
            // Builds 63 column names, keypoints_0_x through keypoints_20_v, in the same i-then-j
            // order that ExecuteString writes logvalue.
            _logheader = "filename, frame," + fkpbody + "\n";
            return 0;
        } 
        /// <summary>
        /// Builds a little-endian integer from the low byte of each of numbyte elements and
        /// advances offset past them; elements 0x34 and 0x12 with numbyte 2 give 0x1234.
        /// </summary>
        private int DataConvert(uint[] dataIn,ref int offset,int numbyte)
        {
            int data = 0;
            int i = 0;
            for (i = 0; i < numbyte; i++)
                data += (byte)(dataIn[offset + i]) << (byte)(8 * i);
            offset += numbyte;
            return data;
        }
        public int SaveData(uint[] data,int width, byte[] parallel )
        {
            int offset = 0;
            int trackingflag = 0;
            // The base record is 2 (valid) + 126 (three 21-entry keypoint arrays of 2 bytes) + 6
            // (angles) + 8 (box) = 142 elements, so any longer input is read as also carrying the
            // tracking block.
            if (data.Length > 142)//total 142
                trackingflag = 1;
            // Only the value 1 counts as valid; anything else returns before the box, the crop or
            // the overlays are touched, so the previous images stay in place.
            _track.output.valid = (char)DataConvert(data,ref offset,2);
            if (_track.output.valid != 1)
                return 0;
            for (int i = 0; i < _track.output.keypoint_x.Length; i++) _track.output.keypoint_x[i] = (short)DataConvert(data, ref offset,2);
            for (int i = 0; i < _track.output.keypoint_y.Length; i++) _track.output.keypoint_y[i] = (short)DataConvert(data, ref offset, 2);
            for (int i = 0; i < _track.output.keypoint_z.Length; i++) _track.output.keypoint_z[i] = (short)DataConvert(data, ref offset, 2);
            _track.output.roll = (short)DataConvert(data, ref offset, 2);
            _track.output.yaw = (short)DataConvert(data, ref offset, 2);
            _track.output.pitch = (short)DataConvert(data, ref offset, 2);
            _roi.x1=(short)DataConvert(data, ref offset, 2);
            _roi.y1 = (short)DataConvert(data, ref offset, 2);
            _roi.x2 = (short)DataConvert(data, ref offset, 2);
            _roi.y2 = (short)DataConvert(data, ref offset, 2);
            CommonDrawFunc.FrameItem fitem = new CommonDrawFunc.FrameItem();
             // The box is stored as centre plus size: x1=100, x2=200 gives X=150 and Width=100.
             fitem.X = (_roi.x1+ _roi.x2) / 2;
             fitem.Y = (_roi.y1 + _roi.y2) / 2;
             fitem.Width = (_roi.x2 - _roi.x1); ;
             fitem.Height = ( _roi.y2 - _roi.y1);
            fitem.conf = 0;
            fitem.classtype = 1;
            // Colour and label come from config entry 1, the fixed class index used for faces.
            fitem.Colorbgr  = _configParser._mlinfo[fitem.classtype].colorbgr;
            fitem.type = _configParser._mlinfo[fitem.classtype].strname;
            fitem.showconf = "no";
            fitem.fontsize = _configParser._miscsetting._mlfont;
            obj.Add(fitem);
             Int32Rect rect = new Int32Rect((int)_roi.x1, (int)_roi.y1, (_roi.x2-_roi.x1) , (_roi.y2 - _roi.y1));
            // A zero-width or zero-height box skips the crop, since a bitmap of that size cannot
            // be built.
            if (rect.Width != 0 && rect.Height != 0)
            {
                fillcroped_rect(rect, width, parallel, ref _refpts_image);
            }
            // Reads the tracking block in order: velocity (4 bytes), seven one-byte state fields,
            // a padding byte, detected and flag, then the reference points, the normalised and
            // smoothed coordinates, and the direction.
            if (trackingflag == 1)
            {
                _track.vx = (short)DataConvert(data, ref offset, 2);
                _track.vy = (short)DataConvert(data, ref offset, 2);
                _track.valid_smooth._value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth._max_value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.max_value = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.last_state = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.on_thd = (char)DataConvert(data, ref offset, 1);
                _track.valid_smooth.off_thd = (char)DataConvert(data, ref offset, 1);
                offset++;//1-byet boolean structure alignment.
                _track.detected = (char)DataConvert(data, ref offset, 1);
                _track.flag = (char)DataConvert(data, ref offset, 1);
                for (int i = 0; i < _track.mot_refpts.Length; i++)  _track.mot_refpts[i] = (short)DataConvert(data, ref offset, 2);
                for (int i = 0; i < _track.smooth_refpts.Length; i++)  _track.smooth_refpts[i] = (short)DataConvert(data, ref offset, 2);
                for (int i = 0; i < _track.normal_coord.Length; i++)
                {
                    _track.normal_coord[i] = (short)DataConvert(data, ref offset, 2);
                    // Converts the fixed-point value to float by dividing by 2 raised to table
                    // byte 5; with a shift of 3, a raw 40 logs as 5.0.
                    logvalue[i] = (float)(_track.normal_coord[i] / (float)Math.Pow(2, _fkphwpara[5]));
                }
                for (int i = 0; i < _track.smooth_coord.Length; i++)  _track.smooth_coord[i] = (short)DataConvert(data, ref offset, 2);
                for (int i = 0; i < _track.direction.Length; i++)   _track.direction[i] = (short)DataConvert(data, ref offset, 2);
            }
            // Overlays run after the tracking block is read, so the reference points and direction
            // come from this frame when tracking data was present, and from the last tracking
            // frame otherwise.
            if (_algo != null)
            {
                _algo.overlay_face_refpts(_refpts_image,_track.smooth_refpts,_track.direction,_fkphwpara);
                _algo.overlay_face_coord(_coord_image, _track.output.keypoint_x, _track.output.keypoint_y, _track.output.keypoint_z, _fkphwpara);
                _algo.overlay_euler_angles(_euler_image, _track.output.roll, _track.output.yaw, _track.output.pitch, _fkphwpara);
            }
            parallel = null;
            return 0;
        }

        /// <summary>
        /// Copies the rectangle out of a Bgr24 frame that has pixelperline pixels per row, wraps it
        /// in a bitmap, and scales it to 128×128. The result replaces the array referenced by data.
        /// </summary>
        public void fillcroped_rect(Int32Rect rect, int pixelperline, byte[] ImageData, ref byte[] data)
         {
                WriteableBitmap wb = new WriteableBitmap(rect.Width, rect.Height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
                Int32Rect sourcerect = new Int32Rect(0, 0, rect.Width, rect.Height);
               int RFmod = 128;
                int BytesPerPixel = (wb.Format.BitsPerPixel + 7) / 8;

                // Scaling 
                double scaleH, scaleW;
                byte[] subpixeldata = new byte[rect.Width * rect.Height * 3];
                int colnum = 0;
                int rownum = 0;
                int count = 0;
                int Hstart = rect.Y;
                int Hend = rect.Y + rect.Height;
                // Column bounds are byte offsets, three bytes per pixel, so rect.X=10 with Width=4
                // copies bytes 30 to 41 of each row.
                int Wstart = rect.X * 3;
                int Wend = (rect.X + rect.Width) * 3;
                for (rownum = Hstart; rownum < Hend; rownum++)
                    for (colnum = Wstart; colnum < Wend; colnum++)
                    {
                        // The source index assumes a tightly packed frame of pixelperline × 3
                        // bytes per row, and the rectangle must lie inside it.
                        subpixeldata[count++] = ImageData[rownum * pixelperline * 3 + colnum];
                    }
                int stride2 = (wb.PixelWidth * BytesPerPixel);
                wb.WritePixels(sourcerect, subpixeldata, stride2, 0);
                System.Windows.Media.Imaging.BitmapSource originalbs = wb;

                scaleH = 0;
                // Scaling each axis separately stretches any box to 128×128; a 64×32 crop gets
                // scaleW=2 and scaleH=4.
                scaleH = (double)RFmod / (double)rect.Height;

                scaleW = 0;
                scaleW = (double)RFmod / (double)rect.Width;

                System.Windows.Media.ScaleTransform myScale2 = new System.Windows.Media.ScaleTransform(scaleW, scaleH);
                System.Windows.Media.Imaging.TransformedBitmap NEWtb = new System.Windows.Media.Imaging.TransformedBitmap(originalbs, myScale2);
                stride2 = NEWtb.PixelWidth * (NEWtb.Format.BitsPerPixel / 8);
                // Allocates a new array of stride × height, which is 128×3×128 = 49152 bytes for
                // the scaled crop.
                data = new byte[stride2 * NEWtb.PixelHeight];
                NEWtb.CopyPixels(data, stride2, 0);
        }

        /// <summary>
        /// The three getters return the buffers themselves, so callers see later overlay writes
        /// without calling again.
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
            return _euler_image;
        }

        public float[] getLogData()
        {
            return logvalue;
        }
        public List<Common.CommonDrawFunc.FrameItem> GetData(int flag)
        {
            return obj;
        }
    }
    class faceoutput
    {
        public char valid;
        public short[] keypoint_x;
        public short[] keypoint_y;
        public short[] keypoint_z;
        public short roll;
        public short yaw;
        public short pitch;
    }
    class facetrck
    {
        public faceoutput output;
        public Int16 vx;
        public Int16 vy;
        public BinaryState valid_smooth;
        public Char detected;
        public Char flag;
        public Int16[] mot_refpts;
        public Int16[] smooth_refpts;
        public Int16[] normal_coord;
        public Int16[] smooth_coord;
        public Int16[] direction;
    }
    class roi
    {
        public Int16 x1;
        public Int16 y1;
        public Int16 x2;
        public Int16 y2;

    }
}
