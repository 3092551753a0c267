/*
 * Turns a JPEG carried one byte per word into a BGR24 pixel buffer and, on the DataParse2 path,
 * draws detection boxes and labels onto that buffer. DataParse and DataParse2 store the raw JPEG
 * bytes and fill bgrArray. ExecuteJpeg then hands out the raw bytes under prefix+_postfix+".jpg",
 * and ExecuteRgb hands out the pixel buffer under a ".bmp" name. Decoding goes through WPF
 * (BitmapImage, then FormatConvertedBitmap to Bgr24), while drawing goes through a GDI+ Bitmap and
 * Graphics, with the pixels copied into that bitmap and back out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Verification.Common;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Brush = System.Drawing.Brush;
using SolidBrush = System.Drawing.SolidBrush;
using Brushes = System.Drawing.Brushes;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Media;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace Verification.Model
{
    public class JpegParser  : ICommand
    {
        public string prefix = "";

        private byte[] inputData;

        public string _postfix = "";

        public byte[] bgrArray;

        public string logPath;
        //add for ROI
        public List<CommonDrawFunc.FrameItem> frameItem;
        /// <summary>
        /// Set to 1 by DataParse2 and never cleared; until that happens, ExecuteRgb reports
        /// failure.
        /// </summary>
        private int flag = 0;

        public override int ExecuteJpeg(ref byte[] binary, ref string fileName)
        {
            // Returns the raw JPEG bytes from the last parse call, with 0 meaning success.
            fileName = prefix + _postfix + ".jpg";
            binary = inputData;
            return 0;
        }


        public override int ExecuteRgb(ref byte[] binary, ref string fileName)
        {
            int status = 1;

            // This succeeds only after a DataParse2 call, and from then on it also hands out the
            // buffers from later plain DataParse calls. On failure it returns 1 and leaves binary
            // and fileName untouched. bgrArray is null here when decoding failed.
            if (flag != 0)
            {
                binary = bgrArray;
                fileName = prefix + _postfix + ".bmp";
                status = 0;
            }
            return status;
        }

        /// <summary>
        /// The postfix is appended to prefix in both output file names.
        /// </summary>
        public void SetPoseFix(string postfix)
        {
            _postfix = postfix;
        }


        public int DataParse(uint[] dataIn)
        {
            int i = 0;
            int ret = 1;
            inputData = new byte[dataIn.Length];

            // Each word keeps only its low 8 bits, so the input must carry one JPEG byte per word.
            for (i = 0; i < dataIn.Length; i++) inputData[i] = (byte)dataIn[i];

            JpegRamBufToBgr(inputData, out bgrArray);
            // Returns 1 even when decoding failed, so a null bgrArray is the only sign of failure.
            return ret;
        }
        //add for ROI
        public int DataParse2(uint[] dataIn, List<CommonDrawFunc.FrameItem> frameItem)
        {
            // Works like DataParse, but the decoded image is annotated with the given boxes.
            int i = 0;
            int ret = 1;
            // Setting flag here lets ExecuteRgb hand out the annotated buffer.
            flag = 1;
            inputData = new byte[dataIn.Length];

            for (i = 0; i < dataIn.Length; i++) inputData[i] = (byte)dataIn[i];

            JpegRamBufToBgr2(inputData, frameItem, out bgrArray);
            return ret;
        }

        /// <summary>
        /// Decodes the JPEG and converts it to 24-bit BGR, with rows packed tightly and no padding.
        /// Any exception, such as undecodable data, sets bgrArray to null.
        /// </summary>
        public void JpegRamBufToBgr(byte[] jpegRamBufIn, out byte[] bgrArray)
        {
            
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(jpegRamBufIn);
                bitmapImage.EndInit();

                FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
                newFormatedBitmapSource.BeginInit();
                newFormatedBitmapSource.Source = bitmapImage;
                newFormatedBitmapSource.DestinationFormat = PixelFormats.Bgr24;
                newFormatedBitmapSource.EndInit();
                newFormatedBitmapSource.Freeze();
                int m_h = newFormatedBitmapSource.PixelHeight;
                int m_w = newFormatedBitmapSource.PixelWidth;
                // Stride is the width times the bytes per pixel. Bgr24 has 24 bits, so (24+7)/8 =
                // 3 bytes, and a 640x480 image gives a stride of 1920 and 921600 bytes.
                int m_stride = (newFormatedBitmapSource.PixelWidth * ((newFormatedBitmapSource.Format.BitsPerPixel + 7) / 8));
                bgrArray = new byte[m_h * m_stride];
                newFormatedBitmapSource.CopyPixels(bgrArray, m_stride, 0);
            }
            catch
            {
                bgrArray = null;
            }
        }

        //add for ROI
        public void JpegRamBufToBgr2(byte[] jpegRamBufIn, List<CommonDrawFunc.FrameItem> frameItem, out byte[] bgrArray)
        {

            // Decodes the same way JpegRamBufToBgr does, then draws the boxes into a GDI+ bitmap
            // and copies the result back into bgrArray. Any exception, including a malformed
            // colour string, sets bgrArray to null.
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(jpegRamBufIn);
                bitmapImage.EndInit();

                FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
                newFormatedBitmapSource.BeginInit();
                newFormatedBitmapSource.Source = bitmapImage;
                newFormatedBitmapSource.DestinationFormat = PixelFormats.Bgr24;
                newFormatedBitmapSource.EndInit();
                newFormatedBitmapSource.Freeze();
                int m_h = newFormatedBitmapSource.PixelHeight;
                int m_w = newFormatedBitmapSource.PixelWidth;
                int m_stride = (newFormatedBitmapSource.PixelWidth * ((newFormatedBitmapSource.Format.BitsPerPixel + 7) / 8));
                bgrArray = new byte[m_h * m_stride];
                newFormatedBitmapSource.CopyPixels(bgrArray, m_stride, 0);

                BitmapData bmpData = null;
                // GDI+ Format24bppRgb stores pixels in blue, green, red byte order, so the Bgr24
                // bytes copy across without reordering.
                using (Bitmap Bmp = new Bitmap(m_w, m_h, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.WriteOnly, Bmp.PixelFormat);
                    IntPtr pointer = bmpData.Scan0;
                    // GDI+ pads rows to 4 bytes, so the buffer is copied row by row using the
                    // bitmap's own stride.
                    for (int r = 0; r < m_h; r++)
                        Marshal.Copy(bgrArray, r * m_stride, IntPtr.Add(pointer, r * bmpData.Stride), m_stride);
                    Bmp.UnlockBits(bmpData);
                    using (System.Drawing.Graphics gDraw = System.Drawing.Graphics.FromImage(Bmp))
                    {
                        //Loop for show detection rect on screen
                        for (int i = 0; i < frameItem.Count; i++)
                        {
                            float ulx, uly;
                            // X and Y are treated as the box centre; subtracting half the size
                            // gives the upper-left corner.
                            ulx = (float)(frameItem[i].X - frameItem[i].Width / 2);
                            uly = (float)(frameItem[i].Y - frameItem[i].Height / 2);
                           
                            // Colorbgr holds "b,g,r". The parts are reversed into the red, green,
                            // blue order that FromArgb takes, so "0,0,255" draws red.
                            string[] color = frameItem[i].Colorbgr.Split(',');
                            System.Drawing.Color Col2 = System.Drawing.Color.FromArgb(int.Parse(color[2]), int.Parse(color[1]), int.Parse(color[0]));
                            Pen redPen = new Pen(Col2);
                            Brush grayBrush = new SolidBrush(Col2);
                            Font drawFont = new Font("Sans Serif", frameItem[i].fontsize);

                            redPen.Width = (float)frameItem[i].Thickness;
                            // The rectangle is inset by half the pen width on each side so the
                            // stroke stays inside the box: a width of 100 with a thickness of 4
                            // starts 2 pixels in and is 96 wide.
                            System.Drawing.Rectangle rect = new System.Drawing.Rectangle((int)(ulx + redPen.Width / 2), (int)(uly + redPen.Width / 2), (int)(frameItem[i].Width - redPen.Width), (int)(frameItem[i].Height - redPen.Width));

                            gDraw.DrawRectangle(redPen, rect);
               
                            float val = 0;
                            string drawString = "";
                            if (frameItem[i].showconf == "y")
                            {
                                // The shown confidence is sqrt(32/conf)*100, so conf 32 shows
                                // 100.0% and conf 128 shows 50.0%.
                                val = ((float)Math.Sqrt(32*1.0 / (double)(frameItem[i].conf))) * 100;
                                drawString = frameItem[i].type + ", " + val.ToString("F1") + "%";

                            }
                            else
                            {
                                drawString = frameItem[i].type;
                            }

                            // The label is sized to its text and placed just above the box; it
                            // moves down to row 0 when it would go off the top.
                            System.Drawing.Size size = TextRenderer.MeasureText(drawString, drawFont);

                            int yPos = (int)(uly - size.Height);
                            if (yPos < 0) yPos = 0;
                            Rectangle rect1 = new Rectangle((int)ulx, yPos, size.Width, size.Height);

                            // The label background takes the box colour, with white text drawn on
                            // top.
                            gDraw.FillRectangle(grayBrush, rect1);
                            gDraw.DrawString(drawString, drawFont, Brushes.White, rect1);
                          

                        }
                    }
                    // GDI+ drew into the bitmap, so it is locked again and the edited pixels are
                    // copied back into bgrArray for ExecuteRgb, row by row as in the first copy.
                    bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.ReadOnly, Bmp.PixelFormat);
                    pointer = bmpData.Scan0;
                    for (int r = 0; r < m_h; r++)
                        System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(pointer, r * bmpData.Stride), bgrArray, r * m_stride, m_stride); //copy back
                    Bmp.UnlockBits(bmpData);
                }
            }
            catch
            {
                bgrArray = null;
            }
        }

    }
}
