/*
 * Renders camera frames and detection overlays into WPF WriteableBitmaps. Raw interleaved
 * three-byte pixel buffers are written straight in, or first rotated, cropped or scaled. Overlays
 * (boxes, labels, a marker circle, a grid of numbers) are drawn with GDI+ onto a zeroed 32-bit
 * System.Drawing bitmap, turned into a WPF BitmapSource through an HBITMAP, converted to Bgra32
 * and copied into the caller's bitmap. The overlay methods pass a width*height*4 buffer with a
 * stride taken from the target, so the target must be width by height with four bytes per pixel.
 * The fillrectdraw overload that takes a scale draws through a buffer shared across calls, so
 * _Set_ARGB_Size must run first with the same size, and _SetObjectNumDisplay turns its object
 * counter on or off.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Threading;
using Brush = System.Drawing.Brush;
using SolidBrush = System.Drawing.SolidBrush;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Size = System.Drawing.Size;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using TextRenderer = System.Windows.Forms.TextRenderer;

namespace Verification.Common
{
    /// <summary>
    /// Holds no per-frame state apart from the shared overlay buffer and the counter switch, so one
    /// instance can be reused for every frame of the same size.
    /// </summary>
    public class CommonDrawFunc
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates; each overlay method calls it
        /// once the WPF copy exists, otherwise a handle would leak on every frame.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// Scratch BGRA buffer used only by the scaled fillrectdraw overload; it is null until
        /// _Set_ARGB_Size runs.
        /// </summary>
        private byte[] _rgb_array;
        /// <summary>
        /// When greater than zero, the scaled fillrectdraw overload prints the number of items in
        /// the top-right corner.
        /// </summary>
        public int flag = 0;

        /// <summary>
        /// Sizes the shared buffer at four bytes per pixel; for 640 by 480 that is 1,228,800 bytes,
        /// and it must match the width and height later passed to fillrectdraw.
        /// </summary>
        public void _Set_ARGB_Size(int width, int height)
        {
            _rgb_array = new Byte[width * height * 4];
        }

        /// <summary>
        /// Any positive value enables the object counter, and zero or a negative value disables it.
        /// </summary>
        public void _SetObjectNumDisplay(int val)
        {
            flag = val;
        }
        /// <summary>
        /// Cuts a rect.Width by rect.Height block, centred on rect.X, rect.Y, out of a
        /// three-byte-per-pixel image that is pixelperline pixels wide, then scales it to 96 by 96
        /// and replaces wb with a new bitmap holding the result. The centred block must lie inside
        /// the image.
        /// </summary>
        public void fillcroped_rect(Int32Rect rect, int pixelperline, ref WriteableBitmap wb, byte[] ImageData)
        {

            //사각형 부분만 잘라냄
            WriteableBitmap writeableBitmap_crop = new WriteableBitmap(rect.Width, rect.Height, 96, 96, PixelFormats.Bgr24, null);
            // Despite its name, pixelsize_crop is the side length of the scaled output, and
            // stride_crop holds bytes per pixel (3 for Bgr24).
            Int32Rect drawRectVertical_crop = new Int32Rect(0, 0, rect.Width, rect.Height);
            int pixelsize_crop = 96;
            int stride_crop = (writeableBitmap_crop.Format.BitsPerPixel + 7) / 8;
            byte[] rgb_data_crop = new Byte[rect.Width * rect.Height * 3];
            int _x = 0;
            int _y = 0;
            int _pos = 0;
            // The rect position is the centre, so half the size is subtracted: centre (100, 80)
            // with size 40 by 20 gives rows 70 to 89 and byte columns 240 to 359.
            int _topY = rect.Y - rect.Height / 2;
            int _bottomY = _topY + rect.Height;
            // The horizontal bounds are byte offsets within a row (pixels times 3), which is why
            // the inner loop copies bytes and not pixels.
            int _leftX = (rect.X - rect.Width / 2) * 3;
            int _rightX = (rect.X - rect.Width / 2 + rect.Width) * 3;

            for (_y = _topY; _y < _bottomY; _y++)
            {
                for (_x = _leftX; _x < _rightX; _x++)
                {
                    rgb_data_crop[_pos++] = ImageData[_y * pixelperline * 3 + _x];
                }
            }
            int cropstride_crop = writeableBitmap_crop.PixelWidth * stride_crop;
            writeableBitmap_crop.WritePixels(drawRectVertical_crop, rgb_data_crop, cropstride_crop, 0);


            BitmapSource tempBitmap = writeableBitmap_crop;

            double scaleFactorY = 0;
            // The scale factors stretch each side to 96 pixels independently, so a 48 by 32 crop
            // is scaled by 2 in X and 3 in Y, and the aspect ratio is not kept.
            scaleFactorY = (double)pixelsize_crop / (double)rect.Height;

            double scaleFactorX = 0;
            scaleFactorX = (double)pixelsize_crop / (double)rect.Width;



            ScaleTransform scaleTransform = new ScaleTransform(scaleFactorX, scaleFactorY);
            TransformedBitmap tb = new TransformedBitmap(tempBitmap, scaleTransform);

            // The stride is recomputed from the transformed bitmap, whose size is about 96 by 96
            // rather than the crop size.
            cropstride_crop = tb.PixelWidth * (tb.Format.BitsPerPixel / 8);

            byte[] propercroppedimage = new byte[cropstride_crop * tb.PixelHeight];
            tb.CopyPixels(propercroppedimage, cropstride_crop, 0);

            // wb is reassigned, so the caller's reference now points to a new bitmap with the
            // transformed format and DPI instead of being written into.
            wb = new WriteableBitmap(tb.PixelWidth, tb.PixelHeight, tb.DpiX, tb.DpiY, tb.Format, null);
            wb.WritePixels(new Int32Rect(0, 0, tb.PixelWidth, tb.PixelHeight), propercroppedimage, cropstride_crop, 0);

        }
        /// <summary>
        /// Remaps a three-byte-per-pixel image of width by height into a height by width image.
        /// Source pixel (x, y) goes to (y, width-1-x), so in a 4 by 2 image the top-left pixel
        /// lands at the bottom-left of the 2 by 4 result.
        /// </summary>
        public static byte[] Rotate90(byte[] input, int width, int height)
        {
            // input: R,G,B 3byte interleaved
            byte[] rotatedData = new byte[input.Length];

            // 회전된 이미지의 width/height 교환
            int newW = height;
            int newH = width;


            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // 원본 좌표 offset
                    int srcIdx = (y * width + x) * 3;

                    // 회전 대상 좌표
                    int newX = y;
                    // The last source column becomes output row 0, and each source row becomes one
                    // output column.
                    int newY = (width - 1 - x);

                    // newW is the old height, so each output row is height pixels long.
                    int dstIdx = (newY * newW + newX) * 3;

                    rotatedData[dstIdx] = input[srcIdx];     // R
                    rotatedData[dstIdx + 1] = input[srcIdx + 1]; // G
                    rotatedData[dstIdx + 2] = input[srcIdx + 2]; // B
                }
            }
            return rotatedData;
        }
        /// <summary>
        /// Remaps a three-byte-per-pixel image of width by height into a height by width image.
        /// Source pixel (x, y) goes to (height-1-y, x), so in a 4 by 2 image the top-left pixel
        /// lands at the top-right of the 2 by 4 result and source row 0 becomes the last output
        /// column.
        /// </summary>
        public static byte[] RotateRGB90CounterClockwise(byte[] input, int width, int height)
        {
            byte[] rotatedData = new byte[input.Length];

            int newW = height; // 새 이미지 width
            int newH = width;  // 새 이미지 height

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int srcIdx = (y * width + x) * 3;

                    // The first source row maps to the last output column.
                    int newX = (height - 1 - y);
                    int newY = x;

                    int dstIdx = (newY * newW + newX) * 3;

                    rotatedData[dstIdx] = input[srcIdx];
                    rotatedData[dstIdx + 1] = input[srcIdx + 1];
                    rotatedData[dstIdx + 2] = input[srcIdx + 2];
                }
            }
            return rotatedData;
        }
        /// <summary>
        /// Writes a three-byte-per-pixel frame into wb after turning it through
        /// RotateRGB90CounterClockwise. Returns 1 without writing when ImageData is null, and 0
        /// otherwise.
        /// </summary>
        public int fillparalleldrawvertical(int width, int height, ref WriteableBitmap wb, byte[] ImageData)
        {
            int result = 0;
            int newW = height;
            int newH = width;  

            byte[] rotatedData;

            Int32Rect rect = new Int32Rect(0, 0, width, height);
            // Width and height are swapped in the call, so the source is read as height pixels
            // wide and width rows tall, and the rotated result is width pixels wide to fit rect.
            if (ImageData != null) rotatedData = RotateRGB90CounterClockwise(ImageData,height,width);
            else rotatedData = null;
            // The stride comes from wb, so wb must be at least width pixels wide with three bytes
            // per pixel to match the rotated data.
            int rawStride = (wb.Format.BitsPerPixel + 7) / 8;
            int rgbstride = wb.PixelWidth * rawStride;
            if (rotatedData != null) wb.WritePixels(rect, rotatedData, rgbstride, 0);
            else result = 1;
            return result;
        }
        /// <summary>
        /// Copies ImageData unchanged into the top-left width by height area of wb. Each source row
        /// must be wb.PixelWidth pixels long in wb's format, because the stride is taken from wb.
        /// Returns 1 when ImageData is null.
        /// </summary>
        public int fillparalleldraw(int width, int height, ref WriteableBitmap wb, byte[] ImageData)
        {
            int result = 0;
            Int32Rect rect = new Int32Rect(0, 0, width, height);
            int rawStride = (wb.Format.BitsPerPixel + 7) / 8;
            int rgbstride = wb.PixelWidth * rawStride;
            if (ImageData != null) wb.WritePixels(rect, ImageData, rgbstride, 0);
            else result = 1;
            return result;
        }
        /// <summary>
        /// Draws one orange-red circle of 10 by 10 pixels with a 5-pixel pen, its bounding box
        /// starting at (x, y), on an otherwise empty width by height overlay and copies the overlay
        /// into writeableBitmap.
        /// </summary>
        public void fillpointdraw(int width, int height, ref WriteableBitmap writeableBitmap, uint x, uint y)
        {
            byte[] rgb_array = new Byte[width * height * 4];
            int offsetfornoveal1080 = 1;
            offsetfornoveal1080 = width / 320;
            Array.Clear(rgb_array, 0, rgb_array.Length);
            BitmapData bmpData = null;
            // The zeroed buffer is copied into the locked bitmap so that every pixel starts as
            // transparent black before drawing.
            using (var bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // Bitmap Lock Image
                bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                IntPtr destPtr = bmpData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(rgb_array, 0, destPtr, rgb_array.Length);
                bitmap.UnlockBits(bmpData);

                using (Graphics G = Graphics.FromImage(bitmap))
                {
                    Pen p = new Pen(Color.OrangeRed);
                    p.Width = 5.0f;
                    G.DrawEllipse(p, x, y, 10, 10);
                }

                // Bitmap Unlock Image
                // 색상 끄집어내기 종료
                IntPtr ptr = bitmap.GetHbitmap(); //obtain the Hbitmap

                // The GDI+ bitmap is handed to WPF through an HBITMAP; the handle is only needed
                // for this conversion and is freed right after.
                BitmapSource im = Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);

                // 포맷 변환
                FormatConvertedBitmap convertedBmp = new FormatConvertedBitmap();
                convertedBmp.BeginInit();
                convertedBmp.Source = im;
                convertedBmp.DestinationFormat = PixelFormats.Bgra32;
                convertedBmp.EndInit();
                // Freezing makes the converted bitmap read-only before its pixels are copied out.
                convertedBmp.Freeze();
                int bitFormat = convertedBmp.Format.BitsPerPixel;
                // The stride is width times 4 for Bgra32, which fills exactly the width*height*4
                // buffer allocated above.
                int stride = width * ((bitFormat + 7) / 8);
                convertedBmp.CopyPixels(rgb_array, stride, 0);

                int stridewb = (writeableBitmap.Format.BitsPerPixel + 7) / 8; //to fix dword boundry
                int stride_rgbwb = writeableBitmap.PixelWidth * stridewb;
                Int32Rect drawRect = new Int32Rect(0, 0, width, height);
                // The write stride is taken from the target, so a target that is not width pixels
                // wide with four bytes per pixel does not match the buffer.
                writeableBitmap.WritePixels(drawRect, rgb_array, stride_rgbwb, 0);
            }
        }
        /// <summary>
        /// Draws detection boxes, labels and optional extra data for each FrameItem into
        /// writeableBitmap, and the object counter when flag is set. Positions and sizes are
        /// divided by _scale and written back into the items, so the caller's list is changed, and
        /// a second call with the same list divides again.
        /// </summary>
        public void fillrectdraw(int width, int height, int _scale, ref WriteableBitmap writeableBitmap, List<FrameItem> frameItem)
        {
            // Clears the shared buffer left by the previous call; if _Set_ARGB_Size has not run,
            // _rgb_array is null.
            Array.Clear(_rgb_array, 0, _rgb_array.Length);

            BitmapData bmpData = null;
            using (var bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // Bitmap Lock Image
                bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                IntPtr destPtr = bmpData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(_rgb_array, 0, destPtr, _rgb_array.Length);
                bitmap.UnlockBits(bmpData);

                using (Graphics G = Graphics.FromImage(bitmap))
                {
                    for (int i = 0; i < frameItem.Count; i++)
                    {
                        // X and Y are box centres and Width and Height are full sizes. With _scale
                        // 2, a box at (400, 300) of 100 by 60 becomes (200, 150) of 50 by 30.
                        frameItem[i].X = (frameItem[i].X / _scale);
                        frameItem[i].Y = (frameItem[i].Y / _scale);
                        frameItem[i].Width = (frameItem[i].Width / _scale);
                        frameItem[i].Height = (frameItem[i].Height / _scale);

                        float leftX = (float)(frameItem[i].X - frameItem[i].Width / 2);
                        float topY = (float)(frameItem[i].Y - frameItem[i].Height / 2);
                        float topY2 = (float)(frameItem[i].Y + frameItem[i].Height / 2);

                        // Colorbgr holds "blue,green,red" as decimal text. "255,0,0" gives pure
                        // blue, because token 2 is passed as red. Fewer than three tokens or
                        // non-numeric text throws.
                        string[] colortokens = frameItem[i].Colorbgr.Split(',');

                        Color newcolor = Color.FromArgb(Int32.Parse(colortokens[2]), Int32.Parse(colortokens[1]), Int32.Parse(colortokens[0]));

                        Brush brush = new SolidBrush(newcolor);
                        Font fontforspecific = new Font("Sans Serif", frameItem[i].fontsize);

                        Font fonttype = new Font("Sans Serif", 8);

                        Pen p = new Pen(newcolor);
                        p.Width = (float)frameItem[i].Thickness;

                        // GDI+ centres the pen on the outline, so the rectangle is moved in by
                        // half the pen width and made smaller by one full pen width. With a
                        // 4-pixel pen on a 100-pixel box it starts 2 pixels in and is 96 wide, so
                        // the stroke covers exactly pixels 0 to 100.
                        Rectangle rectangle = new Rectangle(
                       (int)(leftX + p.Width / 2),
                       (int)(topY + p.Width / 2),
                       (int)(frameItem[i].Width - p.Width),
                       (int)(frameItem[i].Height - p.Width));
                        G.DrawRectangle(p, rectangle);

                        Single confval = 0;
                        string detectiondata = "";

                        if (frameItem[i].showconf == "y")
                        {
                            // The stored conf is turned into a percentage as sqrt(32 / conf) *
                            // 100: conf 32 gives 100.0%, conf 50 gives 80.0%.
                            confval = (Single)Math.Sqrt(32d / frameItem[i].conf) * 100;
                            detectiondata = frameItem[i].type + ", " + confval.ToString("F1") + "%";
                        }
                        else
                        {
                            detectiondata = frameItem[i].type;
                        }

                        if (detectiondata.Length > 0)
                        {
                            // The label background is as large as the measured text and sits just
                            // above the box. When the box touches the top edge, it is clamped to
                            // row 0 and covers the top of the box.
                            Size size = TextRenderer.MeasureText(detectiondata, fontforspecific);
                            int topleftY = (int)(topY - size.Height);
                            if (topleftY < 0) topleftY = 0;
                            Rectangle rectangleforfont = new Rectangle((int)leftX, topleftY, size.Width, size.Height);
                            G.FillRectangle(brush, rectangleforfont);
                            G.DrawString(detectiondata, fontforspecific, System.Drawing.Brushes.White, rectangleforfont);
                        }

                        if (frameItem[i]._showdetectionplus)
                        {
                            filldetectionplus_information(G, frameItem[i], leftX, topY);
                        }
                    }
                    // The counter box is placed 5 pixels from the right edge at row 0, in white on
                    // black, and only when there is at least one item.
                    if (flag > 0)
                    {
                        if (frameItem.Count > 0)
                        {
                            string detectiondata = "Object : " + frameItem.Count;
                            Font fonttype = new Font("Sans Serif", 8);
                            TextRenderingHint textRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                            System.Drawing.Size size = TextRenderer.MeasureText(detectiondata, fonttype);
                            int topleftX = (int)(width - size.Width - 5);
                            Rectangle rectangleforfont = new Rectangle(topleftX, 0, size.Width, size.Height);
                            G.TextRenderingHint = textRenderingHint;
                            G.FillRectangle(System.Drawing.Brushes.Black, rectangleforfont);
                            G.DrawString(detectiondata, fonttype, System.Drawing.Brushes.White, rectangleforfont);
                        }
                    }

                }
                // Bitmap Unlock Image
                // 색상 끄집어내기 종료
                IntPtr ptr = bitmap.GetHbitmap(); //obtain the Hbitmap

                // From here on the overlay is turned into a WPF bitmap the same way as in
                // fillpointdraw, but through the shared buffer.
                BitmapSource im = Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);

                // 포맷 변환
                FormatConvertedBitmap convertedBmp = new FormatConvertedBitmap();
                convertedBmp.BeginInit();
                convertedBmp.Source = im;
                convertedBmp.DestinationFormat = PixelFormats.Bgra32;
                convertedBmp.EndInit();
                convertedBmp.Freeze();
                int bitFormat = convertedBmp.Format.BitsPerPixel;
                // The shared buffer has exactly width*4 bytes per row, so width and height must be
                // the ones given to _Set_ARGB_Size.
                int stride = width * ((bitFormat + 7) / 8);
                convertedBmp.CopyPixels(_rgb_array, stride, 0);

                int stridewb = (writeableBitmap.Format.BitsPerPixel + 7) / 8; //to fix dword boundry
                int stride_rgbwb = writeableBitmap.PixelWidth * stridewb;
                Int32Rect drawRect = new Int32Rect(0, 0, width, height);
                writeableBitmap.WritePixels(drawRect, _rgb_array, stride_rgbwb, 0);





            }
        }

        /// <summary>
        /// Mirrors x across the image width and leaves y unchanged: with width 640, x 0 becomes 639
        /// and x 639 becomes 0. height is not read.
        /// </summary>
        public static (int xRot, int yRot) RotateCoordClockwise(int x, int y, int width, int height)
        {
            int xRot = (width - 1) - x;
            int yRot = y;
            return (xRot, yRot);
        }
        /// <summary>
        /// Pads the absolute value to at least three digits and adds a minus sign in front: -5
        /// gives "-005", 12.4 gives "012" and 1234 gives "1234".
        /// </summary>
        private string getformattedstr(double value)
        {
            string resultstr = Math.Abs(value).ToString("000");
            if (value < 0) resultstr = "-" + resultstr;
            return resultstr;
        }
        /// <summary>
        /// Draws a white-on-black text block 2 pixels to the right of the box and level with its
        /// top. It holds roll, yaw and pitch, then age and gender if their flags are set. Always
        /// returns 0.
        /// </summary>
        private int filldetectionplus_information(Graphics gr, FrameItem frameItem, double leftX, double topY)
        {
            string gender_str = "female";
            Font fonttype = new Font("Sans Serif", 8);
            // Only a gender value of exactly 1 prints "male", and every other value prints
            // "female".
            if (frameItem.gender == 1) gender_str = "male";
            string multiline_str = "roll:" + getformattedstr(frameItem.roll) + "\n" + "yaw:" + getformattedstr(frameItem.yaw) + "\n" + "pitch:" + getformattedstr(frameItem.pitch);
            if (frameItem._showdetectionplus_age) multiline_str = multiline_str + "\n" + "age:" + getformattedstr(frameItem.age);
            if (frameItem._showdetectionplus_gender) multiline_str = multiline_str + "\n" + "gender:" + gender_str;
            System.Drawing.Size size = TextRenderer.MeasureText(multiline_str, fonttype);
            // leftX plus Width is the box's right edge; the item's Width has already been divided
            // by the scale in the caller.
            int topleftX = (int)(leftX + frameItem.Width + 2);
            Rectangle rectangleforfont = new Rectangle(topleftX, (int)topY, size.Width + 3, size.Height);

            gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            gr.FillRectangle(System.Drawing.Brushes.Black, rectangleforfont);
            gr.DrawString(multiline_str, fonttype, System.Drawing.Brushes.White, rectangleforfont);


            return 0;
        }



        /// <summary>
        /// Turns a one-byte-per-pixel mask into a Bgr32 image where each nonzero byte becomes red
        /// (bytes 0, 0, 255, 255) and each zero stays black, then scales it to targetwidth by
        /// targetheight. output is replaced with a new array of four bytes per scaled pixel.
        /// </summary>
        public void scale_rect(int width, int height, int targetwidth, int targetheight, byte[] input, ref byte[] output)
        {
            double scaleFactorX = 0;
            double scaleFactorY = 0;
            int x, y;

            WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            Int32Rect drawRect = new Int32Rect(0, 0, width, height);
            int pixelsize = (writeableBitmap.Format.BitsPerPixel + 7) / 8;
            byte[] rgb_data = new Byte[width * height * 4];
            int stride_rgbwb = writeableBitmap.PixelWidth * pixelsize;
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // input is read row by row with width bytes per row, so it must hold at least
                    // width*height bytes.
                    if (input[x + y * width] != 0)
                    {
                        rgb_data[(y * width + x) * 4] = 0;
                        rgb_data[(y * width + x) * 4 + 1] = 0;
                        rgb_data[(y * width + x) * 4 + 2] = 255;
                        rgb_data[(y * width + x) * 4 + 3] = 255;
                    }
                }
            }
            writeableBitmap.WritePixels(drawRect, rgb_data, stride_rgbwb, 0);
            BitmapSource tempBitmap = writeableBitmap;

            // Each side is scaled on its own, so 320 by 240 to 640 by 360 uses factors 2 and 1.5.
            scaleFactorX = (double)targetwidth / (double)width;
            scaleFactorY = (double)targetheight / (double)height;
            ScaleTransform scaleTransform = new ScaleTransform(scaleFactorX, scaleFactorY);
            TransformedBitmap tb = new TransformedBitmap(tempBitmap, scaleTransform);
            // The stride is taken from the transformed bitmap, whose size is the target size after
            // rounding by the transform.
            stride_rgbwb = tb.PixelWidth * (tb.Format.BitsPerPixel / 8);

            output = new byte[stride_rgbwb * tb.PixelHeight];
            tb.CopyPixels(output, stride_rgbwb, 0);
        }

        /// <summary>
        /// Draws each FrameItem as a box with its objid centred inside and its type text above it,
        /// and copies the overlay into writeableBitmap. Unlike the scaled overload, it leaves the
        /// items unchanged.
        /// </summary>
        public void fillrectdraw_withId(int width, int height, ref WriteableBitmap writeableBitmap, List<FrameItem> frameItem)
        {
            byte[] rgb_array = new Byte[width * height * 4];
            int offsetfornoveal1080 = 1;
            // The pen width and the id font are multiplied by width / 320 in integer division.
            // Width 1920 gives 6 and width 640 gives 2, while a width below 320 gives 0, which
            // makes a zero-width pen and skips the id text.
            offsetfornoveal1080 = width / 320;

            Array.Clear(rgb_array, 0, rgb_array.Length);

            BitmapData bmpData = null;
            using (var bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // Bitmap Lock Image
                bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                IntPtr destPtr = bmpData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(rgb_array, 0, destPtr, rgb_array.Length);
                bitmap.UnlockBits(bmpData);

                using (Graphics G = Graphics.FromImage(bitmap))
                {
                    for (int i = 0; i < frameItem.Count; i++)
                    {
                        // Items are taken as centre plus full size, already in overlay pixels.
                        float leftX = (float)(frameItem[i].X - frameItem[i].Width / 2);
                        float topY = (float)(frameItem[i].Y - frameItem[i].Height / 2);

                        string[] colortokens = frameItem[i].Colorbgr.Split(',');

                        Color newcolor = Color.FromArgb(Int32.Parse(colortokens[2]), Int32.Parse(colortokens[1]), Int32.Parse(colortokens[0]));

                        Pen p = new Pen(newcolor);

                        // The scaled pen width also drives the half-pen inset below, so the stroke
                        // stays within the box at any multiplier.
                        p.Width = (float)frameItem[i].Thickness * offsetfornoveal1080;

                        Rectangle rectangle = new Rectangle(
                       (int)(leftX + p.Width / 2),
                       (int)(topY + p.Width / 2),
                       (int)(frameItem[i].Width - p.Width),
                       (int)(frameItem[i].Height - p.Width));
                        G.DrawRectangle(p, rectangle);

                        StringFormat sf = new StringFormat();

                        // The id is centred both ways inside the full box area.
                        RectangleF rectStr = new RectangleF((int)leftX, (int)topY, (int)(frameItem[i].Width), (int)(frameItem[i].Height));

                        sf.LineAlignment = StringAlignment.Center;
                        sf.Alignment = StringAlignment.Center;
                        G.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                        // The id is drawn only when showconf is "y" and the scaled font size is at
                        // least 1, since a Font cannot be built with size zero.
                        if (frameItem[i].showconf == "y" && (int)(frameItem[i].fontsize * offsetfornoveal1080) > 0)
                            G.DrawString(frameItem[i].objid.ToString(), new Font("Arial", (int)(frameItem[i].fontsize * offsetfornoveal1080), System.Drawing.FontStyle.Bold), System.Drawing.Brushes.White, rectStr, sf);



                        StringFormat sfText = new StringFormat();

                        // The type label area is twice the scaled font size tall, sits directly
                        // above the box and is twice the box width wide, so longer text can run
                        // past the box edge. The label itself uses the unscaled font size in the
                        // box colour.
                        RectangleF rectStr2 = new RectangleF((int)leftX, (int)(topY - 2 * frameItem[i].fontsize * offsetfornoveal1080), (int)(frameItem[i].Width * 2), (int)(2 * frameItem[i].fontsize * offsetfornoveal1080));

                        sfText.LineAlignment = StringAlignment.Near;
                        sfText.Alignment = StringAlignment.Near;
                        G.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                        G.DrawString(frameItem[i].type, new Font("Arial", frameItem[i].fontsize, System.Drawing.FontStyle.Regular), new SolidBrush(newcolor), rectStr2, sfText);
                    }
                }
                // Bitmap Unlock Image
                // 색상 끄집어내기 종료
                IntPtr ptr = bitmap.GetHbitmap(); //obtain the Hbitmap

                BitmapSource im = Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);

                // 포맷 변환
                FormatConvertedBitmap convertedBmp = new FormatConvertedBitmap();
                convertedBmp.BeginInit();
                convertedBmp.Source = im;
                convertedBmp.DestinationFormat = PixelFormats.Bgra32;
                convertedBmp.EndInit();
                convertedBmp.Freeze();
                int bitFormat = convertedBmp.Format.BitsPerPixel;
                int stride = width * ((bitFormat + 7) / 8);
                convertedBmp.CopyPixels(rgb_array, stride, 0);

                int stridewb = (writeableBitmap.Format.BitsPerPixel + 7) / 8; //to fix dword boundry
                int stride_rgbwb = writeableBitmap.PixelWidth * stridewb;
                Int32Rect drawRect = new Int32Rect(0, 0, width, height);
                writeableBitmap.WritePixels(drawRect, rgb_array, stride_rgbwb, 0);
            }
        }
        /// <summary>
        /// Prints a grid of 8 by 8 numbers in black, one per 40-pixel cell filled row by row from
        /// data, on a transparent overlay. data needs at least 64 entries, and the grid covers 320
        /// by 320 pixels, so a smaller target clips the outer cells.
        /// </summary>
        public void fillrectdraw(int width, int height, ref WriteableBitmap writeableBitmap, float[] data)
        {

            byte[] rgb_array = new Byte[width * height * 4];
            int rectsize = 40;

            Array.Clear(rgb_array, 0, rgb_array.Length);

            BitmapData bmpData = null;
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                // Bitmap Lock Image
                bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                IntPtr destPtr = bmpData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(rgb_array, 0, destPtr, rgb_array.Length);
                bitmap.UnlockBits(bmpData);

                using (Graphics G = Graphics.FromImage(bitmap))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            Pen p = new Pen(System.Drawing.Brushes.Black);
                            p.Width = 0;

                            Rectangle rectangle = new Rectangle((int)(rectsize * j), (int)(rectsize * i), (int)(rectsize), (int)(rectsize));
                            // Each value is rounded to one decimal before printing, so 3.14159
                            // shows as 3.1.
                            string mystr = Math.Round(data[i * 8 + j],1).ToString();
                            StringFormat sf = new StringFormat();
                            RectangleF rectStr = new RectangleF((int)(rectsize * j), (int)(rectsize * i), (int)(rectsize), (int)(rectsize));
                            sf.LineAlignment = StringAlignment.Center;
                            sf.Alignment = StringAlignment.Center;
                            G.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                            G.DrawString(mystr, new Font("Arial", 8, System.Drawing.FontStyle.Regular), System.Drawing.Brushes.Black, rectStr, sf);
                        }
                    }
                }
                // Bitmap Unlock Image
                // 색상 끄집어내기 종료
                IntPtr ptr = bitmap.GetHbitmap(); //obtain the Hbitmap

                BitmapSource im = Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

                DeleteObject(ptr);

                // 포맷 변환
                FormatConvertedBitmap convertedBmp = new FormatConvertedBitmap();
                convertedBmp.BeginInit();
                convertedBmp.Source = im;
                convertedBmp.DestinationFormat = PixelFormats.Bgra32;
                convertedBmp.EndInit();
                convertedBmp.Freeze();
                int bitFormat = convertedBmp.Format.BitsPerPixel;
                int stride = width * ((bitFormat + 7) / 8);
                convertedBmp.CopyPixels(rgb_array, stride, 0);

                int stridewb = (writeableBitmap.Format.BitsPerPixel + 7) / 8; //to fix dword boundry
                int stride_rgbwb = writeableBitmap.PixelWidth * stridewb;
                Int32Rect drawRect = new Int32Rect(0, 0, width, height);
                writeableBitmap.WritePixels(drawRect, rgb_array, stride_rgbwb, 0);
            }
        }

        /// <summary>
        /// Copies three-byte pixels into a buffer laid out as the bitmap's pixels, whose height is
        /// taken as data.Length/3/width. A four-byte pixel gets an opaque fourth byte.
        /// </summary>
        public void fillrectdraw(int width, int height, ref WriteableBitmap writeableBitmap, byte[] data)
        {
            // Only width and the data length set the rectangle; with width 640 and 921,600 bytes
            // the rectangle is 640 by 480.
            Int32 pixels_per_line = width;
            Int32 character_height = data.Length / 3 / pixels_per_line;
            Int32Rect rect = new Int32Rect(0, 0, pixels_per_line, character_height);
            byte[] outputdata = new Byte[pixels_per_line * character_height * 4];
            // rawStride is the target's bytes per pixel, so each three-byte source pixel is placed
            // at i times 3 or i times 4 depending on the target format.
            int rawStride = (writeableBitmap.Format.BitsPerPixel + 7) / 8;
            int rgbstride = writeableBitmap.PixelWidth * rawStride;

            for (int i = 0; i < pixels_per_line * character_height; i++)
            {
                Array.Copy(data, i * 3, outputdata, i * rawStride, 3);
                // For a four-byte target, the fourth byte of each pixel is set to 255, which makes
                // it fully opaque in Bgra32.
                if (rawStride == 4) outputdata[i * 4 + 3] = 0xFF;
            }
            writeableBitmap.WritePixels(rect, outputdata, rgbstride, 0);
        }

        /// <summary>
        /// One detection to draw. X and Y are the box centre, Width and Height its full size,
        /// Colorbgr is "b,g,r" text, and showconf "y" turns on the confidence or id text. The three
        /// bool flags select the extra pose, age and gender block in the scaled overload.
        /// </summary>
        public class FrameItem
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public double Thickness { get; set; }
            public double conf { get; set; }
            public string Colorbgr { get; set; }
            public string gesture { get; set; }
            public int classtype { get; set; }
            public string showconf { get; set; }
            public string type { get; set; }
            public double objid { get; set; }
            public int fontsize { get; set; }

            public double roll { get; set; }
            public double yaw { get; set; }
            public double pitch { get; set; }
            public double age { get; set; }
            public double gender { get; set; }
            public double azimuth { get; set; }
            public double altitude { get; set; }
            public double distance { get; set; }

            public bool _showdetectionplus { get; set; }
            public bool _showdetectionplus_age { get; set; }
            public bool _showdetectionplus_gender { get; set; }
        }
    }

}
