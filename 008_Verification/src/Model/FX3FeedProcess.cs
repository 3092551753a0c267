/*
 * Sends still images to a USB device as raw frames through the shared page object. ispfeed_create
 * configures the device and starts two background threads. The convert thread decodes the file
 * list given to startConvert into frozen bitmaps and queues up to ten. Each setprocess call wakes
 * the feed thread, which takes the queue head, or loads isp_filepath when the head is null or the
 * queue is empty. With the current flags it turns that image into a 10-bit BG/GR mosaic, packs
 * whole lines into 16 KB slots and bulk-sends them. The queue, the path index and the convert
 * event are shared under _queue_lock, and failures reach the view model as message codes.
 */
using lanberen;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;
using Verification.Common;
using Verification.ViewModels;
using static System.Net.Mime.MediaTypeNames;

namespace Verification.Model
{
    internal class FX3FeedProcess
    {
        /// <summary>
        /// True makes both decoders produce Bgr24 and sends a Bayer mosaic; false would decode to
        /// Bgr565 and send those pixels as they are.
        /// </summary>
        private bool bayer_pattern_out = true;
        /// <summary>
        /// Only read when Bayer output is on: true gives 2-byte samples, which match the _width * 2
        /// bytes per line that ispfeed_loop packs.
        /// </summary>
        private bool bayer_pattern_10bits = true;

        private byte[] bulk_out_buffer = new byte[0x4000];

        private Thread _ispfeed_thread;
        /// <summary>
        /// Auto-reset, so each setprocess wakes the feed thread for one frame; several Set calls
        /// made before it wakes count as one.
        /// </summary>
        private AutoResetEvent _ispfeed_event;

        private FormatConvertedBitmap newFormatedBitmapSource;
        /// <summary>
        /// Decoded images waiting to be sent, in path order; a null entry stands for a path that
        /// failed to load.
        /// </summary>
        List<FormatConvertedBitmap> formatConvertedBitmaps;
        private readonly object _queue_lock = new object();
        private Thread _ispfeed_bitmapcovertThread;
        List<String> _fullpath;
        /// <summary>
        /// Manual-reset, so it stays signaled and the convert loop keeps running until the list
        /// ends or clr_queuebmp resets it.
        /// </summary>
        private ManualResetEvent _ispfeed_convert_event;

        /// <summary>
        /// Image loaded by changepictype when the queue head is null or the queue is empty.
        /// </summary>
        String isp_filepath = "";

        int _width = 320;
        int _height = 240;

        /// <summary>
        /// Position in _fullpath of the next file to decode; it only changes under _queue_lock.
        /// </summary>
        int _path_index = 0;

        /// <summary>
        /// Queue capacity; also makes the Set_Image bpp 16 (because 10 &gt; 8) and is the pause in
        /// milliseconds after a failed bulk transfer.
        /// </summary>
        const Int32 _convert_number = 10;

        /// <summary>
        /// Pixel clock in kHz; 33000 is 0x80E8, so it fits the 16 bits that Set_Image sends.
        /// </summary>
        const Int32 _fx3pxclk = 33000;

        /// <summary>
        /// Codes raised here are 14 (frame not prepared: val[0] is 1 when changepictype returned
        /// below zero, 2 when it threw), 15 (bulk-out failed) and 16 (image setup rejected);
        /// dataToDraw is always null.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);

        /// <summary>
        /// Invoked without a null check, so a handler must be attached before ispfeed_create, or a
        /// failure throws NullReferenceException.
        /// </summary>
        public event _message_handler _vm_message_handler;

        PageViewModels _pageshare;

