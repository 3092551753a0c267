/*
 * Runs a thermal detection page and turns the data from a ModelControl into images and text the
 * view can bind to. The constructor checks that a script file exists and reads the driver frame
 * size. From that size it works out the display and overlay sizes, allocates four bitmaps, and
 * starts ModelControl with the script and a one-second rate timer. ModelControl calls vm_message
 * with a numeric type: some types draw the frame, rectangles, thermal grid or a temperature point
 * into the bitmaps on the UI dispatcher, and others bump counters that the timer turns into rates.
 * Close stops the thread and timer, and drawing callbacks still queued after it return at their
 * null check on _api.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Verification.Model;
using Verification.Common;
using System.Windows;
using System.Timers;
using TheRFramework.Utilities;

namespace Verification.ViewModels
{
    class PageDetectionThermalViewModel: BaseViewModel
    {
        /// <summary>
        /// Full-size Bgr24 bitmap for the raw frame, filled by fillparalleldraw for type 0
        /// messages.
        /// </summary>
        public WriteableBitmap wb_parallel;
        /// <summary>
        /// Bgra32 overlay for detection rectangles, sized to _scalewidth x _scaleheight rather than
        /// the driver size.
        /// </summary>
        public WriteableBitmap wb_rectimage;
        /// <summary>
        /// Full-size Bgra32 overlay for the thermal value grid and the forehead point marker.
        /// </summary>
        public WriteableBitmap wb_thermalarray;
        public WriteableBitmap wb_temppoint;

        private PageViewModels _pageshare;
        private CommonDrawFunc _api = new CommonDrawFunc();
        private ModelControl modelControl;

        /// <summary>
        /// System.Timers.Timer, so _Update_FPS_RPS runs on a thread-pool thread each second, not on
        /// the UI thread.
        /// </summary>
        private Timer t;

        private ImageSource _thermalarray;
        private ImageSource _rectImage;
        private ImageSource _parallel;
        private ImageSource _temppoint;

        private string _forheadtemp;
        private string _forheadflag;

        /// <summary>
        /// Driver frame size; the constructor overwrites these defaults with the values from the
        /// shared page.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;
        /// <summary>
        /// Base display size before the user scaling factor in _pageshare.ImageScalingResult is
        /// applied.
        /// </summary>
        private int _show_width = 320;
        private int _show_height = 240;
        /// <summary>
        /// Last scaling factor applied; a type 0 message compares it with the shared value to
        /// decide whether to resize.
        /// </summary>
        private double _scaling = 1;


        /// <summary>
        /// Per-second counters bumped by type 2 and type 4 messages, then read and cleared by the
        /// timer.
        /// </summary>
        private uint _framecount_number = 0 ;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        private string _messagestring;

        /// <summary>
        /// Ticks of the previous timer tick; zero means no tick has happened yet.
        /// </summary>
        private long oldelapsedTicks = 0;

        private string _framecount;

        
        
        private int _imagewidth;
        private int _imageheight;

        /// <summary>
        /// Size of the rectangle overlay, reduced in the constructor so it is no wider than 320.
        /// </summary>
        private int _scalewidth = 320;
        private int _scaleheight = 240;
        
        /// <summary>
        /// Log bitmask built from the message flag (0x2) and the parallel flag (0x8), and passed on
        /// through Log_En.
        /// </summary>
        private UInt32 _log_value=0;

        private Boolean _MessageBox_MsgEn = false;

        private Boolean _MessageBox_ParallelEn = false;


        public PageDetectionThermalViewModel(PageViewModels pageshare)
        {
            // If the script is missing, the constructor only sets an error text and returns, so
            // the model, timer and bitmaps stay null.
            string asc = "Asc//1_Enter_Thermal+Detection.asc";
            uint motag = 0;
            if(File.Exists(asc)==false) 
            {
                FrameCount = "Faile to Load " + asc;
                return;
            }
            
            _pageshare = pageshare;
            this._ori_width = _pageshare.GetDriverWidth();
            this._ori_height = _pageshare.GetDriverHeight();


            // Small sensors are scaled up by a whole factor: an 80x60 frame gives times 4 and
            // 320x240, and a 160x120 frame gives times 2.
            if (this._ori_width <= 320)
            {
                int times = 320 / this._ori_width;
                this._show_width = times * this._ori_width;
                this._show_height = times * this._ori_height;

            }
            else
            {
                // Integer division runs before the float conversion: 640 gives times 2 and 320
                // wide, while 800 also gives 2 and so 400 wide.
                float times = this._ori_width / 320;
                this._show_width = (int)(this._ori_width / times);
                this._show_height = (int)(this._ori_height / times);
            }

            _pageshare.SetDefaultScaling(this._ori_width, this._ori_height, this._show_width, this._show_height);


            ImageHeight = this._show_height;
            ImageWidth = this._show_width;

            wb_parallel = new WriteableBitmap(this._ori_width, this._ori_height, 96, 96, PixelFormats.Bgr24, null);

            // Ceiling division picks the overlay reduction: 640 gives (640+319)/320 = 2 and
            // 320x240, and 800 gives 3 and 266 wide.
            if (this._ori_width > _scalewidth)
            {
                int ratio = (this._ori_width + _scalewidth - 1) / _scalewidth;
                _scalewidth = this._ori_width / ratio;
                _scaleheight = this._ori_height / ratio;
            }
            else
            {
                _scalewidth = this._ori_width;
                _scaleheight = this._ori_height;
            }
            wb_rectimage = new WriteableBitmap(_scalewidth, _scaleheight, 96, 96, PixelFormats.Bgra32, null);
            // The drawing helper gets the same overlay size so that its ARGB buffer matches
            // wb_rectimage.
            _api._Set_ARGB_Size(_scalewidth, _scaleheight);

            wb_thermalarray = new WriteableBitmap(this._ori_width, this._ori_height, 96, 96, PixelFormats.Bgra32, null);

            wb_temppoint = new WriteableBitmap(this._ori_width, this._ori_height, 96, 96, PixelFormats.Bgra32, null);
     

            // The model mode is 1, with bit 4 added when the shared page asks for the current
            // notify method.
            if (_pageshare.DisplayCurrentNotifyMethod())
                motag = 4;
            modelControl = new ModelControl(_pageshare, 1 | motag);
            // The handler is subscribed before modeswitch, so messages sent as soon as the script
            // starts are not missed.
            modelControl._vm_message_handler += new ModelControl._message_handler(vm_message);

            modelControl.modeswitch(asc);

            // Rate timer: AutoReset keeps it firing every 1000 ms until Close disposes of it.
            t = new Timer(1000);
            t.Elapsed += _Update_FPS_RPS;
            t.AutoReset = true;
            t.Enabled = true;


        }

        /// <summary>
        /// Merges the caller's bits with the stored mask and restarts logging under the name
        /// detectionthermal. This is skipped when the constructor exited early.
        /// </summary>
        public void Log_En(UInt32 flag)
        {
            flag |= this._log_value;
            if (modelControl != null)
                modelControl.log_start("detectionthermal", flag);
        }

        /// <summary>
        /// Stops the model thread first so no new messages arrive, then closes the timer. Nulling
        /// _api makes any dispatcher callbacks already queued exit at their null check.
        /// </summary>
        public void Close()
        {
            if (modelControl != null) modelControl.AbortThread();

            if (t != null)
            {
                t.Close();
                t = null;
            }

            wb_parallel = null;
            wb_rectimage = null;
            wb_thermalarray = null;
            wb_temppoint = null;

            modelControl = null;
            _api = null;
        }


        /// <summary>
        /// Dispatches ModelControl messages by type. Work on the bitmaps and image properties is
        /// posted to the UI dispatcher, while counters and decoded values are handled on the
        /// calling thread.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                #region ModelTime
                case 11:
                    // drawTypes bit 2 carries detection rectangles, which are written to the text
                    // log and drawn on the reduced overlay.
                    if ((dataToDraw.drawTypes & 2) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string message = "";
                            if (_api == null)
                                return;

                            for(int i=0; i < dataToDraw.regDataArray.Count; i++)
                            {
                                // Each rectangle adds one fixed-width line with its index,
                                // position, size, class and confidence.
                                message += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                    i.ToString(),
                                    dataToDraw.regDataArray[i].X,
                                    dataToDraw.regDataArray[i].Y,
                                    dataToDraw.regDataArray[i].Width,
                                    dataToDraw.regDataArray[i].Height,
                                    dataToDraw.regDataArray[i].classtype,
                                    dataToDraw.regDataArray[i].conf
                                    );

                                   // Each rectangle takes the current shared line thickness before
                                   // fillrectdraw draws it.
                                   dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                            }
                            
                            // New entries are appended with a timestamp and a count. The
                            // MessageString setter clears the backing text once it passes 10000
                            // characters.
                            _messagestring += string.Format("{0} \nNum {1}" + "\n" + "{2}",
                                                            DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"),
                                                            (dataToDraw.regDataArray.Count).ToString(),
                                                            message                                                            
                                                            );

                            
                            // The third argument is the integer reduction factor, for example
                            // 640/320 = 2, used to map driver coordinates onto the smaller
                            // overlay.
                            _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref this.wb_rectimage, dataToDraw.regDataArray);
                            RectImage = wb_rectimage;
                            MessageString = _messagestring;
                        }));
                    }

                    // drawTypes bit 8 carries a float grid drawn at full driver size.
                    if ((dataToDraw.drawTypes & 8) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_api == null)
                                return;

                            _api.fillrectdraw(_ori_width, _ori_height, ref this.wb_thermalarray, dataToDraw._UIFloatArray);

                            ThermalArray = wb_thermalarray;
                        }));
                    }

                    // drawTypes bit 4 carries a 16-byte block of four little-endian 32-bit values:
                    // temperature, flag, X and Y.
                    if ((dataToDraw.drawTypes & 4) != 0)
                    {
                        UInt32 _ForHeadTempFlag = 0; // int 4byte 無號數
                        UInt32 _ForHeadTempPointX = 0;
                        UInt32 _ForHeadTempPointY = 0;
                        float _ForHeadTemp = 0;

                        // The temperature is sent in hundredths, so a raw 3652 becomes 36.52 after
                        // the division below.
                        _ForHeadTemp = (float)val[0] + (float)(val[1] << 8) + (val[2] << 16) + (val[3] << 24); // int 4byte
                        _ForHeadTempFlag = (UInt32)(val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24)); // int 4byte 無號數
                        _ForHeadTemp = _ForHeadTemp/100;
                        // 修改格式，不然前面會有亂碼
                        ForHeadTemp = _ForHeadTemp.ToString("F2");
                        // D4 pads the flag to four digits, so 1 is shown as 0001.
                        ForHeadFlag = _ForHeadTempFlag.ToString("D4");

                        //align with TempPointX Y
                        _ForHeadTempPointX = (UInt32)(val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24)); // int 4byte 無號數
                        _ForHeadTempPointY = (UInt32)(val[12] + (val[13] << 8) + (val[14] << 16) + (val[15] << 24)); // int 4byte 無號數

                        // Only flag 1 draws the point marker at the decoded X and Y; any other
                        // flag clears the TempPoint image.
                        if (_ForHeadTempFlag == 1)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (_api == null)
                                    return;

                                _api.fillpointdraw(_ori_width, _ori_height, ref this.wb_temppoint, _ForHeadTempPointX, _ForHeadTempPointY);

                                TempPoint = wb_temppoint;
                            }));
                        }
                        else
                        {
                            TempPoint = null;
                        }

                    }
                    
                    break;
                #endregion
                // Type 0 carries the raw frame bytes, which fillparalleldraw copies into
                // wb_parallel.
                case 0:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_api == null)
                            return;

                        _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);

                    


                        // The displayed size is recomputed only when the shared scaling changes:
                        // 320x240 at 1.5 becomes 480x360 and ModifySize becomes "480 x 360".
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
                // Type 4 and type 2 messages only count events for the rate timer.
                case 4:
                    _reportrate_number++;
                    break;
                case 2:
                    _framecount_number++;
                    break;
                case 23:
                    // Type 23 holds four little-endian 32-bit words at offsets 0, 4, 8 and 12,
                    // then two version bytes at 16 and 17.
                    uint Boostramp = (uint)((val[0 + 0]) + (val[0 + 1] << 8) + (val[0 + 2] << 16) + (val[0 + 3] << 24));
                    uint IType = (uint)((val[4 + 0]) + (val[4 + 1] << 8) + (val[4 + 2] << 16) + (val[4 + 3] << 24));
                    uint Ipc = (uint)((val[8 + 0]) + (val[8 + 1] << 8) + (val[8 + 2] << 16) + (val[8 + 3] << 24));
                    uint Eva = (uint)((val[12 + 0]) + (val[12 + 1] << 8) + (val[12 + 2] << 16) + (val[12 + 3] << 24));

                    // Each version byte is padded to two digits, so bytes 1 and 5 give v01_05.
                    string FirmwareVersion = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";

                    string FirmROMVersion = "ostrap = 0x" + Boostramp.ToString("D2") + "\r\nitype   = 0x" + IType.ToString("X8")
                        + "\r\nipc      = 0x" + Ipc.ToString("X8") + "\r\neva     = 0x" + Eva.ToString("X8") + "\r\n";

                    string ErrorMessage = "ErrorMessage";

                    // The dialog is shown only when the config's exception_show setting is "y";
                    // otherwise the decoded values are discarded.
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                        MessageBox.Show(FirmwareVersion + FirmROMVersion, ErrorMessage);

                    break;
                case 1:
                    break;
                case 3:
                    break;
            }

        }

        /// <summary>
        /// Reads and zeroes both counters, then divides them by the real time since the previous
        /// tick. The first tick has no previous time and reports the raw counts.
        /// </summary>
        public void _Update_FPS_RPS(Object source, ElapsedEventArgs e)
        {
            double frame_rate = 0;
            double report_rate = 0;
            DateTime currentTicks = DateTime.Now;
            Int64 retval = currentTicks.Ticks - oldelapsedTicks;
            TimeSpan thisTimeSpan = new TimeSpan(retval);
            double fTotalMilliseconds = thisTimeSpan.TotalMilliseconds;
            _time_elaps++;

            uint local_ReportRateNumber = _reportrate_number;
            uint local_FrameCountNumber = _framecount_number;
            _reportrate_number = 0;
            _framecount_number = 0;
            if (oldelapsedTicks == 0)
            {
                frame_rate = local_FrameCountNumber / 1;
                report_rate = local_ReportRateNumber / 1;
            }
            else
            {
                // A zero interval is treated as one second so the division below stays finite.
                if (fTotalMilliseconds == 0) fTotalMilliseconds = 1000;

                // Scaling by 10 and then dividing by 10 before rounding gives whole rates: 30
                // frames in 1025 ms gives 292.68, then 29.27, then 29.
                report_rate = (local_ReportRateNumber * 1000 * 10) / fTotalMilliseconds;
                frame_rate = (local_FrameCountNumber * 1000 * 10) / fTotalMilliseconds;
                report_rate = Math.Round(report_rate / 10);
                frame_rate = Math.Round(frame_rate / 10);
            }
            oldelapsedTicks = currentTicks.Ticks;
            FrameCount = "Frame Rate: " + frame_rate.ToString("F1")
                            + " ,Report Rate: " + report_rate.ToString("F1")
                            + " ,TimeElaps :" + (_time_elaps).ToString();
        }

        #region Image
        public ImageSource ThermalArray
        {
            get
            {
                return _thermalarray;
            }
            set
            {
                RaisePropertyChanged(ref _thermalarray, value);
            }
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

        public ImageSource TempPoint
        {
            get
            {
                return _temppoint;
            }
            set
            {
                RaisePropertyChanged(ref _temppoint, value);
            }
        }
 #endregion

        #region Temperature
        public string ForHeadTemp
        {
            get
            {
                return _forheadtemp;
            }
            set
            {
                RaisePropertyChanged(ref _forheadtemp, value);
            }
        }

        public string ForHeadFlag
        {
            get
            {
                return _forheadflag;
            }
            set
            {
                RaisePropertyChanged(ref _forheadflag, value);
            }
        }

        #endregion

        #region MessageString
        public string MessageString
        {
            get
            {
                return _messagestring;
            }
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                // The check runs after the notification, so the long text is shown once and the
                // next appended entry starts from empty.
                if (_messagestring.Length > 10000) _messagestring = "";
            }
        }
        #endregion

        #region Log

        /// <summary>
        /// Turning this on sets bit 0x2 of the log mask and turning it off clears that bit with
        /// 0xfffffffd. Either way, logging is restarted with the new mask.
        /// </summary>
        public Boolean MessageBox_MsgEn
        {
            get
            {
                return _MessageBox_MsgEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                if (_MessageBox_MsgEn)
                    _log_value |= 0x2;
                else
                    _log_value &= 0xfffffffd;

                this.Log_En(_log_value);
            }
        }



        /// <summary>
        /// Controls bit 0x8 of the log mask, which is cleared with 0xfffffff7, and restarts logging
        /// like MessageBox_MsgEn.
        /// </summary>
        public Boolean MessageBox_ParallelEn
        {
            get
            {
                return _MessageBox_ParallelEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_ParallelEn, value);
                if (_MessageBox_ParallelEn)
                    _log_value |= 0x8;
                else
                    _log_value &= 0xfffffff7;

                this.Log_En(_log_value);
            }
        }

        #endregion



        #region FrameCount
        /// <summary>
        /// Holds the rate line written each second, or the missing-script error set by the
        /// constructor.
        /// </summary>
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
        #endregion

        #region Image
        /// <summary>
        /// Displayed frame width: _show_width at first, then multiplied by the shared scaling
        /// factor whenever that factor changes.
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
        #endregion
        #region Image
        /// <summary>
        /// Displayed frame height, kept in step with ImageWidth by the same scaling update.
        /// </summary>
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
        #endregion

    }
}
