// Stand-in for the vendor segmentation library (Segmentation.algo_seg), which blends a frame
// with a background through the mask into the output image. The algorithm is not here: the
// members the program calls leave the output as it is. Compiled into Verification.
namespace Segmentation
{
    public class algo_seg
    {
        public void InitialFunc()
        {
        }

        public void Draw_function(byte[] image, int height, int width, byte[] background, int bgHeight, int bgWidth,
            byte[] mask, int maskHeight, int maskWidth, byte[] output, ref int switchLine, ref int replaceOffset, int drawMode, float alpha)
        {
        }
    }
}