        public Int32 ispfeed_create(int width, int height, PageViewModels pageshare)
        {
            if (pageshare.CheckDriverValid("fx3feed") == 0)
                return 0;

            // Must be stored before SetI2CFreq, because every vendor command and bulk transfer is
            // sent through it.
            _pageshare = pageshare;
            _width = width;
            _height = height;

            UInt32 _bpp = ( _convert_number > 8) ? (UInt32)16 : (UInt32)8;

            bool isResult;
            SetI2CFreq(400);

            isResult = SendControlVenderCommand_Set_Image((UInt32)width, (UInt32)height, _bpp, _fx3pxclk);

            // Gives the device time to apply the new format before frames arrive.
            Thread.Sleep(100);

            if (!isResult)
                _vm_message_handler.Invoke(16, null, null);

            formatConvertedBitmaps = new List<FormatConvertedBitmap>();

            // The events also act as started flags: a repeat call only reconfigures the device and
            // replaces the queue, and both threads are created once.
            if (_ispfeed_convert_event == null)
            {
                _ispfeed_convert_event = new ManualResetEvent(false);

                _ispfeed_bitmapcovertThread = new Thread(() => ispfeed_convert_loop());
                _ispfeed_bitmapcovertThread.Name = "ispfeed_convert";
                _ispfeed_bitmapcovertThread.Start();
            }


            if (_ispfeed_event == null)
            {
                _ispfeed_event = new AutoResetEvent(false);

                _ispfeed_thread = new Thread(() => ispfeed_loop());
                _ispfeed_thread.Name = "ispfeed";
                _ispfeed_thread.Start();
            }

            return 1;
        }

        /// <summary>
        /// Repeats only the device setup and keeps the threads and queue. It sends through the
        /// _pageshare and the size stored by ispfeed_create, so that call must come first.
        /// </summary>
        public Int32 ispfeed_reconnect(int width, int height, PageViewModels pageViewModels)
        {
            if (pageViewModels.CheckDriverValid("fx3feed") == 0)
            {
                return 0;
            }

            UInt32 _bpp = (_convert_number > 8) ? (UInt32)16 : (UInt32)8;
            bool isResult;

            SetI2CFreq(400);

            isResult = SendControlVenderCommand_Set_Image((UInt32)_width, (UInt32)_height, _bpp, _fx3pxclk);
            Thread.Sleep(100);
            if (!isResult)
                _vm_message_handler.Invoke(16, null, null);

            return 1;
        }

        public void startConvert(List<String> allpath)
        {
            lock (_queue_lock)
            {
            // The new list and index replace the old ones under the lock, so the convert thread
            // never sees a new list with an old index.
            _fullpath = allpath;
            _path_index = 0;

            if (formatConvertedBitmaps != null)
                if (formatConvertedBitmaps.Count > 0)
                    formatConvertedBitmaps.Clear();

            // Starts or resumes decoding from the first path.
            _ispfeed_convert_event.Set();
            }
        }

        /// <summary>
        /// changepictype only reads the head, so this call moves the feed to the next image and
        /// frees a slot for the convert thread.
        /// </summary>
        public void remove_queuebmp()
        {
            lock (_queue_lock)
            {
            if (formatConvertedBitmaps != null)
                if (formatConvertedBitmaps.Count > 0)
                    formatConvertedBitmaps.RemoveAt(0);
            }
        }

        public void clr_queuebmp()
        {
            lock (_queue_lock)
            {
            // Reset under the same lock that the convert thread holds when it rechecks the event,
            // so a bitmap decoded meanwhile is discarded rather than put into the emptied queue.
            _ispfeed_convert_event.Reset();
            if (formatConvertedBitmaps != null)
                if (formatConvertedBitmaps.Count > 0)
                    formatConvertedBitmaps.Clear();
            }

        }

        public void change_ispfilepath(String path)
        {
            isp_filepath = path;
        }

        public void setprocess()
        {
            _ispfeed_event.Set();
        }

