/*
 * Crops and converts raw 8-bit image buffers, passed as unmanaged pointers, into 3-bytes-per-pixel
 * images sized by the width and height fixed at construction. Nothing is allocated: the caller
 * owns both buffers and must size the output as width * height * 3 bytes for the converters, or
 * the cropped area times 3 for Cut_Range. The methods share no state but width and height, so they
 * can be called in any order. The two Y/chroma converters walk each row as a lone first pixel, a
 * run of pairs and a short tail. The Cb Y Cr Y converter walks 4-byte groups, and the Bayer
 * converter reads a 3x3 neighbourhood per pixel.
 */
using System;

using System.Windows;
using System.Runtime.CompilerServices;

namespace Verification.Common
{
    public class PixelProcess
    {
        /// <summary>
        /// Pixel dimensions of every frame passed to this instance. Only the constructor sets them,
        /// so one instance serves a single frame size, and every buffer size in the methods below
        /// follows from them.
        /// </summary>
        int width;
        int height;

        /// <summary>
        /// Values are stored as given, without any checks.
        /// </summary>
        public PixelProcess(int w, int h)
        {
            width = w;
            height = h;
        }

        /// <summary>
        /// 像素切割
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="cut_size"></param>
        public unsafe void Cut_Range(byte* input, byte* output, int cut_size)
        {
            // Input rows are width * 3 bytes with no padding. The output is written densely, so
            // each kept row is (width - 2 * cut_size) * 3 bytes and follows straight after the
            // previous one.
            byte* pui8Input = input;
            byte* pui8Output = output;
            int y = 0, x = 0;

            // cut_size pixels are dropped from every side. Example: width 10, height 8 and
            // cut_size 2 keep x 2..7 and y 2..5, which is 6 x 4 pixels and 72 output bytes. A
            // cut_size of half the width or height or more leaves a loop empty, and nothing is
            // written.
            int start_y = cut_size, start_x = cut_size;
            int end_y = height - cut_size, end_x = width - cut_size;
            for (y = start_y; y < end_y; y++)
            {
                for (x = start_x; x < end_x; x++)
                {
                    /*!< R Channel */
                    *pui8Output = *(pui8Input + y * 3 * width + 3 * x);
                    pui8Output++;
                    /*!< G Channel */
                    *pui8Output = *(pui8Input + y * 3 * width + 3 * x + 1);
                    pui8Output++;
                    /*!< B Channel */
                    *pui8Output = *(pui8Input + y * 3 * width + 3 * x + 2);
                    pui8Output++;
                }
            }
        }

