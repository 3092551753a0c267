/*
 * Drives the classification page. The constructor sizes the preview, starts a ModelControl on a
 * classify script and subscribes to its notifications, and a one-second timer turns the frame and
 * report counters into rates. vm_message is the hub: it updates the detect result and log text,
 * redraws the preview bitmap on the UI dispatcher, shows the device threshold and counts frames.
 * setUserThreshold writes to register 107, the same number the constructor passes to add_monitor.
 * Close stops the model thread and the timer.
 */
using Microsoft.Win32;
using System;
using System.Timers;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TheRFramework.Utilities;
using Verification.Common;
using Verification.Model;

namespace Verification.ViewModels
{
    class PageClassifyViewModel : BaseViewModel
    {
        private PageViewModels _pageshare;
        private ModelControl modelControl;
        /// <summary>
        /// Fires _Update_FPS_RPS every second once the constructor finishes; Close stops it.
        /// </summary>
        private Timer t;
        private CommonDrawFunc _api = new CommonDrawFunc();
        /// <summary>
        /// Kept at the driver's native size; the UI scales the preview through ImageWidth and
        /// ImageHeight rather than resizing the bitmap.
        /// </summary>
        public WriteableBitmap wb_parallel;
        public Command SetUserThreshold { get; set; }
        private double _ml_Result;
        private SolidColorBrush _Color_Classify = Brushes.Gray;
        private float _show_UserThreshold;
        private float _UserThreshold;
        private ImageSource _parallel;
        private string _framecount;
        private int _imagewidth;
        private int _imageheight;
        private string _messagestring;
        private int _ori_width = 320;
        private int _ori_height = 240;
        private int _show_width = 320;
        private int _show_height = 240;
        private double _scaling = 1;
        /// <summary>
        /// Frame and report counts since the last timer tick; vm_message increments them and
        /// _Update_FPS_RPS reads and zeroes them.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        /// <summary>
        /// Ticks of the previous timer run; zero marks the first run, which has no interval to
        /// divide by.
        /// </summary>
        private long oldelapsedTicks = 0;
        /// <summary>
        /// Logging bits set by MessageBox_MsgEn (0x02) and MessageBox_ParallelEn (0x08).
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        private bool _MessageBox_ParallelEn = false;


        public PageClassifyViewModel(PageViewModels pageshare)
        {
            string _asc = "Asc//1_Enter_Classify.asc";
            uint _setting = 0;
            //Check CDC IN FILE Is Exist
            if (!System.IO.File.Exists(_asc))
            {
                FrameCount = "Faile to Load " + _asc;
                return;
            }

            _pageshare = pageshare;
            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();

            // Display width targets 640. Small sensors get an integer multiple: 320 gives ratio 2
            // and 640x480, and 200 gives ratio 3 and 600 wide. Larger ones are divided down:
            // 1280x960 gives ratio 2 and 640x480.
            if (_ori_width <= 320)
            {
                int ratio = 640 / _ori_width;
                _show_width = ratio * _ori_width;
                _show_height = ratio * _ori_height;
            }
            else
            {
                float ratio = _ori_width / 640f;
                _show_width = (int)(_ori_width / ratio);
                _show_height = (int)(_ori_height / ratio);
            }

            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);
            ImageHeight = _show_height;
            ImageWidth = _show_width;

            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);
            Parallel = wb_parallel;

            // Extra flag 0x04 joins the base 0x01 passed to ModelControl when the shared state
            // reports its current notify method.
            if (_pageshare.DisplayCurrentNotifyMethod())
                _setting = 0x04;

            modelControl = new ModelControl(_pageshare, 0x01 | _setting);
            // Subscribed before modeswitch starts the script.
            modelControl._vm_message_handler += new ModelControl._message_handler(vm_message);
            modelControl.modeswitch(_asc);

