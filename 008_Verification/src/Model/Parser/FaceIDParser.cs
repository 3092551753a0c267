/*
 * Decodes a face-recognition event buffer in its constructor and writes it as one CSV row. Parsing
 * happens once, at construction, and the Execute methods only format the stored output.
 */
using System;
using System.Linq;

namespace Verification.Model.Parser
{
    class FaceIDParser : ICommand
    {
        public FaceIDEventOutput output;
        public FaceIDParser(byte[] data, bool hasAlignedFaceCrop)
        {
            output = new FaceIDEventOutput();
            int ptr = 0;

            //in old version ( Rev G, may 2023 ), yuv is not included, so we need to check it
            if (hasAlignedFaceCrop)
            {
                // The crop occupies the first 32768 bytes, so every later field shifts by that
                // amount. Without the crop, the yuv buffer keeps its zeros.
                Array.Copy(data, output.yuv, FaceIDEventOutput.FACE_CROP_YUV_SIZE);
                ptr = FaceIDEventOutput.FACE_CROP_YUV_SIZE;
            }

            // Without the crop, data needs 256+50+4 = 310 bytes; with it, data needs 33078.
            for (int i = 0; i < FaceIDEventOutput.FR_DATALEN; i++)
            {
                output.fr_result[i] = BitConverter.ToUInt16(data, ptr);
                ptr += 2;
            }
            ptr = output.faceid.Parse(data, ptr);
            output.maxid = BitConverter.ToInt32(data, ptr);
        }

        public bool IsImageBroken()
        {
            // Always reports the image as intact.
            return false;
        }

        public override int ExecuteString(ref string log, ref string fileName)
        {
            FaceID id = output.faceid;
            // fr_result becomes one field of 128 four-digit uppercase hex values with no
            // separator, 512 characters in all. The key points and the crop are not logged.
            string[] array = new string[]
            {
                string.Join("", output.fr_result.Select(x => x.ToString("X4"))),
                id.x.ToString(),
                id.y.ToString(),
                id.w.ToString(),
                id.h.ToString(),
                id.roll.ToString(),
                id.yaw.ToString(),
                id.pitch.ToString(),
                id.roi_x1.ToString(),
                id.roi_y1.ToString(),
                id.roi_x2.ToString(),
                id.roi_y2.ToString(),
                output.maxid.ToString()
            };
            log = string.Join(",", array) + "\n";
            // The file name has no prefix, so every event goes to the same name.
            fileName = $"_log.csv";
            return 0;
        }

        public override int ExecuteStringAttribute(ref string _logheader)
        {
            _logheader = $"fr_result, x, y, w, h, roll, yaw, pitch, roi_x1, roi_y1, roi_x2, roi_y2, maxid\n";
            return 0;
        }
    }
}