        /// <summary>
        /// Sends width, height, bpp and clock as 16-bit little-endian values; only the low 16 bits
        /// of each go out. For example, width 320 (0x0140) becomes bytes 0x40, 0x01.
        /// </summary>
        public bool SendControlVenderCommand_Set_Image(UInt32 width, UInt32 height, UInt32 bpp, UInt32 pclk_khz)
        {
            bool result;
            byte[] res = new byte[8];
            res[0] = (byte)(width & 0xFF);
            res[1] = (byte)((width & 0xFF00) >> 8);
            res[2] = (byte)(height & 0xFF);
            res[3] = (byte)((height & 0xFF00) >> 8);
            res[4] = (byte)(bpp & 0xFF);
            res[5] = (byte)((bpp & 0xFF00) >> 8);
            res[6] = (byte)(pclk_khz & 0xFF);
            res[7] = (byte)((pclk_khz & 0xFF00) >> 8);

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0x30;
            v_para.ui32Index = 0x00;
            v_para.ui32Value = 0x00;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = (UInt32)res.Length;

            result = _pageshare.FeedSendVendorCommand(v_para);
            return result;
        }

        /// <summary>
        /// Sends two 32-bit little-endian sizes in an 8-byte payload, with the bus width in bytes
        /// carried in the request index.
        /// </summary>
        public bool SetATPGsize(UInt32 imgLineSize, UInt32 imgSize, UInt32 bus_width_bytes)
        {
            bool result;
            byte[] res = new byte[8];
            res[0] = (byte)(imgLineSize & 0xFF);
            res[1] = (byte)((imgLineSize & 0xFF00) >> 8);
            res[2] = (byte)((imgLineSize & 0xFF0000) >> 16);
            res[3] = (byte)((imgLineSize & 0xFF000000) >> 24);
            res[4] = (byte)(imgSize & 0xFF);
            res[5] = (byte)((imgSize & 0xFF00) >> 8);
            res[6] = (byte)((imgSize & 0xFF0000) >> 16);
            res[7] = (byte)((imgSize & 0xFF000000) >> 24);

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0x40;
            v_para.ui32Index = bus_width_bytes;
            v_para.ui32Value = 0x00;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = (UInt32)res.Length;

            result = _pageshare.FeedSendVendorCommand(v_para);
            return result;
        }


        /// <summary>
        /// Sends the one strength byte as the data stage of request 0xFE.
        /// </summary>
        public bool SetGPIFDrivingStrength(Byte strength)
        {
            bool result;
            byte[] res = new byte[1];
            res[0] = strength;

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0xFE;
            v_para.ui32Index = 0x0;
            v_para.ui32Value = 0x00;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = 0x01;
            result = _pageshare.FeedSendVendorCommand(v_para);
            return result;
        }

        /// <summary>
        /// The frequency travels in the request value; the single zero byte only supplies a data
        /// stage.
        /// </summary>
        public bool SetI2CFreq(UInt32 freq_khz)
        {
            bool result;
            byte[] res = new byte[1];

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0x22;
            v_para.ui32Index = 0;
            v_para.ui32Value = freq_khz;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = (UInt32)res.Length;
            result = _pageshare.FeedSendVendorCommand(v_para);
            return result;
        }

        /// <summary>
        /// Uses the same request as the four-argument overload with a 6-byte payload that has no
        /// clock field.
        /// </summary>
        public bool SendControlVenderCommand_Set_Image(UInt32 width, UInt32 height, UInt32 bpp)
        {
            bool result;
            byte[] res = new byte[6];
            res[0] = (byte)(width & 0xFF);
            res[1] = (byte)((width & 0xFF00) >> 8);
            res[2] = (byte)(height & 0xFF);
            res[3] = (byte)((height & 0xFF00) >> 8);
            res[4] = (byte)(bpp & 0xFF);
            res[5] = (byte)((bpp & 0xFF00) >> 8);



            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0x30;
            v_para.ui32Index = 0x00;
            v_para.ui32Value = 0x00;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = 6;

            result = _pageshare.FeedSendVendorCommand(v_para);
            return result;
        }

