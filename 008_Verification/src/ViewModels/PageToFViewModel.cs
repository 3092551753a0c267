/*
 * Shows a time-of-flight page: a scaled parallel image, an overlay of detection boxes, a distance
 * readout with a color cue, and frame and report rates. The constructor picks an .asc file, sizes
 * the bitmaps from the driver size and starts a ModelControl whose messages arrive in vm_message.
 * Drawing and bound properties are updated through the WPF dispatcher. A one-second timer turns
 * the frame and report counters into rates. If the .asc file is missing, only an error text is set
 * and none of the rest is created.
 */
using System;
using System.Threading.Tasks;
using TheRFramework.Utilities;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Verification.Common;
using Verification.Model;

using System.IO;

namespace Verification.ViewModels
{
    class PageToFViewModel : BaseViewModel
    {
        /// <summary>
        /// wb_parallel holds the image at driver size; wb_rectimage holds the box overlay at the
        /// reduced size.
        /// </summary>
        public WriteableBitmap wb_parallel;

        public WriteableBitmap wb_rectimage;

        PageViewModels _pageshare;

        ModelControl modelControl;

        System.Timers.Timer t;

        private ImageSource _rectImage;

        private ImageSource _parallel;
      
        private string _messagestring;

        private string _framecount;

        /// <summary>
        /// _ori_* is the driver size. _show_* is the base display size, which is later multiplied
        /// by the shared scaling factor.
        /// </summary>
        private int _ori_width = 320;

        private int _ori_height = 240;

        private int _show_width = 320;

        private int _show_height = 240;

        /// <summary>
        /// Draws both images into the writeable bitmaps; Close sets it to null.
        /// </summary>
        CommonDrawFunc _api = new CommonDrawFunc();

        private int _imagewidth;
        private int _imageheight;
        
        /// <summary>
        /// Last scaling factor applied, compared on each image to detect a change.
        /// </summary>
        private double _scaling = 1;

        /// <summary>
        /// Counters filled by messages 2 and 4, then read and cleared once per second by
        /// _Update_FPS_RPS. oldelapsedTicks holds the time of the previous read, 0 before the
        /// first.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        private long oldelapsedTicks = 0;

        /// <summary>
        /// 1 when the page was opened with a named .asc file; the distance color then uses the
        /// register threshold instead of the detection flag.
        /// </summary>
        private int _continueflag = 0;

        /// <summary>
        /// Last detection byte from message 5; bit 0 drives the color in the default page.
        /// </summary>
        private int _detectionflag = 0;

        /// <summary>
        /// This is the size of the overlay bitmap for detection boxes. Its width is capped at 320,
        /// and the constructor derives both sizes from the driver size by a whole ratio.
        /// </summary>
        private int _scalewidth = 320;

        private int _scaleheight = 240;

        #region BIND
        private string _X_pixel="";
        private string _Y_pixel="";
        private string _tof_distance="";
        private SolidColorBrush _Color_Detection = Brushes.Gray;
        #endregion

        #region BIND

        public string X_pixel
        {
            get { return _X_pixel; }
            set
            {
                RaisePropertyChanged(ref _X_pixel, value);
            }
        }

        public string Y_pixel
        {
            get { return _Y_pixel; }
            set
            {
                RaisePropertyChanged(ref _Y_pixel, value);
            }
        }
        public string ToF_Distance
        {
            get { return _tof_distance; }
            set
            {
                RaisePropertyChanged(ref _tof_distance, value);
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
                this.RaisePropertyChanged(ref _rectImage, value);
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
                this.RaisePropertyChanged(ref _parallel, value);
            }
        }

        public SolidColorBrush Color_Detection
        {
            get
            {
                return _Color_Detection;
            }
            set
            {
                this.RaisePropertyChanged(ref _Color_Detection, value);
            }
        }

        public string MessageString
        {
            get { return _messagestring; }
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                // The long text is still raised to the view; only the stored field is emptied, so
                // the next append in message 11 starts from an empty string.
                if (_messagestring.Length > 10000)   _messagestring = "";
            }
        }

        /// <summary>
        /// Log bits owned by this page: 2 for messages and 8 for the parallel image. Every Log_En
        /// call ORs them in.
        /// </summary>
        private uint _log_value = 0;

