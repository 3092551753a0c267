/*
 * Moves camera frames through a three-stage pipeline of bounded queues, with each stage on its own
 * thread or timer. A receiver thread, gated by a manual-reset event, reads raw frames from the
 * shared view-model into _ConvertQueue. A converter thread polls that queue, turns each frame into
 * a 3-byte-per-pixel buffer and puts it in _ReceiveQueue. A 10 ms timer stamps those buffers with
 * the current ticks, moves them into _TransceiverQueue and notifies the view-model. After each
 * enqueue a queue is trimmed to _MaxQueueCount by dropping the oldest items, so consumers see only
 * the newest frames, and AbortThread stops the timer and both threads and empties the queues.
 */
using System;
using System.Threading;
using Verification.ViewModels;
using Verification.Common;
using System.Collections.Concurrent;
using System.Timers;

namespace Verification.Model
{
    /// <summary>
    /// A converted frame paired with the DateTime ticks at which the display timer moved it into
    /// _TransceiverQueue.
    /// </summary>
    public class ParallelTimeDomain
    {
        public byte[] _bytearray;
        public long ticks;
    }

    class ParallelProcess
    {
        private ConcurrentQueue<ParallelTimeDomain> _TransceiverQueue = null;
        private ConcurrentQueue<byte[]> _ConvertQueue = null;
        private ConcurrentQueue<byte[]> _ReceiveQueue = null;
        private Thread _receiver_thread = null;
        private Thread _convert_thread = null;
        private PageViewModels _share = null;
        private const int IMAGE_TYPE_BAYER = 0;
        private const int IMAGE_TYPE_YUV = 2;
        private ManualResetEvent _eventwait = null;
        private int _abort_flag = 0;
        private uint _imagelen = 0;
        private uint _current_image_data_len;
        private uint _maximum_image_data_len;
        private uint _transfer_image_data_len;
        private int _disable_parallel_message_flag = 0;
        /// <summary>
        /// Cap for each of the three queues: after an enqueue, items are dropped from the head
        /// until the count is at most 2.
        /// </summary>
        private int _MaxQueueCount = 2;
        private PixelProcess m_pixelProcess;
        private System.Timers.Timer _displaytimer;
        public event _message_handler _vm_message_handler;
        /// <summary>
        /// _imagelen is the frame size fixed here, and _current_image_data_len starts equal to it;
        /// a later setimagelen makes them differ and switches the timer's message type from 0 to
        /// 21. Each raw read uses a buffer of 1920*1080*2 = 4,147,200 bytes whatever the frame
        /// size, and each converted buffer is width*height*3 bytes.
        /// </summary>
        public ParallelProcess(PageViewModels pageshare, int width,int height,int bits)
        {
            _imagelen = (uint)(width * height * bits);
            _current_image_data_len = _imagelen;
            _maximum_image_data_len = 1920 * 1080 * 2;
            _transfer_image_data_len = (uint)(width * height * 3);
            
            _share = pageshare;
            m_pixelProcess = new PixelProcess(width,height);
            _TransceiverQueue = new ConcurrentQueue<ParallelTimeDomain>();
            _ReceiveQueue = new ConcurrentQueue<byte[]>();
            _ConvertQueue = new ConcurrentQueue<byte[]>();
            _eventwait = new ManualResetEvent(false);
            _receiver_thread = new Thread(_receive_process);
            _receiver_thread.Name = "para_receiver " + _receiver_thread.ManagedThreadId.ToString();
            // Both worker threads start here and run until AbortThread; the receiver stays blocked
            // until event_set(1) is called.
            _receiver_thread.Start();

            _convert_thread = new Thread(_convert_func);
            _convert_thread.Name = "para_convert" + _convert_thread.ManagedThreadId.ToString();
            _convert_thread.Start();

            // The timer fires every 10 ms and repeats because AutoReset is true.
            _displaytimer = new System.Timers.Timer(10);
            _displaytimer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _displaytimer.AutoReset = true;
            _displaytimer.Enabled = true;
        }
        /// <summary>
        /// Once set, the flag stays 1: frames keep flowing into _TransceiverQueue, but no type 0 or
        /// 21 messages are raised.
        /// </summary>
        public void _func_disable_parallelmessage()
        {
            _disable_parallel_message_flag = 1;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            byte[] byte_array;
            // At most one buffer is taken per tick.
            if (_ReceiveQueue.TryDequeue(out byte_array))
            {
                ParallelTimeDomain item = new ParallelTimeDomain();
                item._bytearray = byte_array;
                item.ticks = DateTime.Now.Ticks;
                _TransceiverQueue.Enqueue(item);
                while (_TransceiverQueue.Count > _MaxQueueCount)
                {
                    ParallelTimeDomain temp;
                    _TransceiverQueue.TryDequeue(out temp);
                }
                if (_disable_parallel_message_flag == 0)
                {
                    // Message 0 marks a frame of the constructed size and 21 one read after
                    // setimagelen changed the length; both carry the converted buffer.
                    if(_current_image_data_len == _imagelen)
                        _vm_message_handler(0, byte_array, null);
                    else
                        _vm_message_handler(21, byte_array, null); 

                }


                item = null;
                byte_array = null;
            }
        }
        /// <summary>
        /// Integer division drops partial bytes: 640x480 at 16 bpp gives 614,400, while 12 bpp
        /// counts as 1 byte per pixel. The new length applies from the receiver's next read.
        /// </summary>
        public void setimagelen(uint width, uint height,uint bpp)
        {
            _current_image_data_len = width * height * (bpp/8);
        }
        private void _receive_process()
        {
            while (true)
            {
                // Because the event is manual-reset, the loop keeps reading while it is set and
                // blocks here only after event_set(0).
                _eventwait.WaitOne();
                if (_abort_flag == 1) return;
                if (_share == null)
                {
                    continue;
                }
                int _flag;
                byte[] imagebyte = new byte[_maximum_image_data_len];

                // A nonzero result means no frame was read; the thread sleeps 1 ms and retries
                // with a fresh buffer.
                _flag = _share.ShareReadImage(imagebyte, _current_image_data_len);
                if (_flag != 0)
                {
                    Thread.Sleep(1);
                    imagebyte = null;
                    continue;
                }
                // Message 2 is raised for each successful read, before the frame is queued.
                _vm_message_handler(2, null, null);
                _ConvertQueue.Enqueue(imagebyte);
                while (_ConvertQueue.Count > _MaxQueueCount)
                {
                    byte[] convertdata;
                    _ConvertQueue.TryDequeue(out convertdata);
                }
                imagebyte = null;
            }
        }
        public void event_set(int flag)
        {
            if (flag != 0)
                _eventwait.Set();
            else
                _eventwait.Reset();
        }

