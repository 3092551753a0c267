/*
 * Runs the hardware-test page. The constructor picks an .asc script path, sizes the display
 * bitmaps from the driver resolution, and creates a ModelControl whose messages arrive in
 * vm_message. vm_message queues each drawing step through Dispatcher.BeginInvoke, so
 * CommonDrawFunc fills the WriteableBitmaps and updates bindings on the UI thread; it also counts
 * frame and report messages. A one-second timer turns those counts into the rates shown in
 * FrameCount. After a randomised number of parallel frames, vm_message runs a reset sequence that
 * loads further scripts under the shared lock. Close stops the thread and timer and nulls the
 * bitmaps and drawing helper, and every queued drawing callback checks the helper before drawing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TheRFramework.Utilities;
using Verification.Common;
using Verification.Model;

namespace Verification.ViewModels
{
    class PageHWtestViewModel : BaseViewModel
    {
        /* 模型與實作接合 */
        private PageViewModels _pageshare;
        /// <summary>
        /// One-second timer that drives _Update_FPS_RPS. Without a synchronizing object it raises
        /// Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer t;
        private ModelControl modelControl;

        /* Render 資料 */
        public WriteableBitmap wb_parallel;
        /// <summary>
        /// Never created in this class; the drawing helper receives it by ref for JPEG frames.
        /// </summary>
        public WriteableBitmap wb_JPEG;
        public WriteableBitmap wb_rectimage;
        public WriteableBitmap wb_parallel_special_frame;

        /// <summary>
        /// Number of reset sequences run so far, shown in ResetCountStr.
        /// </summary>
        private uint _resetcount;
        private ImageSource _parallel;
        private ImageSource _JPEG;
        private ImageSource _rectImage;
        private ImageSource _Parallel_Special;
        
        /* 檢視屬性 */
        private int _ori_width = 320, _ori_height = 240, _show_width = 320, _show_height = 240;

        private string _messagestring;
        private string _framecount;
        private string _resetcountstr;

        /// <summary>
        /// Drawing helper. Close sets it to null, and the queued UI callbacks treat that as their
        /// signal to stop.
        /// </summary>
        private CommonDrawFunc _api = new CommonDrawFunc();

        private int _imagewidth, _imageheight, _jpegwidth, _jpegheight, _imagewidth_special, _imageheight_special;
        private double _scaling = 1;


        /* IQS 統計資訊 */
        private uint _framecount_number = 0, _reportrate_number = 0, _time_elaps = 0;
        /// <summary>
        /// Tick count of the previous timer run; 0 marks the first run.
        /// </summary>
        private long oldelapsedTicks = 0;

        /* log */

        private string lognaming = "HWtest", Path = "";
        private int _special_frame_width = 80;
        private int _special_frame_height = 60;
        /// <summary>
        /// Parallel frames since the last reset, and the count that triggers the next one. The
        /// threshold starts at 150 and is redrawn in the range 75 to 164 after each reset.
        /// </summary>
        private int _accumelatecount = 0, _accumelatethd = 150;

        /* 2024.11.05 縮小顯示大小，只調整WriteableBitmap，且不應該影響其他功能。 */
        private int _scalewidth = 320, _scaleheight = 240;

        /// <summary>
        /// Log option bits: 0x2 comes from MessageBox_MsgEn and 0x8 from MessageBox_ParallelEn.
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;

        /* 2024.11.06 加入 Parallel焦點選項 */
        private bool _MessageBox_ParallelEn = false;

        private SolidColorBrush _Color_Motion = Brushes.Gray;
        private SolidColorBrush _Color_Detection = Brushes.Lime;

        private Visibility _frame_visibility = Visibility.Hidden;
        private Visibility _f5_component_visibility = Visibility.Hidden;
        private string _f50_component_str = "Motion Mode";
        private string _f51_component_str = "PD/FD Mode";
        public PageHWtestViewModel(PageViewModels pageshare, UIlayerDef uIlayerDef)
        {
            Path = "Asc//1_Enter_Detection.asc";     //for PD/FD from 1_Enter_Detection.asc
            uint notifyFlag = 0;

            // A non-empty _ascfilename from PageViewModels replaces the default script.
            if (pageshare._ascfilename != "")
                Path = @"Asc//" + pageshare._ascfilename;

            // If the script file is missing, the constructor stops here and leaves _pageshare,
            // modelControl and the timer null. Close and Log_En use null-conditional calls, so
            // both still run without error.
            if (!System.IO.File.Exists(Path))
            {
                FrameCount = "Faile to Load " + Path;
                return;
            }

            F50_Component_Str = uIlayerDef.f3_str;
            F51_Component_Str = uIlayerDef.f4_str;
            Frame_Visibility = uIlayerDef.f5_visibility;

            lognaming = uIlayerDef.logname;
            _pageshare = pageshare;

            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();
            // Small sensors are enlarged by a whole factor. For example, 160x120 gives r = 2 and
            // 320x240, while 240x240 gives r = 1 and stays 240x240.
            if (_ori_width <= 320)
            {
                /* original (320 X 240) or (240 X 240) => 320 X 240 */
                int r = 320 / _ori_width;
                _show_width = r * _ori_width;
                _show_height = r * _ori_height;
            }
            else
            {
                /* original (640 X 480) => 320 X 240 */
                float r = _ori_width / 320;
                // _ori_width / 320 is integer division done before the float conversion. So
                // 640x480 gives r = 2 and 320x240, but a width of 480 gives r = 1 and keeps its
                // size.
                _show_width = (int)((float)_ori_width / r);
                _show_height = (int)((float)_ori_height / r);
            }

            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);

            ImageHeight = _show_height;
            ImageWidth = _show_width;
            JPEGHeight = _show_height;
            JPEGWidth = _show_width;

            // Create Parallel with original width and height
            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96.0, 96.0, PixelFormats.Bgr24, null);
            // The rectangle bitmap uses its own rounded-up integer ratio. A width of 640 gives
            // (640 + 319) / 320 = 2 and 320x240, and a width of 480 also gives 2, so 240 wide.
            // Widths up to 320 keep the original size.
            if (_ori_width > _scalewidth)
            {
                int ratio = (_ori_width + _scalewidth - 1) / _scalewidth;
                _scalewidth = _ori_width / ratio;
                _scaleheight = _ori_height / ratio;
            }
            else
            {
                _scalewidth = _ori_width;
                _scaleheight = _ori_height;
            }

            wb_rectimage = new WriteableBitmap(_scalewidth, _scaleheight, 96, 96, PixelFormats.Bgra32, null);

            _api._Set_ARGB_Size(_scalewidth, _scaleheight);

            wb_parallel_special_frame = new WriteableBitmap(_special_frame_width, _special_frame_height, 96.0, 96.0, PixelFormats.Bgr24, null);
            ImageWidth_Special = _show_width;
            ImageHeight_Sepcial = _show_height;

            // Adds flag 4 to the ModelControl options when DisplayCurrentNotifyMethod returns
            // true.
            if (_pageshare.DisplayCurrentNotifyMethod())
                notifyFlag = 4;

            /* start receive thread */
            modelControl = new ModelControl(_pageshare, 3u | notifyFlag);
            // The handler is attached before modeswitch loads the script.
            modelControl._vm_message_handler += vm_message;
            modelControl.modeswitch(Path);

            // Starts the one-second rate update. The first tick has no previous timestamp, so it
            // reports the raw counts.
            t = new System.Timers.Timer(1000);
            t.Elapsed += _Update_FPS_RPS;
            t.AutoReset = true;
            t.Enabled = true;

            modelControl._read_all_jpeg = 16;
        }

        public ImageSource Parallel
        {
            get { return _parallel; }
            set { RaisePropertyChanged(ref _parallel, value); }
        }

        public ImageSource JPEG
        {
            get { return _JPEG; }
            set { RaisePropertyChanged(ref _JPEG, value); }
        }

        public ImageSource RectImage
        {
            get { return _rectImage; }
            set { RaisePropertyChanged(ref _rectImage, value); }
        }

        public ImageSource Parallel_Special
        {
            get { return _Parallel_Special; }
            set { RaisePropertyChanged(ref _Parallel_Special, value); }
        }

        public string MessageString
        {
            get { return _messagestring; }
            // After notifying, text longer than 10000 characters clears the backing field, so the
            // next rectangle report appends to an empty log.
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                if (_messagestring.Length > 10000)
                    _messagestring = "";
            }
        }

        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            // Sets or clears bit 0x2 in _log_value and passes the combined bits to Log_En.
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                if (_MessageBox_MsgEn)
                    _log_value = _log_value | 0x2;
                else
                    _log_value = _log_value & (~((uint)0x2));
                Log_En(_log_value);
            }
        }

        public bool MessageBox_ParallelEn
        {
            get { return _MessageBox_ParallelEn; }
            // Same as MessageBox_MsgEn, but for bit 0x8.
            set
            {
                RaisePropertyChanged(ref _MessageBox_ParallelEn, value);
                if (_MessageBox_ParallelEn)
                    _log_value = _log_value | 0x8;
                else
                    _log_value = _log_value & (~((uint)0x8));
                Log_En(_log_value);
            }
        }





        public string FrameCount
        {
            get { return _framecount; }
            set { RaisePropertyChanged(ref _framecount, value); }
        }

        public string ResetCountStr
        {
            get { return _resetcountstr; }
            set { RaisePropertyChanged(ref _resetcountstr, value); }
        }

        public SolidColorBrush Color_Motion
        {
            get { return _Color_Motion; }
            set { RaisePropertyChanged(ref _Color_Motion, value); }
        }

        public SolidColorBrush Color_Detection
        {
            get { return _Color_Detection; }
            set { RaisePropertyChanged(ref _Color_Detection, value); }
        }

        public int ImageWidth
        {
            get { return _imagewidth; }
            set { RaisePropertyChanged(ref _imagewidth, value); }
        }

        public int ImageHeight
        {
            get { return _imageheight; }
            set { RaisePropertyChanged(ref _imageheight, value); }
        }

        public int JPEGWidth
        {
            get { return _jpegwidth; }
            set { RaisePropertyChanged(ref _jpegwidth, value); }
        }

        public int JPEGHeight
        {
            get { return _jpegheight; }
            set { RaisePropertyChanged(ref _jpegheight, value); }
        }

        public Visibility Frame_Visibility
        {
            get { return _frame_visibility; }
            set { RaisePropertyChanged(ref _frame_visibility, value); }
        }

        public Visibility F5_Component_Visibility
        {
            get { return _f5_component_visibility; }
            set { RaisePropertyChanged(ref _f5_component_visibility, value); }
        }

        public string F50_Component_Str
        {
            get { return _f50_component_str; }
            set { RaisePropertyChanged(ref _f50_component_str, value); }
        }

        public string F51_Component_Str
        {
            get { return _f51_component_str; }
            set { RaisePropertyChanged(ref _f51_component_str, value); }
        }

        public int ImageWidth_Special
        {
            get { return _imagewidth_special; }
            set { RaisePropertyChanged(ref _imagewidth_special, value); }
        }

        public int ImageHeight_Sepcial
        {
            get { return _imageheight_special; }
            set { RaisePropertyChanged(ref _imageheight_special, value); }
        }

        /// <summary>
        /// Merges the caller's flags with _log_value and always adds bit 16 before calling
        /// log_start. For example, _log_value 0x2 and flag 0x8 give 0x1A.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag = flag | _log_value;
            flag |= 16u;
            modelControl?.log_start(lognaming, flag);
        }


        /// <summary>
        /// Stops the receive thread and the timer, then drops the bitmaps and the drawing helper.
        /// UI callbacks that are already queued find _api null and return without drawing.
        /// </summary>
        public void Close()
        {
            modelControl?.AbortThread();
            t?.Close();
            t = null;
            modelControl = null;
            wb_parallel = null;
            wb_JPEG = null;
            wb_parallel_special_frame = null;
            wb_rectimage = null;
            _api = null;
        }

        /// <summary>
        /// Dispatches ModelControl messages by type: 11 is JPEG or rectangles, 0 a parallel frame,
        /// 21 a special frame, 22 the reset sequence, and 4 and 2 the rate counters. Other types
        /// are ignored.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case 11:
                    {
                        // Only one draw kind is handled per message: when both bits are set, bit 1
                        // (JPEG) wins over bit 2 (rectangles).
                        if ((dataToDraw.drawTypes & 1) != 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                if (_api == null)
                                    return;
                                // JPEG data is drawn at the original driver size, not at the
                                // display size.
                                _api.fillparalleldraw(_ori_width, _ori_height, ref wb_JPEG, dataToDraw._UIBGRArray);
                                JPEG = wb_JPEG;
                            }));
                            
                        }
                        else if ((dataToDraw.drawTypes & 2) != 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                String _messagestring_rectimage = "";
                                if (_api == null)
                                    return;

                                // Each rectangle becomes one formatted text line and takes the
                                // current line thickness from PageViewModels before drawing.
                                for (int i = 0; i < dataToDraw.regDataArray.Count; i++)
                                {
                                    _messagestring_rectimage += String.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                        i.ToString(),
                                        dataToDraw.regDataArray[i].X,
                                        dataToDraw.regDataArray[i].Y,
                                        dataToDraw.regDataArray[i].Width,
                                        dataToDraw.regDataArray[i].Height,
                                        dataToDraw.regDataArray[i].classtype,
                                        dataToDraw.regDataArray[i].conf);
                                    dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                                }
                                // Each report is appended to the running log as a timestamp, the
                                // rectangle count and the lines built above.
                                _messagestring += string.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), _messagestring_rectimage);
                                // The third argument is the integer ratio between the original and
                                // rectangle-bitmap widths, for example 640 / 320 = 2.
                                _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
        
                                RectImage = wb_rectimage;
                                MessageString = _messagestring;
                            }));
                        }
                    }
                    break;
                case 0:
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_api == null)
                            return;
                        _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);
                        /*2024.11.06 Read file setting image*/
                        if (_scaling != _pageshare.ImageScalingResult)
                        {
                            // When PageViewModels reports a new scaling factor, the displayed size
                            // is recomputed from the base display size. For example, 1.5 turns
                            // 320x240 into 480x360 and publishes "480 x 360".
                            ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                            ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);
                            _scaling = _pageshare.ImageScalingResult;

                            _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                        }
                        /*2024.11.06 Read file setting image*/
                        Parallel = wb_parallel;
                    }));
                    // Counted outside the queued draw, on the thread that delivered the message.
                    // Once the count passes the threshold, the reset branch is called directly
                    // from here.
                    _accumelatecount++;
                    if (_accumelatecount > _accumelatethd)
                        vm_message(22, null, null);
                    break;
                case 21:
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_api == null)
                            return;
                        _api.fillparalleldraw(_special_frame_width, _special_frame_height, ref wb_parallel_special_frame, val);
                        Parallel_Special = wb_parallel_special_frame;
                    }));
                    break;
                case 22:
                    {
                        // Runs directly on the caller's thread and blocks it until the reset
                        // finishes. The colours show motion until detection is re-entered at the
                        // end.
                        Color_Motion = Brushes.Lime;
                        Color_Detection = Brushes.Gray;

                        _accumelatecount = 0;
                        Random r = new Random();
                        // The next threshold is 75 plus a value from 0 to 89, so 75 to 164 frames.
                        _accumelatethd = 75 + r.Next(90);
                        _resetcount++;
                        ResetCountStr = "ResetCount : " + _resetcount.ToString() + " @TimeElapse : " + _time_elaps.ToString();

                        modelControl.subevent_set(subevent.ref_frame);
                        // The shared lock is held across both reset scripts, the register poll and
                        // the switch back to detection, so other users of the shared lock wait for
                        // the whole sequence.
                        _pageshare.ShareGetLock();
                        Path = "Asc//1_Enter_ResetProcess.asc";
                        modelControl.loadAsc(Path);
                        Path = "Asc//0_CpuOn.asc";
                        modelControl.loadAsc(Path);

                        // Polls register 4 every 200 ms until it reads 1, then writes 5 to
                        // register 33; the loop has no other exit.
                        while (true)
                        {
                            if (_pageshare.ShareRegisterRead(4) == 1)
                            {
                                _pageshare.ShareRegisterWrite(33, 5); //c024 //enable SW reset trigger motion detected
                                break;
                            }
                            Thread.Sleep(200);
                        }

                        Path = "Asc//1_Enter_Detection.asc";
                        modelControl.modeswitch(Path);
                        _pageshare.ShareReleaseLock();
                        Color_Detection = Brushes.Lime;
                        Color_Motion = Brushes.Gray;
                    }
                    break;
                // These counters are read and zeroed by the timer callback on another thread.
                case 4:
                    _reportrate_number++;
                    break;
                case 2:
                    _framecount_number++;
                    break;
            }
        }

        /// <summary>
        /// Snapshots and zeroes both counters, then measures the real interval since the last tick.
        /// Each rate is a whole number, so the one-decimal format always ends in .0.
        /// </summary>
        public void _Update_FPS_RPS(Object source, System.Timers.ElapsedEventArgs e)
        {
            DateTime currentTime = System.DateTime.Now;
            long elapsedTicks = currentTime.Ticks - oldelapsedTicks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double _interval = elapsedSpan.TotalMilliseconds;
            _time_elaps++;
            uint _rps_count = _reportrate_number, _fps_count = _framecount_number;
            double _rps = 0, _fps = 0;
            _reportrate_number = 0;
            _framecount_number = 0;

            // On the first tick there is no previous time, so the raw counts are shown as
            // per-second rates.
            if (oldelapsedTicks == 0)
            {
                _rps = _rps_count / 1;
                _fps = _fps_count / 1;
            }
            else
            {
                // A zero interval would otherwise give an infinite rate.
                if (_interval == 0)
                    _interval = 1000;
                // Rates are scaled to the real interval in tenths, then divided by 10 and rounded.
                // For example, 305 frames over 1016 ms gives about 3002 tenths, so the result is
                // a whole number per second: 300.
                _rps = (_rps_count * 1000 * 10 / _interval);
                _fps = (_fps_count * 1000 * 10 / _interval);
                _rps = Math.Round(_rps / 10);
                _fps = Math.Round(_fps / 10);
            }
            oldelapsedTicks = currentTime.Ticks;

            FrameCount = "Frame Rate: " + _fps.ToString("F1") + " ,Report Rate: " + _rps.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
        }
    }
}