        /// <summary>
        /// yuv转rgb
        /// </summary>
        /// <param name="pui8Input"></param>
        /// <param name="pui8Output"></param>
        /// <returns></returns>
        public unsafe bool YCb_YCr_8Bits_To_BGR_24Bits(byte* pui8Input, byte* pui8Output)
        {
            // Input is packed Y Cb Y Cr: each pair of pixels shares one Cb and one Cr in 4 bytes,
            // and rows are width * 2 bytes back to back. Output is 3 bytes per pixel in B, G, R
            // order, width * height * 3 bytes in all.
            int ui32Width = width, ui32Height = height;
            /* YUYV 转为 YUV444 到 RGB, 每2像素点间格 2 字节 */

            bool result = false;
            byte* paucInBuff = pui8Input;
            byte* paucOutBuff = pui8Output;

            UInt32 yLoop, XLoop = 0;
            Double vR;
            Double y, cr, cb;

            // Each row is split into a lone first pixel, iCounter pairs and a tail. The tail is
            // one pixel when the width is even and two when it is odd, so for any width of 2 or
            // more the row consumes exactly width * 2 input bytes. Example: width 6 gives iCounter
            // 2 and 1 + 4 + 1 = 6 pixels; width 7 also gives iCounter 2 and 1 + 4 + 2 = 7.
            int iCounter = (ui32Width - 2) / 2;  /*!< 除去每行首尾像素点后的像素对数 */
            int remain_3 = ui32Width % 2;

            // If either pointer is null, nothing is read or written and false is returned;
            // otherwise the method returns true. Buffer sizes are not checked.
            if ((paucInBuff != null) && (paucOutBuff != null))
            {
                // The input pointer is never reset per row, so row y starts where row y - 1 ended.
                // This relies on the rows having no padding.
                for (yLoop = 0; yLoop < ui32Height; yLoop++)
                {
                    /*!< 每行第一个像素点 */
                    y = (Double)(*paucInBuff);  /*!< 读取 Y */
                    paucInBuff++;
                    // At the first pixel of a row the pointer now sits on Cb at offset 1, so Cr is
                    // two bytes ahead at offset 3.
                    cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                    cr = (Double)(*(paucInBuff + 2)) - 128;
                    paucInBuff++;

                    // Colour uses fixed full-range factors: B = Y + 1.772 cb, G = Y - 0.34414 cb -
                    // 0.71414 cr and R = Y + 1.402 cr, with the chroma centred by subtracting 128.
                    // Example: Y 100, Cb 128 and Cr 200 give cb 0 and cr 72. So B = 100, G = 100 -
                    // 51.42 = 48.58, stored as 48, and R = 100 + 100.94 = 200.94, stored as 200.
                    vR = (Double)y + 1.772 * cb;
                    // Results above 255 are written through an sbyte pointer as unchecked
                    // (sbyte)255, which is -1 with the bit pattern 0xFF, so the byte reads back as
                    // 255. Negatives are written as 0, and in-range values are truncated toward
                    // zero by the byte cast. Example: Y 200 with Cb 255 gives B = 200 + 1.772 *
                    // 127 = 425.04, stored as 255.
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    // Each component advances the output by one byte whichever clamp branch ran,
                    // so every pixel takes exactly 3 output bytes.
                    paucOutBuff++;
                    vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    paucOutBuff++;
                    vR = (Double)y + 1.402 * cr;
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    paucOutBuff++;

                    /*!< 每次转换两个像素点 */
                    for (XLoop = 0; XLoop < iCounter; XLoop++)
                    {
                        // On entry the pointer is at the Y of the second pixel of a pair. The
                        // first half of each iteration finishes that pair, and the second half
                        // starts the next one.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        // Having stepped past this Y, the pair's Cb lies two bytes back and its Cr
                        // at the current position. Both pixels of a pair therefore use the same
                        // chroma.
                        cb = (Double)(*(paucInBuff - 2)) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*paucInBuff) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;

                        // The next Y opens a new pair: as with the row's first pixel, Cb follows
                        // it and Cr is two bytes further on.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*(paucInBuff + 2)) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }

                    /*!< 当 px_num_per_line 为偶数, 转换最后剩下来的一个像素点 */
                    if (remain_3 == 0)
                    {
                        // Even width: the one remaining pixel is the second of the last pair, and
                        // it uses the same offsets as the first half of the loop body. Example:
                        // width 4 reads Y at row offset 6, Cb at 5 and Cr at 7.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*(paucInBuff - 2)) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*paucInBuff) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }
                    else  /*!< 为奇数时, 转换最后剩下来的两个像素点 */
                    {
                        // Odd width: the first remaining pixel is the second half of the last full
                        // pair, read exactly as in the loop.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*(paucInBuff - 2)) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*paucInBuff) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;

                        // The very last pixel has no partner. Its Cb follows its Y, and Cr is read
                        // two bytes back, from the previous pair. Example: width 5 puts this Y at
                        // row offset 8, Cb at 9 and Cr at 7, so the row still ends at byte 10.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*(paucInBuff - 2)) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }
                }

                result = true;
            }
            return result;
        }

        /// <summary>
        /// yuv转rgb
        /// </summary>
        /// <param name="pui8Input"></param>
        /// <param name="pui8Output"></param>
        /// <returns></returns>
        public unsafe bool YCr_YCb_8Bits_To_BGR_24Bits(byte* pui8Input, byte* pui8Output)
        {
            // Same row split, output layout, colour factors and clamping as the Y Cb Y Cr
            // converter. Here each 4-byte pair is Y Cr Y Cb, so the chroma bytes swap places.
            int ui32Width = width, ui32Height = height;
            /* YVYU 转为 YUV444 到 RGB, 每2像素点间格 2 字节 */

            bool result = false;
            byte* paucInBuff = pui8Input;
            byte* paucOutBuff = pui8Output;

            UInt32 yLoop, XLoop = 0;
            Double vR;
            Double y, cr, cb;

            int iCounter = (ui32Width - 2) / 2;  /*!< 除去每行首尾像素点后的像素对数 */
            int remain_3 = ui32Width % 2;

            if ((paucInBuff != null) && (paucOutBuff != null))
            {
                for (yLoop = 0; yLoop < ui32Height; yLoop++)
                {
                    /*!< 每行第一个像素点 */
                    y = (Double)(*paucInBuff);  /*!< 读取 Y */
                    paucInBuff++;
                    // For the first pixel, Cr sits right after Y at offset 1 and Cb at offset 3.
                    // Neither is averaged, because no pair lies before it.
                    cb = (Double)(*(paucInBuff + 2)) - 128;  /*!< 读取并减去 128 */
                    cr = (Double)(*paucInBuff) - 128;
                    paucInBuff++;

                    vR = (Double)y + 1.772 * cb;
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    paucOutBuff++;
                    vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    paucOutBuff++;
                    vR = (Double)y + 1.402 * cr;
                    if (vR > 255)
                    {
                        *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                    }
                    else if (vR < 0)
                    {
                        *((sbyte*)paucOutBuff) = (sbyte)0;
                    }
                    else
                    {
                        *paucOutBuff = (byte)vR;
                    }
                    paucOutBuff++;

                    /*!< 每次转换两个像素点 */
                    for (XLoop = 0; XLoop < iCounter; XLoop++)
                    {
                        // Pixels inside the row mix chroma from neighbouring pairs. The second
                        // pixel of a pair takes its own pair's Cb, but the mean of its pair's Cr
                        // and the next pair's Cr.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        // After the increment the pointer is on this pair's Cb, so this pair's Cr
                        // is two bytes back and the next pair's Cr two bytes ahead. Example: Cr
                        // bytes 100 and 110 give cr = 105 - 128 = -23. The mean is taken in
                        // double, so an odd sum keeps its half.
                        cr = ((Double)(*(paucInBuff - 2)) + (Double)(*(paucInBuff + 2))) / 2 - 128;  /*!< 取前后两个值的平均 */
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;

                        // The first pixel of the next pair keeps its own Cr, read after the
                        // increment at the current position. Its Cb is the mean of the previous
                        // pair's Cb, two bytes back, and its own pair's Cb, two bytes ahead.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = ((Double)(*(paucInBuff - 2)) + (Double)(*(paucInBuff + 2))) / 2 - 128;  /*!< 取前后两个值的平均 */
                        cr = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }

                    /*!< 当 px_num_per_line 为偶数, 转换最后剩下来的一个像素点 */
                    if (remain_3 == 0)
                    {
                        // Even width: the last pixel takes its pair's Cb from just after the Y and
                        // the pair's Cr from two bytes back. No averaging is done, since no pair
                        // follows. Example: width 4 reads Y at 6, Cb at 7 and Cr at 5.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*(paucInBuff - 2)) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }
                    else  /*!< 为奇数时, 转换最后剩下来的两个像素点 */
                    {
                        // Odd width: the second pixel of the last full pair still averages its Cr
                        // with the Cr of the trailing lone pixel, which lies two bytes ahead.
                        // Example: width 5 reads those Cr bytes from offsets 5 and 9.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*paucInBuff) - 128;  /*!< 读取并减去 128 */
                        cr = ((Double)(*(paucInBuff - 2)) + (Double)(*(paucInBuff + 2))) / 2 - 128;  /*!< 取前后两个值的平均 */
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;

                        // The unpaired last pixel reads its Cr just after its Y and borrows Cb
                        // from the previous pair, two bytes back. For width 5 that is Y at 8, Cr
                        // at 9 and Cb at 7.
                        y = (Double)(*paucInBuff);  /*!< 读取 Y */
                        paucInBuff++;
                        cb = (Double)(*(paucInBuff - 2)) - 128;  /*!< 读取并减去 128 */
                        cr = (Double)(*paucInBuff) - 128;
                        paucInBuff++;

                        vR = (Double)y + 1.772 * cb;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< B */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y - 0.34414 * cb - 0.71414 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< G */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                        vR = (Double)y + 1.402 * cr;
                        if (vR > 255)
                        {
                            *((sbyte*)paucOutBuff) = unchecked((sbyte)255);  /*!< R */
                        }
                        else if (vR < 0)
                        {
                            *((sbyte*)paucOutBuff) = (sbyte)0;
                        }
                        else
                        {
                            *paucOutBuff = (byte)vR;
                        }
                        paucOutBuff++;
                    }
                }

                result = true;
            }
            return result;
        }

        /// <summary>
        /// Converts packed Cb Y Cr Y data (two pixels in four bytes, 2 bytes per pixel) into 3
        /// bytes per pixel in B, G, R order, with the same factors and clamping as
        /// YCb_YCr_8Bits_To_BGR_24Bits. Both pixels of a pair take the pair's Cb and Cr. Rows are
        /// width * 2 bytes with no padding; an odd width is not handled.
        /// </summary>
        public unsafe void CbY_CrY_8Bits_To_BGR_24Bits(byte* pui8Input, byte* pui8Output)
        {
            byte* paucOutBuff = pui8Output;
            // i steps over one 4-byte Cb Y Cr Y group per iteration, across the whole frame at
            // once and regardless of row boundaries. Each group emits 6 output bytes: width 4 and
            // height 2 give 16 input bytes, 4 groups and 24 output bytes. No null check is made,
            // and nothing is returned.
            for (int i = 0; i < width * height * 2; i += 4)
            {
                // Each byte is promoted to int before 128 is subtracted, so a Cb of 0 gives -128
                // rather than wrapping.
                Double cb = pui8Input[i] - 128;
                Double cr = pui8Input[i + 2] - 128;
                // k = 1 and k = 3 pick the group's two Y bytes, and both use the Cb and Cr read
                // above.
                for (int k = 1; k < 4; k += 2)
                {
                    Double y = pui8Input[i + k];
                    *paucOutBuff++ = ClampToByte(y + 1.772 * cb);                      /*!< B */
                    *paucOutBuff++ = ClampToByte(y - 0.34414 * cb - 0.71414 * cr);     /*!< G */
                    *paucOutBuff++ = ClampToByte(y + 1.402 * cr);                      /*!< R */
                }
            }
        }

        /// <summary>
        /// Demosaics an 8-bit Bayer frame whose even rows are B G B G and odd rows G R G R into 3
        /// bytes per pixel in B, G, R order. Each missing colour is the mean of its nearest samples
        /// in the row above, the same row and the row below; at the edges the row or column past the
        /// border is mirrored back inside. Width and height must be at least 2.
        /// </summary>
        public unsafe void BG_GR_8Bits_To_BGR_24Bits_3Lines(byte* pui8Input, byte* pui8Output)
        {
            byte* paucOutBuff = pui8Output;
            for (int y = 0; y < height; y++)
            {
                // The rows above and below are mirrored at the top and bottom edges: row 0 uses
                // row 1 for both, and the last row uses the one before it for both. Mirroring by
                // one keeps the parity of the row that is missing, so the borrowed samples have
                // the colour the formulas expect. Example: height 4 and y 3 give up = row 2 and
                // down = row 2.
                int up = (y == 0 ? 1 : y - 1) * width;
                int down = (y == height - 1 ? height - 2 : y + 1) * width;
                int row = y * width;
                for (int x = 0; x < width; x++)
                {
                    // Columns mirror the same way: column 0 uses column 1 on both sides, and the
                    // last column uses width - 2 on both sides.
                    int left = x == 0 ? 1 : x - 1;
                    int right = x == width - 1 ? width - 2 : x + 1;
                    // All four averages are worked out for every pixel, and the site test below
                    // picks which one becomes each channel.
                    int self = pui8Input[row + x];
                    // cross averages the four edge neighbours and diagonal the four corner
                    // neighbours, both with integer division that truncates. Example: neighbours
                    // 10, 11, 12 and 13 sum to 46 and give 11.
                    int cross = (pui8Input[up + x] + pui8Input[down + x] + pui8Input[row + left] + pui8Input[row + right]) / 4;
                    int diagonal = (pui8Input[up + left] + pui8Input[up + right] + pui8Input[down + left] + pui8Input[down + right]) / 4;
                    // across is the left/right pair and vertical the up/down pair; at a G site
                    // each of these pairs holds one of the two other colours.
                    int across = (pui8Input[row + left] + pui8Input[row + right]) / 2;
                    int vertical = (pui8Input[up + x] + pui8Input[down + x]) / 2;
                    // b, g and r are each a single byte or a mean of bytes, so they stay in 0..255
                    // and the byte casts below keep them unchanged.
                    int b, g, r;
                    // The site colour follows row and column parity. At a B site (even row, even
                    // column) the edge neighbours are G and the corners R, and at an R site (odd,
                    // odd) the edge neighbours are G and the corners B. At a G site on an even row
                    // the row neighbours are B and the column neighbours R, and on an odd row it
                    // is the reverse.
                    if ((y & 1) == 0 && (x & 1) == 0)
                    { b = self; g = cross; r = diagonal; }            /*!< B site */
                    else if ((y & 1) == 0)
                    { b = across; g = self; r = vertical; }           /*!< G site on a B row */
                    else if ((x & 1) == 0)
                    { b = vertical; g = self; r = across; }           /*!< G site on an R row */
                    else
                    { b = diagonal; g = cross; r = self; }            /*!< R site */
                    *paucOutBuff++ = (byte)b;
                    *paucOutBuff++ = (byte)g;
                    *paucOutBuff++ = (byte)r;
                }
            }
        }

        /// <summary>
        /// Clamps to 0..255 and truncates, as the conversions above do.
        /// </summary>
        private static byte ClampToByte(Double v)
        {
            // Example: 254.9 becomes 254, 300 becomes 255 and -4 becomes 0, matching the
            // three-branch writes in the Y/chroma converters.
            return v > 255 ? (byte)255 : v < 0 ? (byte)0 : (byte)v;
        }
    }
}
