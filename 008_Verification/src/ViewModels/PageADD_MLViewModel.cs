/*
 * Drives an object-detection display page: a ModelControl started from the ADD_ML script posts
 * typed messages to vm_message. That handler paints full frames into one bitmap, draws detection
 * rectangles into an overlay bitmap, crops up to ten objects into 96x96 slots and appends each
 * report to a text log. Type 0 frames are also copied into parallelbk, so a later type 11 report
 * crops from the most recent frame. Counters bumped by types 2 and 4 are sampled and reset by a
 * one-second timer that publishes frame and report rates. Bitmap updates are queued to the WPF
 * dispatcher, and Close tears down the model thread, timer and buffers, nulling _api so that
 * queued work then does nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

using TheRFramework.Utilities;
using Verification.Common;
using Verification.Model;
using Verification.View;

namespace Verification.ViewModels
{
    /// <summary>
    /// Most fields are set up only when the constructor finds the script file; otherwise only
    /// FrameCount is set.
    /// </summary>
    class PageADD_MLViewModel : BaseViewModel
    {
        /// <summary>
        /// Full-resolution Bgr24 frame bitmap at the driver size, repainted from each type 0 frame
        /// and exposed through Parallel.
        /// </summary>
        public WriteableBitmap wb_parallel;
        public WriteableBitmap wb_rectimage;
        /// <summary>
        /// Ten 96x96 crop bitmaps indexed directly by object id, so an id of 10 or more has no
        /// slot.
        /// </summary>
        public WriteableBitmap[] wb_parallel_a;

        private PageViewModels _pageshare;
        private ModelControl modelControl;
        /// <summary>
        /// One-second auto-reset timer driving _Update_FPS_RPS; System.Timers raises Elapsed on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer t;

        /// <summary>
        /// Copy of the last frame (width*height*3 bytes, Bgr24) that type 11 reports crop object
        /// images from; 320x240 gives 230400 bytes.
        /// </summary>
        private byte[] parallelbk;
        /// <summary>
        /// Holds 96*96*3 = 27648 bytes and is never written after allocation, so it stays zero and
        /// blanks each crop slot.
        /// </summary>
        private byte[] parallelbk2;

        /// <summary>
        /// _ori_* is the driver frame size, and _show_* is the layout size before the user scaling
        /// is applied.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;

        private int _show_width = 320;
        private int _show_height = 240;

        private ImageSource _rectImage;
        private ImageSource _parallel;
        private ImageSource[] _parallel_a;
        private string _messagestring;

        CommonDrawFunc _api = new CommonDrawFunc();
        private string _framecount;
        private int _imagewidth;
        private int _imageheight;

        /// <summary>
        /// Last ImageScalingResult applied to ImageWidth and ImageHeight, compared on each frame so
        /// the sizes are recomputed only when it changes.
        /// </summary>
        private double _scaling = 1;

        /// <summary>
        /// Counts of frame (type 2) and report (type 4) messages since the last timer run;
        /// oldelapsedTicks holds the tick time of the previous run and is zero before the first.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        /// <summary>
        /// Number of timer runs, shown as TimeElaps.
        /// </summary>
        private uint _time_elaps = 0;
        private long oldelapsedTicks = 0;

        /// <summary>
        /// Optional second party: it posts its own messages into vm_message and receives every
        /// message type except 18 and 19.
        /// </summary>
        private FeedImage _ispFeed = null;

        private bool _IsHWcalc = true;

        /// <summary>
        /// Log flags from the two checkboxes (2 for messages, 8 for parallel), ORed into every
        /// Log_En call.
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        private bool _MessageBox_ParallelEn = false;
        /// <summary>
        /// Sizes the bitmaps from the driver, starts the model script and the timer, and subscribes
        /// to the feed; if the script file is absent, it sets FrameCount to the error text and
        /// returns before creating anything else.
        /// </summary>
        public PageADD_MLViewModel(PageViewModels pageshare, UIlayerDef uIlayerDef, FeedImage aIspFeed)
        {
            string asc = "Asc//1_Enter_ADDML.asc";
            uint logValue = 0;
            if (!System.IO.File.Exists(asc))
            {
                FrameCount = "Faile to Load " + asc;
                return;
            }
            _pageshare = pageshare;
            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();

            //Drawing 320x240 , more than that will big time on algo, some system will crash
            if (_ori_width <= 320)
            {
                // Integer division: a 160x120 driver gives step 2 and a 320x240 display, while a
                // driver 200 wide gives step 1 and stays 200 wide.
                int step = 320 / _ori_width;
                _show_width = step * _ori_width;
                _show_height = step * _ori_height;

            }
            else
            {
                // _ori_width / 320 is integer division done before the float conversion, so
                // 640x480 gives step 2 and 320x240, and a driver 800 wide also gives step 2 and
                // 400 wide.
                float step = (_ori_width / 320);
                _show_width = (int)(_ori_width / step);
                _show_height = (int)(_ori_height / step);
            }
            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);

            ImageHeight = _show_height;
            ImageWidth = _show_width;

            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);
            // Ten blank 96x96 crop slots: each report clears them with fillparalleldraw, and
            // fillcroped_rect replaces a slot through ref with its object's crop.
            _parallel_a = new ImageSource[10];
            wb_parallel_a = new WriteableBitmap[10];
            for (int i = 0; i < _parallel_a.Length; i++)
            {
                wb_parallel_a[i] = new WriteableBitmap(96, 96, 96, 96, PixelFormats.Bgr24, null);
                Parallel_A[i] = wb_parallel_a[i];
            }

            Parallel = wb_parallel;

            // Bgra32 gives the rectangle layer an alpha channel, unlike the Bgr24 frame bitmap;
            // fillrectdraw_withId redraws it from each report.
            wb_rectimage = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgra32, null);


            // Option bits for ModelControl: 4 when DisplayCurrentNotifyMethod is true, then 8
            // replaces that if the fx3feed driver is valid, and 16 is always added; for example,
            // notify on and no fx3feed gives 20, passed on as 23 after ORing with 3.
            if (_pageshare.DisplayCurrentNotifyMethod())
                logValue |= 4;
            if (_pageshare.CheckDriverValid("fx3feed") == 1)
                logValue = 8;
            logValue |= 16;
            
            modelControl = new ModelControl(_pageshare, 3 | logValue);
            // Every ModelControl message arrives through vm_message.
            modelControl._vm_message_handler += new ModelControl._message_handler(vm_message);

            // The register read-modify-write runs under the shared lock; _IsHWcalc is set on the
            // field so the IsHWcalc setter, which would lock and switch mode again, does not run.
            _pageshare.ShareGetLock();
            changeHWcalc(208); _IsHWcalc = true;
            _pageshare.ShareReleaseLock();
            modelControl.modeswitch(asc);

            // The 1000 ms period matches the per-second display in _Update_FPS_RPS, which still
            // divides by the measured elapsed time.
            t = new System.Timers.Timer(1000.0f);
            t.Elapsed += _Update_FPS_RPS;
            t.AutoReset = true;
            t.Enabled = true;

            parallelbk = new byte[_ori_width * _ori_height * 3];
            parallelbk2 = new byte[27648];

            _ispFeed = aIspFeed;
            // The feed's messages enter the same handler as the model's.
            if (_ispFeed != null) aIspFeed._vm_message_handler += new FeedImage._message_handler(vm_message);
        }
        /// <summary>
        /// Starts the "add_ml" log with the given flags plus the checkbox flags; for example, a
        /// type 18 request of 1 with the message checkbox on gives 1|2 = 3. It does nothing after
        /// Close.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag |= _log_value;
            if (modelControl != null) modelControl.log_start("add_ml", flag);
        }
        /// <summary>
        /// A new delegate with the same target and method compares equal, so the removal matches
        /// the earlier subscription. Setting _api to null makes any dispatcher callbacks still
        /// queued return at their first check instead of drawing into released bitmaps.
        /// </summary>
        public void Close()
        {
            if (_ispFeed != null) _ispFeed._vm_message_handler -= new FeedImage._message_handler(vm_message);
            if (modelControl != null) modelControl.AbortThread();
            if (t != null)  t.Close();
            t = null;
            modelControl = null;
            wb_parallel = null;
            wb_rectimage = null;
            wb_parallel_a = null;
            parallelbk = null;
            parallelbk2 = null;
            _ispFeed = null;
            _api = null;
        }
        /// <summary>
        /// Dispatches on the message type: 0 carries a frame in val, 11 a detection report in
        /// dataToDraw, 2 and 4 only bump counters, 18 and 19 adjust logging, and 23 carries a
        /// firmware exception record. Drawing is queued with BeginInvoke, so this method returns
        /// before the bitmaps change.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case 11:
                    // Only reports whose drawTypes has the bit with value 2 are drawn.
                    if ((dataToDraw.drawTypes & 2) != 0)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            string strmsg = "";
                            if (_api == null) return;
                            // Every slot is blanked first, so a slot whose object is absent from
                            // this report shows black rather than a stale crop.
                            for (int i = 0; i < 10; ++i)
                                _api.fillparalleldraw(96, 96, ref wb_parallel_a[i], parallelbk2);
                            // From the first object as large as the frame in either dimension
                            // onward, objects are neither listed nor cropped, though
                            // fillrectdraw_withId still receives the whole array.
                            for (int i = 0; i < dataToDraw.regDataArray.Count; ++i)
                            {
                                // safe condition, the maximum image size.
                                if ((dataToDraw.regDataArray[i].Width >= _ori_width) ||
                                    (dataToDraw.regDataArray[i].Height >= _ori_height))
                                    break;

                                strmsg += string.Format("idx={0,-3} Id {1,-6} X {2,-6}  Y {3,-6}  W {4,-6} H {5,-6} C {6,-6} Conf {7}\n", 
                                    i.ToString(), dataToDraw.regDataArray[i].objid, dataToDraw.regDataArray[i].X, dataToDraw.regDataArray[i].Y,
                                    dataToDraw.regDataArray[i].Width, dataToDraw.regDataArray[i].Height, dataToDraw.regDataArray[i].classtype, dataToDraw.regDataArray[i].conf);
                                // Thickness is set on each listed entry before the rectangles are
                                // drawn below.
                                dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                                // Entries with id 10 or more, or with zero width or height, are
                                // listed but not cropped.
                                if (dataToDraw.regDataArray[i].objid < 10)
                                {
                                    if ((dataToDraw.regDataArray[i].Height != 0) && (dataToDraw.regDataArray[i].Width != 0))
                                    {
                                        Int32Rect imgOne = new Int32Rect((int)dataToDraw.regDataArray[i].X, (int)dataToDraw.regDataArray[i].Y,
                                            (int)dataToDraw.regDataArray[i].Width, (int)dataToDraw.regDataArray[i].Height);
                                        // Crops from parallelbk, the last full frame, using
                                        // _ori_width as the row length, and writes through ref
                                        // into the object's slot.
                                        _api.fillcroped_rect(imgOne, _ori_width, ref wb_parallel_a[(int)dataToDraw.regDataArray[i].objid], parallelbk);
                                    }
                                }
                            }
                            // The log text grows with each report; assigning it back through
                            // MessageString applies the 10000-character cap.
                            _messagestring += string.Format("{0} \nNum {1}\n{2}",
                                DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), strmsg);
                            _api.fillrectdraw_withId(_ori_width, _ori_height, ref wb_rectimage, dataToDraw.regDataArray);

                            RectImage = wb_rectimage;
                            MessageString = _messagestring;
                            var _tmpImg = wb_parallel_a;
                            Parallel_A = _tmpImg;
                        }));
                    }
                    break;
                case 0:
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_api == null) return;
                        // Paints the frame, then keeps a copy for cropping; Array.Copy reads
                        // parallelbk.Length bytes, so val must hold at least width*height*3 bytes
                        // or it throws.
                        _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);
                        Array.Copy(val, parallelbk, parallelbk.Length);
                        // Example: with a 320x240 display and ImageScalingResult 1.5, the image
                        // becomes 480x360 and ModifySize reads "480 x 360".
                        if (_scaling != _pageshare.ImageScalingResult)
                        {
                            ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                            ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);
                            _scaling = _pageshare.ImageScalingResult;
                            _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                        }

                        Parallel = wb_parallel;
                    }));
                    break;
                case 4:
                    // These counters are read and reset by the one-second timer.
                    _reportrate_number++;
                    break;
                case 2:
                    _framecount_number++;
                    break;
                case 18:
                    // Type 18 starts logging with the requested flags plus the checkbox flags.
                    uint lval = (uint)dataToDraw.logval;
                    Log_En(lval);
                    break;
                case 19:
                    modelControl.userprefix(1, dataToDraw.str);
                    break;
                case 23:
                    // The type 23 payload holds four little-endian 32-bit words in bytes 0 to 15
                    // and two version bytes at 16 and 17, so val needs at least 18 bytes; for
                    // example, bytes 78 56 34 12 give 0x12345678.
                    uint icdogevent = (uint)((val[0] << 0) + (val[1] << 8) + (val[2] << 16) + (val[3] << 24));
                    uint iraddecerror = (uint)((val[4] << 0) + (val[5] << 8) + (val[6] << 16) + (val[7] << 24));
                    uint ipc = (uint)((val[8] << 0) + (val[9] << 8) + (val[10] << 16) + (val[11] << 24));
                    uint ieva = (uint)((val[12] << 0) + (val[13] << 8) + (val[14] << 16) + (val[15] << 24));
                    // Each version byte prints as two digits, so 1 and 5 give v01_05.
                    string strVersion = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                    string strstack = "ostrap = 0x" + icdogevent.ToString("X8") + "\r\nitype   = 0x" + iraddecerror.ToString("X8") +
                        "\r\nipc      = 0x" + ipc.ToString("X8") + "\r\neva     = 0x" + ieva.ToString("X8") + "\r\n";
                    string strmessage = "ErrorMessage";
                    
                    // The dialog appears only when the misc setting _exception_show is exactly
                    // "y"; MessageBox.Show blocks the calling thread until it is dismissed.
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                        MessageBox.Show(strVersion + strstack, strmessage);
                    break;
            }
            // Every message except 18 and 19 is forwarded to the feed after local handling,
            // including types the switch above ignores.
            if (_ispFeed != null)
            {
                switch (type)
                {
                    case 18:
                    case 19:
                        break;
                    default:
                        _ispFeed.vm_message_receive(type, val, dataToDraw);
                        break;
                }
            }
        }
        /// <summary>
        /// The first run (oldelapsedTicks still 0) shows raw counts; later runs scale by the
        /// measured interval and round to a whole number. Example: 30 frames over 1050 ms give
        /// 30*10000/1050 = 285.7, then /10 = 28.57, rounded to 29 and shown as "29.0".
        /// </summary>
        public void _Update_FPS_RPS(Object source, System.Timers.ElapsedEventArgs e)
        {
            System.DateTime currentTime;
            currentTime = DateTime.Now;
            long elapsedTicks = currentTime.Ticks - oldelapsedTicks;
            System.TimeSpan _elapsedSpan = new System.TimeSpan(elapsedTicks);

            //update for 1sec timer
            double timeelaps = _elapsedSpan.TotalMilliseconds;
            //update time elaps count
            _time_elaps++;

            uint reportrate_num = _reportrate_number;
            uint framecount_num = _framecount_number;

            double reportrate = 0;
            double framecount = 0;

            // The counters are reset right after sampling, so the next interval counts from zero.
            _reportrate_number = 0;
            _framecount_number = 0;

            if (oldelapsedTicks == 0)
            {
                reportrate = reportrate_num / 1;
                framecount = framecount_num / 1;
            }
            else
            {
                // A zero interval is treated as 1000 ms so the division below has a nonzero
                // divisor.
                if (timeelaps == 0) timeelaps = 1000;
                reportrate = reportrate_num * 1000 * 10 / timeelaps;
                framecount = framecount_num * 1000 * 10 / timeelaps;

                reportrate = Math.Round(reportrate / 10);
                framecount = Math.Round(framecount / 10);
            }

            oldelapsedTicks = currentTime.Ticks;
            // Example text: "Frame Rate: 29.0 ,Report Rate: 15.0 ,TimeElaps :12".
            FrameCount = "Frame Rate: " + framecount.ToString("F1")
                        + " ,Report Rate: " + reportrate.ToString("F1")
                        + " ,TimeElaps :" + (_time_elaps.ToString());
        }
        public ImageSource RectImage
        {
            get
            {
                return _rectImage;
            }
            set
            {
                RaisePropertyChanged(ref _rectImage, value);
            }
        }
        public ImageSource Parallel
        {
            get
            {
                return _parallel;
            }
            set
            {
                RaisePropertyChanged(ref _parallel, value);
            }
        }
        public ImageSource[] Parallel_A
        {
            get
            {
                return _parallel_a;
            }
            set
            {
                RaisePropertyChanged(ref _parallel_a, value);
            }
        }
        /// <summary>
        /// Writes 0 to register 0x10, then clears every bit of register 0x77 that is not set in
        /// val: 208 (0xD0) keeps bits 7, 6 and 4, and 32 (0x20) keeps only bit 5. Bits are only
        /// kept or cleared here, never set, and both callers hold the shared lock.
        /// </summary>
        private void changeHWcalc(byte val)
        {
            uint temp = 0;
            _pageshare.ShareRegisterWrite(0x10, 0);
            temp = _pageshare.ShareRegisterRead(0x77);
            temp &= val;
            _pageshare.ShareRegisterWrite(0x77, (byte)temp);
        }
        /// <summary>
        /// Changing the value rewrites register 0x77 under the shared lock, which the finally block
        /// releases even if a register call throws, and then reruns the ADD_ML script through
        /// modeswitch.
        /// </summary>
        public bool IsHWcalc
        {
            get
            { return _IsHWcalc; }
            set
            {
                RaisePropertyChanged(ref _IsHWcalc, value);
                _pageshare.ShareGetLock();
                try
                {
                    if (IsHWcalc)
                    {
                        changeHWcalc(208);
                    }
                    else
                    {
                        changeHWcalc(32);
                    }
                }
                finally
                {
                    _pageshare.ShareReleaseLock();
                }
                modelControl.modeswitch("Asc//1_Enter_ADDML.asc");
            }
        }
        /// <summary>
        /// The setter publishes the value first; then, if the text is over 10000 characters, it
        /// empties only the field, so the next report starts a fresh log.
        /// </summary>
        public string MessageString
        {
            get { return _messagestring; }
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                if (_messagestring.Length > 10000) _messagestring = "";
            }
        }
        /// <summary>
        /// Toggles flag 2 in _log_value and restarts logging with the new flags.
        /// </summary>
        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                if (_MessageBox_MsgEn) _log_value |= 2u;
                else _log_value &= ~2u;
                Log_En(_log_value);
            }
        }
        /// <summary>
        /// Toggles flag 8 in _log_value and restarts logging with the new flags.
        /// </summary>
        public bool MessageBox_ParallelEn
        {
            get { return _MessageBox_ParallelEn; }
            set
            {
                RaisePropertyChanged(ref _MessageBox_ParallelEn, value);
                if (_MessageBox_ParallelEn) _log_value |= 8u;
                else _log_value &= ~8u;
                Log_En(_log_value);
            }
        }
        public string FrameCount
         {
            get
            {
                return _framecount;
            }
            set
            {
                RaisePropertyChanged(ref _framecount, value);
            }
        }
        /// <summary>
        /// Display width of the frame, set from _show_width at start and rescaled in the type 0
        /// handler.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                return _imagewidth;
            }
            set
            {
                RaisePropertyChanged(ref _imagewidth, value);
            }
        }
        public int ImageHeight
        {
            get
            {
                return _imageheight;
            }
            set
            {
                RaisePropertyChanged(ref _imageheight, value);
            }
        }
    }
}
