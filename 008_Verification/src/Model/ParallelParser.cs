/*
 * Holds an image buffer set by setrgbimage and hands it out under the name prefix+".bmp".
 * ExecuteRgb returns 0 once a non-null buffer is set, and 1 otherwise.
 */
namespace Verification.Model
{
    public class ParallelParser : ICommand
    {
        public string prefix = "";
        public byte[] rgbImage = null;

        public override int ExecuteRgb(ref byte[] binary, ref string fileName)
        {
            int status = 1;
            if (rgbImage != null)
            {
                binary = rgbImage;
                fileName = prefix + ".bmp";
                status = 0;
            }
            return status;
        }
        public int setrgbimage(byte[] input)
        {
            rgbImage = input;
            return 0;
        }
    }
}