        private bool _MessageBox_MsgEn = false;

        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            set
            {
                base.RaisePropertyChanged(ref this._MessageBox_MsgEn, value, "MessageBox_MsgEn");
                if (_MessageBox_MsgEn)  _log_value = (_log_value | 2u);
                else                    _log_value = (_log_value & ~2u);

                Log_En(_log_value);
            }

        }

        private bool _MessageBox_ParallelEn = false;
        public bool MessageBox_ParallelEn
        {
            get { return _MessageBox_ParallelEn; }
            set
            {
                base.RaisePropertyChanged(ref this._MessageBox_ParallelEn, value, "MessageBox_ParallelEn");
                if (_MessageBox_ParallelEn)   _log_value = (_log_value | 8u);
                else                _log_value = (_log_value & ~8u);
                Log_En(_log_value);
            }
        }
        
        public string FrameCount
        {
            get { return _framecount; }
            set
            {
                RaisePropertyChanged(ref _framecount, value);
            }
        }

        public int ImageWidth
        {
            get { return _imagewidth; }
            set
            {
                RaisePropertyChanged(ref _imagewidth, value);
            }
        }

        public int ImageHeight
        {
            get { return _imageheight; }
            set
            {
                RaisePropertyChanged(ref _imageheight, value);
            }
        }

        private Visibility _frame2_visibility = Visibility.Hidden;
        public Visibility Frame2_Visibility
        {
            get { return _frame2_visibility; }
            set
            {
                RaisePropertyChanged(ref _frame2_visibility, value);
            }
        }
        private Visibility _frame3_visibility = Visibility.Hidden;
        public Visibility Frame3_Visibility
        {
            get { return _frame3_visibility; }
            set
            {
                RaisePropertyChanged(ref _frame3_visibility, value);
            }
        }
        #endregion



        #region MyRegion

        /// <summary>
        /// Reads register 0x6f and keeps its low byte; callers hold the shared lock.
        /// </summary>
        byte GetTopModel()
        {
            byte model = 0;
            model = (byte)_pageshare.ShareRegisterRead(0x6f);
            return model;
        }

        #endregion

        public PageToFViewModel(PageViewModels pageshare, UIlayerDef uIlayerDef)
        {

            
            _framecount_number = 0;
            _reportrate_number = 0;

            string filepath = @"Asc//1_Enter_ToF.asc";

            uint dt_config = 0;


            // A named .asc file replaces the default and switches the distance display to
            // threshold mode.
            if (pageshare._ascfilename != "")
            {
                _continueflag = 1;
                filepath = @"Asc//" + pageshare._ascfilename;
            }
            
            // When the file is absent, the constructor stops after the error text, leaving
            // _pageshare, the bitmaps, modelControl and the timer unset.
            if(!File.Exists(filepath))
            {
                FrameCount = "Faile to Load " + filepath;
            }
            else
            {
                Frame2_Visibility = uIlayerDef.f2_visibility;
                Frame3_Visibility = uIlayerDef.f3_visibility;

                _pageshare = pageshare;

                _ori_width = _pageshare.GetDriverWidth();

                _ori_height = _pageshare.GetDriverHeight();

                // Narrow sensors are enlarged by a whole factor toward 640 wide: 320x240 gives
                // factor 2 and 640x480, 160x120 gives 4 and 640x480, and 300 wide gives 2 and 600.
                // Wider sensors are scaled to exactly 640 wide, so 1280x720 shows at 640x360.
                if(_ori_width <= 320)
                {
                    int t = 640 / _ori_width;
                    _show_width = t * _ori_width;
                    _show_height = t * _ori_height;
                }
                else
                {
                    float scaling = (_ori_width / 640f);
                    _show_width = (int)(_ori_width / scaling);
                    _show_height = (int)(_ori_height / scaling);
                }

                _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);
                ImageHeight = _show_height;
                ImageWidth = _show_width;

                wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);
                
                Parallel = wb_parallel;

                // The ratio is rounded up so the width stays at most 320. For example, 640x480
                // gives ratio 2 and 320x240; 480x360 gives ratio 2 and 240x180.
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


                // The config value always includes 1, plus 4 when the shared page reports the
                // current notify method.
                if (_pageshare.DisplayCurrentNotifyMethod()) dt_config = 4;
                modelControl = new ModelControl(_pageshare, 1u | dt_config);

                modelControl._vm_message_handler += vm_message;

                // The handler is attached first so that any message raised while the file loads is
                // handled.
                modelControl.modeswitch(filepath);

                ToF_Distance = "";

                // The register monitor is added only when frame 2 is shown.
                if (uIlayerDef.f2_visibility == Visibility.Visible) modelControl.add_monitor(0x00, 0x7d);

                // Fires every second on a thread-pool thread to refresh the rate text.
                t = new System.Timers.Timer(1000);
                t.Elapsed += new System.Timers.ElapsedEventHandler(_Update_FPS_RPS);
                t.AutoReset = true;
                t.Enabled = true;


            }
        }
        /// <summary>
        /// The page's own bits are always merged in, so a caller cannot clear them. Does nothing
        /// while modelControl is unset.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag = flag | _log_value;
            
            if (modelControl != null)
            {
                modelControl.log_start("tof", flag);
            }
        }
        /// <summary>
        /// Stops the model thread and the timer and drops the bitmaps and drawing helper.
        /// Dispatcher actions still queued for messages 11 and 0 then find _api null and return.
        /// </summary>
        public void Close()
        {
            if (modelControl != null)
            {
                modelControl.AbortThread();
            }

            if (t != null)
            {
                t.Close();
                t = null;
            }

            wb_parallel = null;
            wb_rectimage = null;
            modelControl = null;
            _api = null;

        }

        /// <summary>
        /// Handles ModelControl messages on the caller's thread. Drawing and bound properties are
        /// updated on the UI thread through BeginInvoke, while the counters for messages 2 and 4
        /// are incremented directly.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case 11:

                    // Only messages whose drawTypes has bit value 2 set carry boxes to draw.
                    if ((dataToDraw.drawTypes & 2) != 0)
                    {
                       
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            string a = "";

                            if (_api == null) return;

                            for (var i = 0; i < dataToDraw.regDataArray.Count; i++)
                            {
                                a = a + string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n"
                                                                    , i.ToString()
                                                                    , dataToDraw.regDataArray[i].X
                                                                    , dataToDraw.regDataArray[i].Y
                                                                    , dataToDraw.regDataArray[i].Width
                                                                    , dataToDraw.regDataArray[i].Height
                                                                    , dataToDraw.regDataArray[i].classtype
                                                                    , dataToDraw.regDataArray[i].conf
                                                                    );
                                // Each box takes the line thickness currently set on the shared
                                // page.
                                dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                            }



                            _messagestring = _messagestring + String.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), a);

                            // The third argument is the whole driver-to-overlay width ratio, for
                            // example 640 / 320 = 2.
                            _api.fillrectdraw(_scalewidth, _scaleheight, (_ori_width / _scalewidth), ref wb_rectimage, dataToDraw.regDataArray);

                            RectImage = wb_rectimage;
                            MessageString = _messagestring;

                           

                        }));

                      
                    }

                    break;

                case 0:

                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        if (_api == null) return;

                        _api.fillparalleldraw(_ori_width, _ori_height,ref wb_parallel,val);
                        // When the shared scaling changes, the displayed size becomes the base
                        // size times the new factor, so 640x480 at 1.5 becomes 960 x 720, and the
                        // new size text is published on the shared page.
                        if(_scaling!= _pageshare.ImageScalingResult)
                        {

                            this.ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                            this.ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);

                            _scaling = _pageshare.ImageScalingResult;
                            _pageshare.ModifySize = ImageWidth.ToString() +" x "+ImageHeight.ToString();
                        }

                        Parallel = wb_parallel;

                    }));

                    break;

                case 5:

                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {

                        // Only byte 1 is kept. A cleared bit 0 turns the indicator gray at once,
                        // while a set bit takes effect at the next distance message.
                        _detectionflag = val[1];
                        if((_detectionflag & 0x01) == 0)
                        {
                           
                            Color_Detection = Brushes.Gray;
                        }

                    }));

                    break;

                case 17:

                    float tempvalue = 0;
                    float temp_x = 0;
                    float temp_y = 0;

                    int _tofvalue = 0;
                    int _pixel_x = 0;
                    int _pixel_y = 0;

                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        

                        // Bytes 0-1, 2-3 and 4-5 are little-endian distance, x and y, each divided
                        // by 32, so a raw 3200 reads as 100. A raw distance of 0xffff is shown as
                        // invalid.
                        for (var i = 0; i < 2; i++)
                        {
                            _tofvalue = _tofvalue + (val[i] << (8 * i));
                        }

                        _pixel_x =  val[2] + (val[3] << 8);

                        _pixel_y =  val[4] + (val[5] << 8);
                        

                        if (_tofvalue != 0xffff)
                        {
                            tempvalue = (_tofvalue / (float)32.0);

                            ToF_Distance = tempvalue.ToString();

                            temp_x = (_pixel_x / (float)32.0);

                            temp_y = (_pixel_y / (float)32.0);

                            // In threshold mode the value of register 0x6f is the cut-off: a
                            // distance below it shows LightSeaGreen, otherwise Magenta. X and Y
                            // are updated only in this mode.
                            if (_continueflag == 1)
                            {

                                uint tc = 0;
                                _pageshare.ShareGetLock();
                                tc = GetTopModel();
                                _pageshare.ShareReleaseLock();


                                X_pixel = temp_x.ToString();
                                Y_pixel = temp_y.ToString();

                               

                                if (tempvalue < tc)
                                {
                                    Color_Detection = Brushes.LightSeaGreen;
                                }
                                else
                                {
                                    Color_Detection = Brushes.Magenta;
                                }

                            }
                            else
                            {
                                // Default mode colors the indicator by the detection bit from
                                // message 5.
                                if ((_detectionflag & 0x01) != 0)
                                {
                                    Color_Detection = Brushes.Lime;
                                }
                                else
                                {
                                    

                                    Color_Detection = Brushes.Gray;
                                }
                            }

                        }
                        else
                        {
                            ToF_Distance = "invalid";
                        }


                    }));

                    break;

                case 4:
                    _reportrate_number++;
                    break;

                case 2:
                    _framecount_number++;
                    break;

                case 23:

                        // The first 16 bytes are four little-endian 32-bit values, and bytes 16
                        // and 17 form the firmware version. The box is shown only when the
                        // exception setting is "y".
                        uint bootstrap = (uint)(val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24));
                        uint itype = (uint)(val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24));
                        uint ipc = (uint)(val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24));
                        uint eva = (uint)(val[12] + (val[13] << 8) + (val[14] << 16) + (val[15] << 24));

                        string str1 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";

                        string str4 = "ostrap = 0x" + bootstrap.ToString("D2") + "\r\n";
                        string str5 = "itype   = 0x" + itype.ToString("X8") + "\r\n";
                        string str6 = "ipc      = 0x" + ipc.ToString("X8") + "\r\n";
                        string str7 = "eva     = 0x" + eva.ToString("X8") + "\r\n";

                        string str = "ErrorMessage";
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                        System.Windows.MessageBox.Show("" + str1 + str4 + str5 + str6 + str7, str);


                    break;

            }
        }

        /// <summary>
        /// Turns the counts since the last tick into per-second rates. The first call uses the raw
        /// counts. Later calls scale by the measured interval, keeping one extra digit, then round:
        /// 30 frames over 1050 ms give 300000 / 1050 ≈ 285.7, then 28.57, rounded to 29 and shown
        /// as "29.0".
        /// </summary>
        public void _Update_FPS_RPS(Object source, System.Timers.ElapsedEventArgs e)
        {
            DateTime rightnow = DateTime.Now;
            // 計算間隔時間
            Int64 eapsedTicks = rightnow.Ticks - oldelapsedTicks;
            TimeSpan timeSpan = new TimeSpan(eapsedTicks);
            double elapsedSpan = timeSpan.TotalMilliseconds;

            // Counts ticks since the page started, shown as TimeElaps.
            _time_elaps++;

            uint new_reportrate_number = _reportrate_number;
            uint new_framecount_number = _framecount_number;
            double reportrate = 0;
            double framecount = 0;
            _reportrate_number = 0;
            _framecount_number = 0;

            if (oldelapsedTicks == 0)
            {
                reportrate = (new_reportrate_number / (1));
                framecount = (new_framecount_number / (1));
            }
            else
            {
                // A zero interval is treated as one second, so the division below never divides by
                // zero.
                if (elapsedSpan == 0) elapsedSpan = 1000;
                reportrate = ((new_reportrate_number * ((1000 * 10))) / elapsedSpan);
                framecount = ((new_framecount_number * ((1000 * 10))) / elapsedSpan);
                reportrate = Math.Round(reportrate / 10);
                framecount = Math.Round(framecount / 10);
            }
            oldelapsedTicks = rightnow.Ticks;


            FrameCount = "Frame Rate: " + (framecount).ToString("F1") + " ,Report Rate: " + (reportrate).ToString("F1") + " ,TimeElaps :" + (_time_elaps).ToString();

        }

    }


   

}
