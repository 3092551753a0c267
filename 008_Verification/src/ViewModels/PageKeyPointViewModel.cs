/*
 * Drives a WPF page that shows key-point detection results. The constructor picks an .asc script,
 * sizes the display and scratch bitmaps from the driver's frame size, builds a ModelControl with
 * callback bits chosen from the driver state and script name, and starts a one-second rate timer.
 * ModelControl and the optional FeedImage both report into vm_message. vm_message counts frame and
 * report events, posts bitmap redraws and text updates to the UI dispatcher, and passes log and
 * save-path requests on. _Update_FPS_RPS turns the counts into per-second rates for FrameCount.
 * Close unhooks and drops everything, and work already queued on the dispatcher checks _api for
 * null so it can stop after that.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TheRFramework.Utilities;
using Verification.Common;
using Verification.Model;

namespace Verification.ViewModels
{
    /// <summary>
    /// Each image property is set to one of the WriteableBitmaps below after that bitmap is redrawn
    /// in place.
    /// </summary>
    internal class PageKeyPointViewModel : BaseViewModel
    {
        #region Memeber
        /// <summary>
        /// Shared page state supplies the driver size, scaling, line thickness and config; it is
        /// assigned only when the script file exists.
        /// </summary>
        private PageViewModels _pageshare;
        /// <summary>
        /// Null until the script file is found, and null again after Close; every use in this class
        /// checks for null first.
        /// </summary>
        ModelControl modelControl;

        /// <summary>
        /// Full driver-resolution Bgr24 frame, filled from raw bytes by message 0x00.
        /// </summary>
        public WriteableBitmap wb_parallel;
        /// <summary>
        /// Bgra32 overlay at the reduced _scalewidth x _scaleheight size, on which detection boxes
        /// are drawn.
        /// </summary>
        public WriteableBitmap wb_rectimage;
        /// <summary>
        /// This and the next three are square Bgr24 panels with sides of SubDisplayLength, each
        /// filled from its own BGR array in a draw message.
        /// </summary>
        public WriteableBitmap wb_refpts;
        public WriteableBitmap wb_coord;
        public WriteableBitmap wb_vector;
        public WriteableBitmap wb_depth;
        /// <summary>
        /// Fires _Update_FPS_RPS every second; it is closed and nulled in Close.
        /// </summary>
        System.Timers.Timer t;
        #endregion
        #region Api
        /// <summary>
        /// Set to null in Close; every queued dispatcher action tests it and skips drawing once the
        /// page has closed.
        /// </summary>
        private CommonDrawFunc _api = new CommonDrawFunc();
        #endregion
        #region Private Property
        /// <summary>
        /// Driver frame size, read in the constructor; the 320x240 defaults remain only if the
        /// constructor returned early.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;
        /// <summary>
        /// Displayed size before user scaling, chosen in the constructor so the width lands near
        /// 400.
        /// </summary>
        private int _show_width = 320;
        private int _show_height = 240;
        /// <summary>
        /// Last ImageScalingResult applied; a different value on the next raw frame resizes the
        /// view.
        /// </summary>
        private double _scaling = 1;
        /// <summary>
        /// Incremented once per event in vm_message, then read and zeroed on each timer tick.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        /// <summary>
        /// Number of timer ticks since construction, shown as TimeElaps.
        /// </summary>
        private uint _time_elaps = 0;
        /// <summary>
        /// Tick value of the previous timer run; zero means there was no run yet, so the first rate
        /// shown is the raw count.
        /// </summary>
        private long oldelapsedTicks = 0;
        /// <summary>
        /// Starts as the 320x240 cap for the overlay and is then replaced by the computed overlay
        /// size.
        /// </summary>
        int _scalewidth = 320;
        int _scaleheight = 240;
        /// <summary>
        /// Optional feed view; it sends into vm_message too and gets messages 18 and 19 passed back
        /// to it.
        /// </summary>
        private Verification.View.FeedImage _ispFeed = null;

        /// <summary>
        /// Draw messages appended to _messagestring since the last reset.
        /// </summary>
        uint _message_count = 0;
        #endregion

        #region Public Event  
        private System.Windows.Media.ImageSource _rectImage;
        private System.Windows.Media.ImageSource _parallel;
        private System.Windows.Media.ImageSource _refpts;
        private System.Windows.Media.ImageSource _coordination;
        private System.Windows.Media.ImageSource _vector;
        private System.Windows.Media.ImageSource _depth;
        private string _messagestring;
        private string _framecount;
        #endregion

        #region Public Properties
        private int _imagewidth;
        private int _imageheight;
        /// <summary>
        /// Side length in pixels of the four square sub-panels.
        /// </summary>
        private int _SubDisplayLength = 128;

        /// <summary>
        /// Log enable Valiable
        /// </summary>
        uint _log_value = 0;
        /// <summary>
        /// These two UI toggles are mirrored into bits 0x0002 and 0x0008 of _log_value.
        /// </summary>
        bool _MessageBox_MsgEn = false;
        bool _MessageBox_ParallelEn = false;
        #endregion
       #region Function
        /// <summary>
        /// If the script is missing, the constructor returns right after setting FrameCount. That
        /// leaves _pageshare, modelControl and the timer null and skips the feed subscription;
        /// Close and the guarded members cope with this.
        /// </summary>
        public PageKeyPointViewModel(PageViewModels pageshare, Verification.View.FeedImage aIspFeed)

        {
            //UI Init setting
            string filename = "Asc//1_Enter_FaceKeyPoint.asc";
            // Collects bits that are OR'd into the ModelControl flags; which bits get set depends
            // on the notify method, the driver and the script name.
            uint _CallBackflag = 0;
            // A non-empty script name from the page replaces the default face script.
            if (pageshare._ascfilename != "")
                filename = "Asc//" + pageshare._ascfilename;

            if (!File.Exists(filename))
            {
                FrameCount = "Faile to Load " + filename;
                return;
            }
            _pageshare = pageshare;
            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();

            // div comes from integer division. 640 gives 640/400 = 1, so 640x480 is shown as is,
            // while 1280x960 gives 3 and is shown at 426x320.
            if (_ori_width > 400)
            {
                float div = _ori_width / 400;
                _show_width = (int)(_ori_width / div);
                _show_height = (int)(_ori_height / div);
            }
            else
            {
                // Scales up by a whole multiple up to 400: 320 gives mul 1 (320x240), and 200x150
                // gives mul 2 (400x300).
                int mul = 400 / _ori_width;
                _show_width = mul * _ori_width;
                _show_height = mul * _ori_height;
            }
            // Registers the original and shown sizes with the shared page before ImageWidth and
            // ImageHeight take the shown size.
            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);
            ImageHeight = (int)_show_height;
            ImageWidth = (int)_show_width;

            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);

            if (_ori_width > _scalewidth)
            {
                // Whole-ratio downscale to at most 320 wide: 640x480 gives 320x240; 800x600 gives
                // ratio 3, so 266x200.
                int ratio = (_ori_width + _scalewidth - 1) / _scalewidth;
                _scalewidth = _ori_width / ratio;
                _scaleheight = _ori_height / ratio;
            }
            else
            {
                // Frames no wider than 320 keep their own size for the overlay.
                _scalewidth = _ori_width;
                _scaleheight = _ori_height;
            }
            

            wb_rectimage = new WriteableBitmap(_scalewidth, _scaleheight, 96, 96, PixelFormats.Bgra32, null);
            // Sizes the helper's ARGB buffer to the overlay, the same size later passed to
            // fillrectdraw.
            _api._Set_ARGB_Size(_scalewidth, _scaleheight);
            // Built from SubDisplayLength, so its value at construction (128) fixes the size of
            // these four bitmaps.
            wb_coord = new WriteableBitmap(SubDisplayLength, SubDisplayLength, 96, 96, PixelFormats.Bgr24, null);
            wb_refpts = new WriteableBitmap(SubDisplayLength, SubDisplayLength, 96, 96, PixelFormats.Bgr24, null);
            wb_vector = new WriteableBitmap(SubDisplayLength, SubDisplayLength, 96, 96, PixelFormats.Bgr24, null);
            wb_depth = new WriteableBitmap(SubDisplayLength, SubDisplayLength, 96, 96, PixelFormats.Bgr24, null);

            // A plain assignment works here because _CallBackflag is still 0.
            if (_pageshare.DisplayCurrentNotifyMethod())
                _CallBackflag = 0x04 | 0x00;

            // Adds 0x08 only when CheckDriverValid returns exactly 1.
            if (_pageshare.CheckDriverValid("fx3feed") == 1)
                _CallBackflag |= 0x08;
            _ispFeed = aIspFeed;
            if (_ispFeed != null)
                aIspFeed._vm_message_handler += vm_message;

            // Switches on the raw page name, not on filename. An empty name, which loads the
            // default face script, therefore adds neither 0x20 nor 0x40, and neither does any name
            // outside the four listed.
            switch (_pageshare._ascfilename)
            {
                case "1_Enter_FaceKeyPoint.asc":
                    _CallBackflag |= 0x0020;
                    break;
                case "1_Enter_FaceKeyPoint_fx3.asc":
                    _CallBackflag |= 0x0020;
                    break;
                case "1_Enter_HandKeyPoint.asc":
                    _CallBackflag |= 0x0040;
                    break;
                case "1_Enter_HandKeyPoint_fx3.asc":
                    _CallBackflag |= 0x0040;
                    break;
            }

            // 0x01 and 0x200 are always set alongside the collected bits; the handler is attached
            // before modeswitch loads the script.
            modelControl = new ModelControl(_pageshare, 0x01 | _CallBackflag | 0x200);
            modelControl._vm_message_handler += vm_message;
            //UI MOdel change
            modelControl.modeswitch(filename);


            // System.Timers.Timer raises Elapsed on a thread-pool thread, so _Update_FPS_RPS runs
            // off the UI thread.
            t = new System.Timers.Timer(1000);
            t.Elapsed += _Update_FPS_RPS;
            t.AutoReset = true;
            t.Enabled = true;

        }

        /// <summary>
        /// Combines a requested flag set with the bits held by the two message-box toggles, so a
        /// log request from a message keeps those UI choices; does nothing while modelControl is
        /// null.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag |= _log_value;
            if (modelControl != null)
                modelControl.log_start("keypoint", flag);
        }

        #region Close
        /// <summary>
        /// Detaches from the feed, stops the model thread and the timer, then nulls the bitmaps and
        /// _api; callbacks already queued on the dispatcher see _api as null and return.
        /// </summary>
        public void Close()
        {
            if (_ispFeed != null) _ispFeed._vm_message_handler -= vm_message;
            if (modelControl != null)
                modelControl.AbortThread();
            if (t != null)
                t.Close();
            t = null;
            modelControl = null;
            wb_parallel = null;
            wb_rectimage = null;
            wb_refpts = null;
            wb_coord = null;
            wb_vector = null;
            wb_depth = null;
            _ispFeed = null;
            _api = null;
        }
        #endregion

        /// <summary>
        /// Handles messages from ModelControl and the feed. A draw message (0x0B) tests each
        /// drawTypes bit separately, so one message can refresh several panels, and all bitmap work
        /// is posted to the dispatcher. 0x04 and 0x02 only count events, and 0x17 may show a
        /// dialog. Types 18 and 19 are also passed on to the feed at the end.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case 0x0B: // Draw
                    // Bit 0x02 carries the box list, which is written out as text and drawn on the
                    // overlay.
                    if ((dataToDraw.drawTypes & 0x02) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string tempstring = "";
                            if (_api == null)
                                return;
                            int i;
                            if (_messagestring != null)
                            {
                                // After 201 draw messages the log is emptied before the next
                                // entry; the MessageString setter also empties the field once it
                                // passes 10000 characters.
                                if (_message_count > 200)
                                {
                                    _messagestring = "";
                                    _message_count = 0;
                                }
                            }
                            for (i = 0; i < dataToDraw.regDataArray.Count; i++)
                            {
                                tempstring +=
                                String.Format
                                (
                                "idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                i.ToString(),
                                dataToDraw.regDataArray[i].X,
                                dataToDraw.regDataArray[i].Y,
                                dataToDraw.regDataArray[i].Width,
                                dataToDraw.regDataArray[i].Height,
                                dataToDraw.regDataArray[i].classtype,
                                dataToDraw.regDataArray[i].conf
                                );
                                // Thickness is copied into each entry here so fillrectdraw below
                                // draws with the page's current line width.
                                dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                            }
                            _message_count++;
                            _messagestring += String.Format("{0} \nNum {1}\n{2}",
                                        DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"),
                                        dataToDraw.regDataArray.Count.ToString(),
                                        tempstring);

                            // The ratio passed is the integer original-to-overlay width: 640/320 =
                            // 2, and 800/266 = 3.
                            _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
                            RectImage = wb_rectimage;
                            MessageString = _messagestring;
                        }), null);
                    }

                    // Bits 0x10, 0x20, 0x01 and 0x40 each redraw one square panel from its own
                    // array.
                    if ((dataToDraw.drawTypes & 0x0010) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_api == null)
                                return;
                            
                            _api.fillrectdraw(SubDisplayLength, SubDisplayLength, ref wb_refpts, dataToDraw._SubUI_BGRArray);
                            Refpts = wb_refpts;
                        }), null);
                    }

                    if ((dataToDraw.drawTypes & 0x0020) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_api == null)
                                return;
                            _api.fillrectdraw(SubDisplayLength, SubDisplayLength, ref wb_coord, dataToDraw._SubUI_BGRArray2);
                            Coordination = wb_coord;
                        }), null);

                    }
                    if ((dataToDraw.drawTypes & 0x01) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_api == null)
                                return;
                            _api.fillrectdraw(SubDisplayLength, SubDisplayLength, ref wb_vector, dataToDraw._UIBGRArray);

                            Vector = wb_vector;
                        }), null);
                    }
                    if ((dataToDraw.drawTypes & 0x0040) != 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (_api == null)
                                return;
                            _api.fillrectdraw(SubDisplayLength, SubDisplayLength, ref wb_depth, dataToDraw._SubUI_BGRArray3);

                            Depth = wb_depth;
                        }), null);
                    }
                    break;
                // Raw frame: val holds the whole Bgr24 image at the original size.
                case 0x00:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_api == null)
                            return;
                        _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel,val);

                        // Display size follows the page scaling: 320x240 at a scaling of 1.5
                        // becomes 480x360, and ModifySize reads 480 x 360.
                        if (_scaling != _pageshare.ImageScalingResult)
                        {
                            ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                            ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);
                            _scaling = _pageshare.ImageScalingResult;
                            _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                        }
                        Parallel = wb_parallel;
                    }), null);
                    break;
                case 0x04: // Report Rate
                    _reportrate_number++;
                    break;
                case 0x02: // Frame Rate
                    _framecount_number++;
                    break;
                case 0x12: // Log Enable
                    // 0x12 is 18, so this message is also passed to the feed below.
                    uint flags = (uint)dataToDraw.logval;
                    Log_En(flags);
                    break;
                case 0x13: // Save Path
                    // Ignored when modelControl is null (early constructor return or after Close).
                    if (modelControl != null)
                        modelControl.userprefix(1, dataToDraw.str);
                    break;
                // Reads bytes 0 to 17 of val: four little-endian uint32 values from bytes 0 to 15,
                // printed as 8 hex digits, and bytes 16 and 17, printed as two-digit parts of the
                // version.
                case 0x17:
                    uint f1 = val[0] + ((uint)val[1] << 8) + ((uint)val[2] << 16) + ((uint)val[3] << 24);
                    uint f2 = val[4] + ((uint)val[5] << 8) + ((uint)val[6] << 16) + ((uint)val[7] << 24);
                    uint f3 = val[8] + ((uint)val[9] << 8) + ((uint)val[10] << 16) + ((uint)val[11] << 24);
                    uint f4 = val[12] + ((uint)val[13] << 8) + ((uint)val[14] << 16) + ((uint)val[15] << 24);
                    string info1 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                    string info2 = "ostrap = 0x" + f1.ToString("X8") + "\r\nitype   = 0x" + f2.ToString("X8") + "\r\nipc      = 0x" + f3.ToString("X8") + "\r\neva     = 0x" + f4.ToString("X8") + "\r\n";
                    string info3 = "ErrorMessage";
                    // The dialog appears only when the config's exception_show setting is exactly
                    // "y".
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                        MessageBox.Show(info1 + info2, info3);
                    break;
            }

            // Types 18 and 19 (0x12 and 0x13) go to the feed after the local handling above.
            if( _ispFeed != null)
            {
                switch(type)
                {
                    case 18:
                    case 19:
                        _ispFeed.vm_message_receive(type, val, dataToDraw);
                        break;
                }
            }

        }

        /// <summary>
        /// Reads and zeroes both counters, then scales them by the real time since the last tick.
        /// </summary>
        public void _Update_FPS_RPS(object source, ElapsedEventArgs e)
        {
            DateTime firstTime = DateTime.Now;
            long elapsedTicks = firstTime.Ticks - oldelapsedTicks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double cost = elapsedSpan.TotalMilliseconds;
            _time_elaps++;
            uint rr = _reportrate_number - 0;
            uint fr = _framecount_number - 0;
            double a = 0;
            double b = 0;


            _reportrate_number = 0;
            _framecount_number = 0;

            // On the first tick there is no earlier time, so the raw counts are shown.
            if (oldelapsedTicks == 0)
            {
                a = rr / 1;
                b = fr / 1;
            }
            else
            {
                // A zero interval is treated as 1000 ms, which leaves the counts unscaled.
                if (cost == 0)
                    cost = 1000;
                // Example: 30 reports over 1100 ms gives 30*10000/1100 = 272.7, then /10 = 27.27,
                // rounded to 27.
                a = rr * 1000 * 10 / cost;
                b = fr * 1000 * 10 / cost;

                a = Math.Round(a / 10);
                b = Math.Round(b / 10);
            }

            oldelapsedTicks = firstTime.Ticks;
            // Both rates are whole numbers at this point, so F1 always prints them ending in .0.
            FrameCount = "Frame Rate: " + b.ToString("F1") + " ,Report Rate: " + a.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();

        }

        #endregion

        #region Propertirs
        public System.Windows.Media.ImageSource RectImage
        {
            get { return this._rectImage; }
            set
            {
                this.RaisePropertyChanged(ref this._rectImage, value, "RectImage");
            }
        }
        public System.Windows.Media.ImageSource Parallel
        {
            get { return this._parallel; }
            set
            {
                this.RaisePropertyChanged(ref this._parallel, value, "Parallel");
            }
        }
        public System.Windows.Media.ImageSource Refpts
        {
            get { return this._refpts; }
            set
            {

                this.RaisePropertyChanged(ref this._refpts, value, "Refpts");
            }
        }
        public System.Windows.Media.ImageSource Coordination
        {
            get { return this._coordination; }
            set
            {
                this.RaisePropertyChanged(ref this._coordination, value, "Coordination");
            }
        }
        public System.Windows.Media.ImageSource Vector
        {
            get { return this._vector; }
            set
            {
                this.RaisePropertyChanged(ref this._vector, value, "Vector");
            }
        }
        public System.Windows.Media.ImageSource Depth
        {
            get { return this._depth; }
            set
            {
                this.RaisePropertyChanged(ref this._depth, value, "Depth");
            }
        }
        public int SubDisplayLength
        {
            get { return this._SubDisplayLength; }
            set
            {
                this.RaisePropertyChanged(ref this._SubDisplayLength, value, "SubDisplayLength");
            }
        }

        /// <summary>
        /// Once the text exceeds 10000 characters, the setter clears the backing field after
        /// notifying. The bound view keeps the long text, while the next append in vm_message
        /// starts from empty.
        /// </summary>
        public string MessageString
        {
            get { return this._messagestring; }
            set
            {
                this.RaisePropertyChanged(ref this._messagestring, value, "MessageString");
                if (this._messagestring.Length > 10000)
                    this._messagestring = "";
            }
        }
        /// <summary>
        /// Toggling sets or clears bit 0x0002 in _log_value and resends the whole mask through
        /// Log_En.
        /// </summary>
        public bool MessageBox_MsgEn
        {
            get { return this._MessageBox_MsgEn; }
            set
            {
                this.RaisePropertyChanged(ref this._MessageBox_MsgEn, value, "MessageBox_MsgEn");
                if (this._MessageBox_MsgEn)
                    this._log_value |= 0x0002;
                else
                    this._log_value &= ~0x0002u;

                Log_En(this._log_value);
            }
        }
        /// <summary>
        /// Same pattern as MessageBox_MsgEn, for bit 0x0008.
        /// </summary>
        public bool MessageBox_ParallelEn
        {
            get { return this._MessageBox_ParallelEn; }
            set
            {
                this.RaisePropertyChanged(ref this._MessageBox_ParallelEn, value, "MessageBox_ParallelEn");
                if (this._MessageBox_ParallelEn)
                    this._log_value |= 0x0008;
                else
                    this._log_value &= ~0x0008u;
                Log_En(this._log_value);
            }
        }

        /// <summary>
        /// Set each second from the timer thread, and by the constructor when the script is
        /// missing.
        /// </summary>
        public string FrameCount
        {
            get { return this._framecount; }
            set
            {
                this.RaisePropertyChanged(ref this._framecount, value, "FrameCount");
            }

        }

        /// <summary>
        /// Bound display width; it starts at the shown size and follows the page scaling on raw
        /// frames.
        /// </summary>
        public int ImageWidth
        {
            get { return this._imagewidth; }
            set
            {
                this.RaisePropertyChanged(ref this._imagewidth, value, "ImageWidth");
            }

        }

        public int ImageHeight
        {
            get { return this._imageheight; }
            set
            {
                this.RaisePropertyChanged(ref this._imageheight, value, "ImageHeight");
            }

        }
        #endregion
    }
}