        private void _convert_func()
        {

            // This loop never blocks: when _ConvertQueue is empty it tries again at once, and it
            // checks _abort_flag on every pass.
            while (true)
            {
                if (_abort_flag == 1) return;
                byte[] array;
                if (_ConvertQueue.TryDequeue(out array))
                {
                    byte[] _colorrefinedarray = new byte[_transfer_image_data_len];

                    // The image type is asked of the driver for each frame, so a change applies
                    // from the next frame converted.
                    TranslateColorSpace(array, _colorrefinedarray, _share.GetDriverImageInterPret());
                    _ReceiveQueue.Enqueue(_colorrefinedarray);
                    while (_ReceiveQueue.Count > _MaxQueueCount)
                    {
                        byte[] convertdata;
                        _ReceiveQueue.TryDequeue(out convertdata);
                    }
                    _colorrefinedarray = null;
                    array = null;
                }
            }
        }
        
        /// <summary>
        /// Returns 0 with the oldest timestamped frame, or 1 with result set to null when the queue
        /// is empty.
        /// </summary>
        public int _TransceiverTryDequeue(out ParallelTimeDomain result)
        {
            int _flag = 1;
            if (_TransceiverQueue.TryDequeue(out result))
            {
                _flag = 0;
            }
            else
            {
                result = null;
            }
            return _flag;
        }

        /// <summary>
        /// Both arrays are pinned with fixed so PixelProcess can work through raw pointers; the
        /// output array is expected to hold width*height*3 bytes.
        /// </summary>
        public unsafe byte[] TranslateColorSpace(byte[] InputImageData, byte[] OutputImageData, int image_type)
        {
            //translate pixel inside data to output data
            switch (image_type)
            {
                case IMAGE_TYPE_BAYER:
                    fixed (byte* pdat = &InputImageData[0])
                    {
                        fixed (byte* pDst = &OutputImageData[0])
                        {

                            m_pixelProcess.BG_GR_8Bits_To_BGR_24Bits_3Lines(pdat, pDst);
                        }
                    }
                    break;
                case IMAGE_TYPE_YUV:
                    fixed (byte* pdat = &InputImageData[0])
                    {
                        fixed (byte* pDst = &OutputImageData[0])
                        {
                            m_pixelProcess.CbY_CrY_8Bits_To_BGR_24Bits(pdat, pDst);
                        }
                    }
                    break;
                // Any other type is treated as one byte per pixel: each input byte is copied into
                // all three output channels for OutputImageData.Length/3 pixels, for example
                // 307,200 pixels for a 921,600-byte output.
                default:
                    for (int i = 0; i < OutputImageData.Length / 3; i++)
                    {
                        OutputImageData[i * 3] = InputImageData[i];
                        OutputImageData[i * 3 + 1] = InputImageData[i];
                        OutputImageData[i * 3 + 2] = InputImageData[i];
                    }
                    break;
            }
            return OutputImageData;
        }
        /// <summary>
        /// Repeats Abort until the thread reports it is no longer alive, so the caller goes on only
        /// after the thread has ended.
        /// </summary>
        private void _thread_end_api(Thread thread)
        {
            if (thread != null)
            {
                thread.Abort();
                while (true)
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                    }
                    else
                    {
                        break;
                    }
                }
                thread = null;
            }
        }
        /// <summary>
        /// _abort_flag is set first so either thread that checks it returns on its own; the timer
        /// is closed before the queues are emptied and set to null.
        /// </summary>
        public void AbortThread()
        {
            _abort_flag = 1;

            if (_displaytimer != null)
                _displaytimer.Close();
            _displaytimer = null;
            _thread_end_api(_convert_thread);
            _thread_end_api(_receiver_thread);
            
            
            m_pixelProcess = null;
            ParallelTimeDomain _bytevalue;
            while (_TransceiverQueue.Count > 0)
                _TransceiverQueue.TryDequeue(out _bytevalue);
            _TransceiverQueue = null;

            byte[] _displayvalue;
            while (_ReceiveQueue.Count > 0)
                _ReceiveQueue.TryDequeue(out _displayvalue);
            _ReceiveQueue = null;

            while (_ConvertQueue.Count > 0)
                _ConvertQueue.TryDequeue(out _displayvalue);
            _ConvertQueue = null;
        }
        /// <summary>
        /// Takes a type code, a byte buffer and an optional drawing payload; this class always
        /// passes null for the last argument.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);
    }
}
