/*
 * Holds one decoded face-recognition event and defines the fixed byte layout it comes from: an
 * optional 32768-byte YUV crop, 128 16-bit fr_result values, a 50-byte FaceID block and a 4-byte
 * maxid. FaceIDParser fills these buffers, and FaceID.Parse reads its own block and returns the
 * offset where the next field starts.
 */
using System;

namespace Verification.Model.Parser
{
    class FaceIDEventOutput
    {
        public const int FACE_CROP_YUV_SIZE = 32768;
        public const int FR_DATALEN = 128;
        /// <summary>
        /// 32768 + 128*2 + 50 + 4 = 33078 bytes, the size when the crop is included.
        /// </summary>
        public const int SIZE = FR_DATALEN * 2 + FaceID.Size + 4 + FACE_CROP_YUV_SIZE;

        public byte[] yuv;
        public ushort[] fr_result;
        public FaceID faceid;
        public int maxid;

        public FaceIDEventOutput()
        {
            yuv = new byte[FACE_CROP_YUV_SIZE];
            fr_result = new ushort[FR_DATALEN];
            faceid = new FaceID();
        }
    }

    class FaceID
    {
        public const int KEY_POINT_NUM = 7;
        /// <summary>
        /// Eleven 16-bit fields plus seven x and seven y key points give 22 + 28 = 50 bytes.
        /// </summary>
        public const int Size = 2 * 11 + 2 * KEY_POINT_NUM * 2;

        public ushort x;
        public ushort y;
        public ushort w;
        public ushort h;
        public short roll;
        public short yaw;
        public short pitch;
        public short roi_x1;
        public short roi_y1;
        public short roi_x2;
        public short roi_y2;
        public short[] keypoint_x = new short[KEY_POINT_NUM];
        public short[] keypoint_y = new short[KEY_POINT_NUM];

        /// <summary>
        /// Reads the fields in declaration order, each 16 bits in machine byte order (little-endian
        /// on common PCs), and returns ptr advanced by Size. data must hold 50 bytes from ptr, or
        /// BitConverter throws.
        /// </summary>
        public int Parse(byte[] data, int ptr)
        {
            x = BitConverter.ToUInt16(data, ptr); ptr += 2;
            y = BitConverter.ToUInt16(data, ptr); ptr += 2;
            w = BitConverter.ToUInt16(data, ptr); ptr += 2;
            h = BitConverter.ToUInt16(data, ptr); ptr += 2;
            roll = BitConverter.ToInt16(data, ptr); ptr += 2;
            yaw = BitConverter.ToInt16(data, ptr); ptr += 2;
            pitch = BitConverter.ToInt16(data, ptr); ptr += 2;
            roi_x1 = BitConverter.ToInt16(data, ptr); ptr += 2;
            roi_y1 = BitConverter.ToInt16(data, ptr); ptr += 2;
            roi_x2 = BitConverter.ToInt16(data, ptr); ptr += 2;
            roi_y2 = BitConverter.ToInt16(data, ptr); ptr += 2;
            // All seven x values come before all seven y values; they are not interleaved.
            for (int i = 0; i < KEY_POINT_NUM; i++)
            {
                
                keypoint_x[i] = BitConverter.ToInt16(data, ptr); ptr += 2;
            }
            for (int i = 0; i < KEY_POINT_NUM; i++)
            {
                keypoint_y[i] = BitConverter.ToInt16(data, ptr); ptr += 2;
            }

            return ptr;
        }
    }
}