        /// <summary>
        /// The pin number goes in the index; only the first two of the three buffer bytes
        /// (direction, default value) are sent.
        /// </summary>
        public void SendControlVenderCommand_GPIO_Config(Byte gpionum, Byte ioDir, Byte defaultValue)
        {
            bool result;
            byte[] res = new byte[3];

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x00;
            v_para.ui32Request = 0x73;
            v_para.ui32Index = (UInt32)gpionum;
            v_para.ui32Value = 0x0;
            v_para.pDataBuffer = res;
            res[0] = ioDir;
            res[1] = defaultValue;
            v_para.ui32DataLength = 2;
            result = _pageshare.FeedSendVendorCommand(v_para);
        }

        /// <summary>
        /// Fixed request with direction 0x01 and value 0x0300; the one-byte buffer is passed as the
        /// data stage.
        /// </summary>
        public void SendControlVenderCommand_USB_Speed(Byte gpionum, Byte ioDir, Byte defaultValue)
        {
            bool result;
            byte[] res = new byte[1];

            SVendorRequestParameters_cs v_para;
            v_para.ui32TransferDirection = 0x01;
            v_para.ui32Request = 0x91;
            v_para.ui32Index = 0x0000;
            v_para.ui32Value = 0x0300;
            v_para.pDataBuffer = res;
            v_para.ui32DataLength = 1;
            result = _pageshare.FeedSendVendorCommand(v_para);
            result = true;
        }

