using Verification.Common;

namespace Verification.Model
{
    /// <summary>
    /// Colour conversions on whole byte arrays, done by PixelProcess.
    /// </summary>
    static class ColorConverter
    {
        /// <summary>
        /// Converts a packed Y Cb Y Cr image of width * height * 2 bytes into a new B, G, R array
        /// of width * height * 3 bytes.
        /// </summary>
        public static unsafe byte[] ConvertYUYVToBGR(byte[] yuyv, int width, int height)
        {
            byte[] bgr = new byte[width * height * 3];
            fixed (byte* pInput = yuyv, pOutput = bgr)
            {
                new PixelProcess(width, height).YCb_YCr_8Bits_To_BGR_24Bits(pInput, pOutput);
            }
            return bgr;
        }
    }
}
