/*
 * Holds one greyscale frame in two forms: raw bytes and a three-channel copy. setrgbimage fills
 * both from the low byte of each input entry. ExecuteRgb and ExecuteJpeg return the matching
 * buffer and file name, with 0 when the buffer exists and 1 when setrgbimage has not run.
 */
using Verification.Common;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Model
{
    public class RawParser : ICommand
    {
        public string prefix = "";
        public byte[] rawImage = null;
        public byte[] rgboutImage = null;

        /// <summary>
        /// Returns 1 and leaves binary and fileName unchanged until setrgbimage has run.
        /// </summary>
        public override int ExecuteRgb(ref byte[] binary, ref string fileName)
        {
            int ret = 1;

            if (rgboutImage != null)
            {
                binary = rgboutImage;
                fileName = prefix + ".bmp";
                ret = 0;
            }

            return ret;
        }
        public override int ExecuteJpeg(ref byte[] binary, ref string fileName)
        {
            int ret = 1;

            if (rawImage != null)
            {
                binary = rawImage;
                fileName = prefix + ".raw";
                ret = 0;
            }

            return ret;
        }
        /// <summary>
        /// Each pixel is copied to all three channels. For example, entry 0x1AB gives raw 0xAB and
        /// colour bytes AB AB AB. The return value is always 0.
        /// </summary>
        public int setrgbimage(uint[] input)
        {

            rawImage = new byte[input.Length];
            rgboutImage = new byte[input.Length * 3];
            for (int i = 0; i < input.Length; i++)
            {
                rawImage[i] = (byte)input[i];
                rgboutImage[3 * i] = (byte)input[i];
                rgboutImage[3 * i + 1] = (byte)input[i];
                rgboutImage[3 * i + 2] = (byte)input[i];
            }
            return 0;
        }

        /// <summary>
        /// Both arrays are pinned and handed to a converter fixed at 320x240. Indexing element 0
        /// throws on an empty array, and the caller must size the output buffer. The same output
        /// array is returned.
        /// </summary>
        public byte[] TranslateColorSpace(byte[] InputImageData, byte[] OutputImageData)
        {
            PixelProcess RgbImage = new PixelProcess(320, 240);//Image Width, Height             
            unsafe
            {
                fixed (byte* pInputImageBuffer = &InputImageData[0])
                {
                    fixed (byte* pOutputImageBuffer = &OutputImageData[0])
                    {
                        RgbImage.CbY_CrY_8Bits_To_BGR_24Bits(pInputImageBuffer, pOutputImageBuffer);
                    }
                }
            }
            return OutputImageData;
        }
    }
}