            SetUserThreshold = new Command(setUserThreshold);
            modelControl.add_monitor(0, 107);
            t = new Timer(1000);
            t.Elapsed += new ElapsedEventHandler(_Update_FPS_RPS);
            t.AutoReset = true;
            t.Enabled = true;
        }

        public void Log_En(uint flag)
        {
            // Merges the given bits with the stored ones; with modelControl null, after Close or a
            // missing script, nothing is logged.
            flag |= _log_value;
            if (modelControl != null)
                modelControl.log_start("classify", flag);
        }

        public void Close()
        {
            if (modelControl != null)
                modelControl.AbortThread();
            if (t != null)
                t.Close();
            t = null;
            modelControl = null;
            wb_parallel = null;
            // Nulling _api makes any frame draw still queued on the dispatcher return without
            // touching the bitmap.
            _api = null;
        }

        private void setUserThreshold()
        {
            double a = UserThreshold;
            // The threshold is sent as hundredths: 0.456 becomes 45.6 and rounds to 46. The
            // register write is bracketed by the shared lock.
            byte val = (byte)Math.Round(a * 100.0);


            _pageshare.ShareGetLock();
            _pageshare.ShareRegisterWrite(107, val);
            _pageshare.ShareReleaseLock();
        }

        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case NotifyCommand.DrawClassify:
                    {
                        // Updates only when bit 0x08 of drawTypes is set; index 0 holds the detect
                        // flag and index 1 the probability.
                        if ((dataToDraw.drawTypes & 0x08) != 0)
                        {
                            // Truncates to six decimals through an int: 0.1234567 becomes 123456,
                            // then 0.123456; results under 0.0005 are shown as zero.
                            int tempval = (int)(dataToDraw._UIFloatArray[1] * 1000000);
                            ML_Result = (float)((float)tempval / 1000000.0f);
                            if (ML_Result < 0.0005f)
                                ML_Result = 0.0f;

                            if (dataToDraw._UIFloatArray[0] == 1.0f)
                                Color_Classify = Brushes.Lime;
                            else
                                Color_Classify = Brushes.Gray;

                            string str = "";
                            str += string.Format("Detect = {0}, Possible = {1}\n",
                                dataToDraw._UIFloatArray[0].ToString(), ML_Result.ToString("F6"));

                            // Appends to the backing field directly, then assigns MessageString so
                            // the setter can notify and trim.
                            _messagestring += string.Format("{0} \n{1}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), str);
                            MessageString = _messagestring;
                        }
                    }
                    break;

                case NotifyCommand.UpdateParallelFrame:
                    {
                        // A WriteableBitmap belongs to the UI thread, so filling it and changing
                        // the bound sizes is queued to the dispatcher.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (_api == null) return;
                            _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);
                            // Display size is recomputed only when the shared scaling changes:
                            // 640x480 at scaling 1.5 becomes 960x720, and ModifySize reads "960 x
                            // 720".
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
                    }

                case NotifyCommand.NotifyFrameCnkSize:
                    {
                        // Byte 1 is the threshold in hundredths, the same scale setUserThreshold
                        // writes: 46 shows as 0.46.
                        uint temp = val[1];
                        ShowUserThreshold = (float)((float)temp / 100.0f);
                        break;
                    }

                case NotifyCommand.NotifyFrameReport:
                    {
                        _reportrate_number++;
                        break;
                    }

                case NotifyCommand.NotifyFrameComplete:
                    {
                        _framecount_number++;
                        break;
                    }

                case NotifyCommand.NotifyKeyIPVersion:
                    {
                        // Bytes 0 to 15 hold four little-endian 32-bit words. Bytes 16 and 17 are
                        // the two parts of the firmware version, printed as two digits each, so
                        // val needs at least 18 bytes.
                        uint r_bootstrap = (uint)(val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24));
                        uint r_itype = (uint)(val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24));
                        uint r_ipc = (uint)(val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24));
                        uint r_eva = (uint)(val[12] + (val[13] << 8) + (val[14] << 16) + (val[15] << 24));

                        string str = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                        string str1 = "ostrap = 0x" + r_bootstrap.ToString("X8") + "\r\n" +
                                    "itype   = 0x" + r_itype.ToString("X8") + "\r\n" +
                                    "ipc      = 0x" + r_ipc.ToString("X8") + "\r\n" +
                                    "eva     = 0x" + r_eva.ToString("X8") + "\r\n";

                        string boxtitle = "ErrorMessage";
                        // The dialog appears only when the config's exception_show setting is
                        // exactly "y".
                        if (_pageshare._configparser._miscsetting._exception_show == "y")                       
                        System.Windows.MessageBox.Show(str + str1, boxtitle);
                    }
                    break;

                case NotifyCommand.NotifyMessage:
                    {
                        break;
                    }


                case NotifyCommand.NotifyStopStream:
                    break;
            }
        }
        public void _Update_FPS_RPS(object source, ElapsedEventArgs e)
        {
            double Reported_Rate, Video_Rate;
            uint ReportCount, VideoCount;
            DateTime dateTime = DateTime.Now;
            long ticks = dateTime.Ticks - oldelapsedTicks;
            TimeSpan x = new TimeSpan(ticks);
            double millisecondSpan = x.TotalMilliseconds;
            // _time_elaps counts timer runs since construction and is shown as TimeElaps.
            _time_elaps++;

            // Counters are snapshotted and zeroed together, so counts arriving during the
            // calculation fall into the next interval.
            ReportCount = _reportrate_number;
            VideoCount = _framecount_number;

            Reported_Rate = Video_Rate = 0;
            _reportrate_number = 0;
            _framecount_number = 0;

            // The first run has no previous tick, so the raw counts are taken as per-second rates.
            if (oldelapsedTicks == 0)
            {
                Reported_Rate = ReportCount / 1;
                Video_Rate = VideoCount / 1;
            }
            else
            {
                // A zero interval falls back to 1000 ms. The *10 and /10 cancel, leaving a rate
                // rounded to a whole number: 29 frames over 1040 ms gives 278.85, then 27.885,
                // which rounds to 28 and shows as "28.0".
                if (millisecondSpan == 0)
                    millisecondSpan = 1000;
                Reported_Rate = (ReportCount * 1000 * 10) / millisecondSpan;
                Video_Rate = (VideoCount * 1000 * 10) / millisecondSpan;
                Reported_Rate = Math.Round(Reported_Rate / 10.0);
                Video_Rate = Math.Round(Video_Rate / 10.0);
            }

            oldelapsedTicks = dateTime.Ticks;
            FrameCount = "Frame Rate: " + Video_Rate.ToString("F1") + " ,Report Rate: " + Reported_Rate.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
        }
        #region UIElement

        /// <summary>
        /// Lime when the last classify result detected something, gray otherwise.
        /// </summary>
        public SolidColorBrush Color_Classify
        {
            get { return _Color_Classify; }
            set { RaisePropertyChanged(ref _Color_Classify, value); }
        }
        public double ML_Result
        {
            get { return _ml_Result; }
            set { RaisePropertyChanged(ref _ml_Result, value); }
        }
        public float ShowUserThreshold
        {
            get { return _show_UserThreshold; }
            set { RaisePropertyChanged(ref _show_UserThreshold, value); }
        }
        public float UserThreshold
        {
            get { return _UserThreshold; }
            set { RaisePropertyChanged(ref _UserThreshold, value); }
        }
        public ImageSource Parallel
        {
            get { return _parallel; }
            set { RaisePropertyChanged(ref _parallel, value); }
        }
        public string FrameCount
        {
            get { return _framecount; }
            set { RaisePropertyChanged(ref _framecount, value); }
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
        public string MessageString
        {
            get { return _messagestring; }
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                // The trim runs after notifying, so the bound text still shows the long log once,
                // and the next append starts from empty.
                if (_messagestring.Length > 10000)
                    _messagestring = "";
            }
        }

        public bool MessageBox_MsgEn
        {
            get { return _MessageBox_MsgEn; }
            // Toggling either flag sets or clears its bit in _log_value and restarts logging under
            // "classify" with the full set of bits.
            set { RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                if (_MessageBox_MsgEn)
                    _log_value |= 0x02;
                else
                    _log_value &= (~0x02u);
                Log_En(_log_value);
            }
        }

        public bool MessageBox_ParallelEn
        {
            get { return _MessageBox_ParallelEn; }
            set { RaisePropertyChanged(ref _MessageBox_ParallelEn, value);
                if (_MessageBox_ParallelEn)
                    _log_value |= 0x08;
                else
                    _log_value &= (~0x08u);
                Log_En(_log_value);
            }
        }
        #endregion
    }
}