        /// <summary>
        /// Runs for the object's lifetime and fills the queue while the convert event is signaled.
        /// </summary>
        void ispfeed_convert_loop()
        {
            while (true)
            {
                _ispfeed_convert_event.WaitOne();

                // When the queue is full, the event is still set, so the loop returns, passes
                // WaitOne and polls again until remove_queuebmp frees a slot.
                if (formatConvertedBitmaps.Count < _convert_number)
                {
                    BitmapImage bitmapImage;

                    try
                    {
                        // If the load fails, an empty entry keeps the queue in step with the paths
                        // and the next path is tried on the next pass.
                        bitmapImage = new BitmapImage(new Uri(_fullpath[_path_index], UriKind.Absolute));
                    }
                    catch
                    {
                        lock (_queue_lock)
                        {
                            // WaitOne(0) tests the event without blocking; false means
                            // clr_queuebmp reset it, so nothing is added.
                            if (!_ispfeed_convert_event.WaitOne(0))
                                continue;
                            if (_path_index < _fullpath.Count)
                            {
                                formatConvertedBitmaps.Add(null);
                                _path_index++;
                            }
                            // Ends the run once every path is consumed, so the loop blocks until
                            // the next startConvert.
                            if (_path_index >= _fullpath.Count)
                                _ispfeed_convert_event.Reset();
                        }
                        continue;
                    }

                    FormatConvertedBitmap formatedBitmapSource = new FormatConvertedBitmap();
                    formatedBitmapSource.BeginInit();
                    formatedBitmapSource.Source = bitmapImage;

                    if (bayer_pattern_out)
                        formatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr24;
                    else
                        formatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr565;
                    formatedBitmapSource.EndInit();
                    // Freezing lets the feed thread read pixels from a bitmap this thread created.
                    formatedBitmapSource.Freeze();

                    lock (_queue_lock)
                    {
                        // The event is rechecked after decoding because clr_queuebmp may have
                        // emptied the queue in the meantime.
                        if (!_ispfeed_convert_event.WaitOne(0))
                            continue;

                        formatConvertedBitmaps.Add(formatedBitmapSource);

                        _path_index++;
                        if (_path_index == _fullpath.Count)
                            _ispfeed_convert_event.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Prepares and sends one frame per wake-up. A failure reports a code and waits for the
        /// next setprocess, and the loop never exits on its own.
        /// </summary>
        void ispfeed_loop()
        {
            int result;
            byte[] image_data = new byte[1];
            byte[] errSorce = new byte[1];
            byte[] act_buffer;
            int _bpp = 0;

            while (true)
            {
                _ispfeed_event.WaitOne();

                try
                {
                    // image_data is replaced by changepictype on every frame, so its starting size
                    // does not matter.
                    result = changepictype(isp_filepath, ref image_data, ref _bpp);

                    if (result < 0)
                    {
                        errSorce[0] = 1;
                        _vm_message_handler.Invoke(14, errSorce, null);
                        continue;
                    }
                }
                catch
                {
                    errSorce[0] = 2;
                    _vm_message_handler.Invoke(14, errSorce, null);
                    continue;
                }

                int failure;
                failure = 0;

                // Bytes per line at 2 bytes per pixel, the 10-bit output size.
                int shift = _width * 2;
                // Whole lines that fit in one 16 KB slot; _width must be at most 8192, or this is
                // zero and the next line divides by zero.
                int dma_t = 0x4000 / shift;
                // At 320x240: shift 640, dma_t 25, and 240 % 25 = 15 leftover lines, so res is
                // 9600 bytes; the second term adds nothing for non-overflowing sizes.
                int res = (_height % dma_t * shift) + (shift * _height % shift);
                // The buffer spans each full slot plus the short last one; at 320x240 that is 9 *
                // 16384 + 9600 = 157056.
                int dmacount = (_height / dma_t * 0x4000) + res;
                int blockcopy_size = shift * dma_t;
                int dma_ct = _height / dma_t;

                // At 320x240 this gives 10 slots, the last one partial.
                if ( res > 0)
                    dma_ct++;

                // Pads a smaller image with zeros so that BlockCopy never reads past its end; data
                // beyond _height lines is not sent.
                if (image_data.Length < _height * shift)
                    Array.Resize(ref image_data, _height * shift);

                act_buffer = new byte[dmacount];

                // Each slot starts on a 16 KB boundary and holds whole lines only; at 320x240 each
                // full slot carries 16000 bytes and leaves 384 zero bytes.
                for (int l = 0; l < dma_ct; l++)
                {
                    if (l == dma_ct-1 && res > 0)
                        System.Buffer.BlockCopy(image_data, l * blockcopy_size, act_buffer, l*0x4000 , res);
                    else
                        System.Buffer.BlockCopy(image_data, l * blockcopy_size, act_buffer, l * 0x4000, blockcopy_size);
                }

                if (!_pageshare.FeedBulkout(act_buffer))
                {
                    Thread.Sleep(_convert_number);
                    failure = 1;
                }

                if (failure == 1)
                {
                    _vm_message_handler.Invoke(15, null, null);
                }
            }
        }

        /// <summary>
        /// Keeps one byte per pixel: blue on even rows and even columns, red on odd rows and odd
        /// columns, green elsewhere. Indexing by count * 3 assumes unpadded rows, which is the
        /// stride changepictype uses.
        /// </summary>
        byte[] convertBGR24toRawBG_GR(byte[] bgr, int width, int height)
        {
            byte[] tmp = new byte[bgr.Length / 3];
            int count = 0;
            for (int k = 0; k < height; k++)
            {
                for (int l = 0; l < width; l++)
                {
                    if (l % 2 == 0 && k % 2 == 0)
                        tmp[count] = bgr[count * 3];         //b
                    else if (l % 2 == 1 && k % 2 == 0)
                        tmp[count] = bgr[count * 3 + 1];     //g
                    else if (l % 2 == 0 && k % 2 == 1)
                        tmp[count] = bgr[count * 3 + 1];     //g
                    else
                        tmp[count] = bgr[count * 3 + 2];     //r
                    count++;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Picks the same Bayer channel as the 8-bit form and writes each sample as two
        /// little-endian bytes, so the output is width * height * 2 bytes.
        /// </summary>
        byte[] convertBGR24toRawBG_GR_10bits(byte[] bgr, int width, int height)
        {
            byte[] tmp = new byte[bgr.Length*2/3];
            uint count = 0;
            for (int k = 0; k < height; k++)
            {
                for (int l = 0; l < width; l++)
                {
                    UInt32 val;
                    if (l % 2 == 0 && k % 2 == 0)
                        val =  (UInt32)bgr[count * 3];         //b
                    else if (l % 2 == 1 && k % 2 == 0)
                        val = (UInt32)bgr[count * 3 + 1];     //g
                    else if (l % 2 == 0 && k % 2 == 1)
                        val = (UInt32)bgr[count * 3 + 1];     //g
                    else
                        val = (UInt32)bgr[count * 3 + 2];     //r


                    // Scales 0..255 to 0..1020; for example, 255 becomes 0x3FC, sent as 0xFC then
                    // 0x03.
                    val = val << 2;

                    tmp[count*2] = (byte)val;
                    tmp[count*2+1] = (byte)(val >> 8);
                    count++;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Returns 0 with image_data filled, or -1 when the fallback file can't be opened; other
        /// errors are thrown to ispfeed_loop.
        /// </summary>
        int changepictype(String filePath, ref byte[] image_data, ref int _bpp)
        {
            int convert = -1;
            int height;
            int width;
            int bitpixel;
            int stride;

            FormatConvertedBitmap head = null;
            lock (_queue_lock)
            {
                // Only reads the head without removing it, so the same image is resent on each
                // setprocess until remove_queuebmp.
                if (formatConvertedBitmaps.Count > 0)
                    head = formatConvertedBitmaps[0];
            }

            if (head == null)
            {
                BitmapImage bitmapImage;

                try
                {
                    bitmapImage = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                }
                catch
                {
                    return convert;
                }

                newFormatedBitmapSource = new FormatConvertedBitmap();
                newFormatedBitmapSource.BeginInit();
                newFormatedBitmapSource.Source = bitmapImage;
                if (bayer_pattern_out)
                    newFormatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr24;
                else
                    newFormatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr565;
                newFormatedBitmapSource.EndInit();
                newFormatedBitmapSource.Freeze();
            }
            else
            {
                newFormatedBitmapSource = head;
            }
            height = newFormatedBitmapSource.PixelHeight;
            width = newFormatedBitmapSource.PixelWidth;
            bitpixel = newFormatedBitmapSource.Format.BitsPerPixel;
            // Computed without row padding so the Bayer converters can index pixels as count * 3.
            stride = width * ((bitpixel + 7) / 8);

            if (bayer_pattern_out)
            {
                byte[] pixel_data = new byte[height * stride];
                newFormatedBitmapSource.CopyPixels(pixel_data, stride, 0);
                if (!bayer_pattern_10bits)
                {
                    image_data = convertBGR24toRawBG_GR(pixel_data, width, height);
                    _bpp = 8;
                }
                else
                {
                    image_data = convertBGR24toRawBG_GR_10bits(pixel_data, width, height);
                    _bpp = 10;
                }
            }
            else
            {
                image_data = new byte[height * stride];
                newFormatedBitmapSource.CopyPixels(image_data, stride, 0);
                // In this path the bpp comes from the decoded format, which is 16 for Bgr565.
                _bpp = bitpixel;
            }

            convert = 0;

            return convert;
        }

        public FX3FeedProcess()
        {
        }

        /// <summary>
        /// Thread.Abort is repeated until the thread is no longer alive. The events keep their
        /// values, so a later ispfeed_create does not start new threads.
        /// </summary>
        public void Abort_thread()
        {
            if (_ispfeed_thread != null)
            {
                _ispfeed_thread.Abort();
                while (_ispfeed_thread.IsAlive == true)
                {
                    _ispfeed_thread.Abort();
                }

                _ispfeed_thread = null;
            }

            if (_ispfeed_bitmapcovertThread != null)
            {
                _ispfeed_bitmapcovertThread.Abort();
                while (_ispfeed_bitmapcovertThread.IsAlive == true)
                {
                    _ispfeed_bitmapcovertThread.Abort();
                }

                _ispfeed_bitmapcovertThread = null;
            }
        }
    }
}
