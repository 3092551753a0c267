/*
 * Loads a mode script through a model controller, handles the messages it sends back, and shows a
 * segmentation bitmap and a small filter map along with once-a-second frame and report rates. The
 * constructor sizes the display, creates both bitmaps, the controller and the timer, then starts
 * the script. vm_message counts frames and reports, queues drawing onto the UI dispatcher and
 * forwards most messages to the feed view. The timer reads and resets the counters that vm_message
 * increments. Close unsubscribes and nulls the shared objects, and queued drawing callbacks check
 * for that.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.TextFormatting;
using TheRFramework.Utilities;
using System.IO;
using static Verification.Model.ModelControl;
using static Verification.Common.CommonDrawFunc;
using static Verification.Common.CommonFunc;
using static Verification.View.FeedImage;

namespace Verification.ViewModels
{
    internal class PageSegmentationViewModel : BaseViewModel
    {
        /// <summary>
        /// The segmentation bitmap is the driver's native size in Bgr24. The filter bitmap is
        /// mapwidth by mapheight in Gray8.
        /// </summary>
        public WriteableBitmap wb_segmentationImage,wb_filterImage;
        private PageViewModels _pageshare;
        private Model.ModelControl modelControl;
        private int _ori_width = 320;
        private int _ori_height = 240;
        private int _show_width = 320;
        private int _show_height = 240;
        private Common.CommonDrawFunc _api = new Common.CommonDrawFunc();
        /// <summary>
        /// Incremented by vm_message and reset to zero by each timer tick.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        /// <summary>
        /// Ticks of the previous timer tick. Zero marks the first tick.
        /// </summary>
        private long oldelapsedTicks = 0;
        private System.Timers.Timer t = null;

        private string lognaming = "S-motion+Detection";
        private View.FeedImage _ispFeed = null;
        /// <summary>
        /// A 40x30 map fits 4:3 frames. The constructor switches it to 40x22 for other shapes.
        /// </summary>
        int mapwidth = 40, mapheight = 30;
        int _scalewidth = 320, _scaleheight = 240;
        /// <summary>
        /// Logging enable bits set by the two checkbox properties. They are ORed into every log
        /// request.
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        private bool _MessageBox_ParallelEn = false;
        private ImageSource _SegmentationImage;
        private ImageSource _filterimage;
        private string _messagestring;
        private string _framecount;
        private int _imagewidth;
        private int _imageheight;
        private System.Windows.Visibility _frame1_visibility = System.Windows.Visibility.Hidden;
        private int _imagewidth_special;
        private int _imageheight_special;

        public PageSegmentationViewModel(PageViewModels pageshare, Common.UIlayerDef uIlayerDef, View.FeedImage aIspFeed)
        {
            // Used when the shared page gives no script name.
            string asc_path = @"Asc//1_Enter_S-motion+Detection.asc";
            UInt32 _enableFWmessage = 0;
            if (pageshare._ascfilename != "") asc_path = @"Asc//" + pageshare._ascfilename;
            // If the script is missing, the constructor returns before the controller, timer,
            // bitmaps and _pageshare are set. The null checks in Log_En and Close cover that case.
            // The failure text is skipped when the name is "idle", ignoring case.
            if (File.Exists(asc_path) == false)
            {
                if (pageshare._ascfilename.ToLower() != "idle") FrameCount = "Faile to Load " + asc_path;
                return;
            }
            else
            {
                Frame1_Visibility = uIlayerDef.f1_visibility;
                lognaming = uIlayerDef.logname;

                _pageshare = pageshare;
                _ori_width = _pageshare.GetDriverWidth();
                _ori_height = _pageshare.GetDriverHeight();
                // The display is scaled to a width near 640. A width of 320 gives ratio 2, so
                // 320x240 becomes 640x480. The ratio is an integer, so a width of 200 gives ratio
                // 3 and a width of 600.
                if (_ori_width <= 320)
                {
                    int ratio_vnvga = 640 / _ori_width;
                    _show_width = ratio_vnvga * _ori_width;
                    _show_height = ratio_vnvga * _ori_height;
                }
                else
                {
                    // A width of 1280 gives ratio 2.0, so 1280x720 becomes 640x360.
                    float _ratio = _ori_width / 640f;
                    _show_width = (int)(_ori_width / _ratio);
                    _show_height = (int)(_ori_height / _ratio);
                }

                _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);
                // The special sizes start equal to the normal display size.
                ImageHeight = _show_height;
                ImageWidth = _show_width;
                ImageWidth_Special = _show_width;
                ImageHeight_Sepcial = _show_height;
                // Integer division: 640x480 gives 640/320 = 2, so the height is 240. A width of
                // 1000 gives 3, so the height is divided by 3.
                if (_ori_width > _scalewidth)
                {
                    _scaleheight = _ori_height / (_ori_width / _scalewidth);
                }
                else { _scalewidth = _ori_width; _scaleheight = _ori_height; }

                wb_segmentationImage = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);
                // Integer check of the 4:3 shape. 320x240 gives 320/40*30 = 240, so the map stays
                // 40x30. 1280x720 gives 960, which is not 720, so the map becomes 40x22.
                if (_ori_width / mapwidth * mapheight != _ori_height)
                { 
                    mapwidth = 40;
                    mapheight = 22;                  
                }
                wb_filterImage = new WriteableBitmap(mapwidth, mapheight, 96, 96, PixelFormats.Gray8, null);

                // Firmware message bits: 128 for the segmentation script, 4 when the page's notify
                // method check passes, and 8 when the fx3feed driver is valid. They are combined
                // with the command and firmware-version bits.
                switch (_pageshare._ascfilename)
                {
                    case "1_Enter_Segmentation.asc": _enableFWmessage += 128; break;
                }

                if (_pageshare.DisplayCurrentNotifyMethod()) _enableFWmessage += 4;
                if (_pageshare.CheckDriverValid("fx3feed") == 1) _enableFWmessage += 8;

                modelControl = new Model.ModelControl(_pageshare, (UInt32)(EN_BIT0_Command | _enableFWmessage| EN_BIT9_FirmwareVersion));
                // The handler is attached before modeswitch starts the script, so messages sent
                // once it runs reach vm_message.
                modelControl._vm_message_handler += new Model.ModelControl._message_handler(vm_message);
                modelControl.modeswitch(asc_path);

                // A System.Timers.Timer without a synchronizing object raises Elapsed on a
                // thread-pool thread every second until Close.
                t = new System.Timers.Timer(1000);
                t.Elapsed += new ElapsedEventHandler(_Update_FPS_RPS);
                t.AutoReset = true;
                t.Enabled = true;

                _ispFeed = aIspFeed;
                // Feed messages go through the same handler as controller messages.
                if (_ispFeed != null) aIspFeed._vm_message_handler += new View.FeedImage._message_handler(vm_message);
            }
        }

        /// <summary>
        /// ORs the checkbox bits into the requested flags, so a device log request keeps the user's
        /// enable bits. Does nothing before the controller exists.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag |= this._log_value;
            if (modelControl != null) modelControl.log_start(lognaming, flag);
        }

        /// <summary>
        /// Unsubscribes before aborting and nulling anything. Drawing callbacks still queued on the
        /// dispatcher see the null _api and return.
        /// </summary>
        public void Close()
        {
            if (_ispFeed != null) _ispFeed._vm_message_handler -= new View.FeedImage._message_handler(vm_message);
            if (modelControl != null) modelControl.AbortThread();
            if (t != null)
            {
                t.Close();
                t = null;
            }

            modelControl = null;
            wb_filterImage = null;
            wb_segmentationImage = null;
            _ispFeed = null;
            _api = null;
        }

        /// <summary>
        /// Clears the array references held by the DataToDraw object so its buffers can be
        /// collected. Setting the parameters to null changes only the local copies.
        /// </summary>
        private void _free_message_memory(byte[] val, Common.DataToDraw dataToDraw)
        {
            if (dataToDraw != null)
            {
                dataToDraw._UIFloatArray = null;
                dataToDraw._SubUI_BGRArray3 = null;
                dataToDraw._SubUI_BGRArray = null;
                dataToDraw._UIBGRArray = null;
            }
            dataToDraw = null;
            val = null;
        }

        /// <summary>
        /// For parallel images, drawing runs later on the UI dispatcher. The message is freed
        /// inside that callback after drawing rather than here. Every other handled type frees it
        /// right away.
        /// </summary>
        private void vm_message(int type, byte[] val, Common.DataToDraw dataToDraw)
        {
            switch (type)
            {
                case TypeNumberImageReady:
                    _framecount_number++;
                    _free_message_memory(val, dataToDraw);
                    break;
                case TypeParallelImageReady:
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (_api == null) return;
                        if (dataToDraw == null) return;
                        // The native-size bitmap is filled from _UIBGRArray, and the map from
                        // _SubUI_BGRArray.
                        _api.fillparalleldraw(_ori_width, _ori_height, ref wb_segmentationImage, dataToDraw._UIBGRArray);
                        _api.fillparalleldraw(mapwidth, mapheight, ref wb_filterImage, dataToDraw._SubUI_BGRArray);
                        SegmentationImage = wb_segmentationImage;
                        FilterImage = wb_filterImage;
                        _free_message_memory(val, dataToDraw);
                    }));
                    break;
                case TypeNumberReportDataReady:
                    _reportrate_number++;
                    _free_message_memory(val, dataToDraw);
                    break;
                case TypelogReady:
                    // Expects a non-null dataToDraw carrying logval. The value is cast to uint and
                    // passed with the checkbox bits.
                    UInt32 result = (UInt32)dataToDraw.logval;
                    Log_En(result);
                    _free_message_memory(val, dataToDraw);
                    break;
                case TypeuserprefixReady:
                    modelControl.userprefix(1, dataToDraw.str);
                    _free_message_memory(val, dataToDraw);
                    break;
                case TypeFirmwareVersion:
                    // Builds four little-endian 32-bit words from bytes 0 to 15. Bytes 01 00 00 00
                    // give 1. Bytes 16 and 17 are shown as two-digit numbers, and the dialog
                    // appears only when the config exception_show setting is "y".
                    UInt32 _a = (UInt32)(val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24));
                    UInt32 _t = (UInt32)(val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24));
                    UInt32 _c = (UInt32)(val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24));
                    UInt32 _e = (UInt32)(val[12] + (val[13] << 8) + (val[14] << 16) + (val[15] << 24));
                    string str1 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                    string str2 = "ostrap = 0x" + _a.ToString("D2") + "\r\nitype   = 0x" + _t.ToString("X8") + "\r\nipc      = 0x" + _c.ToString("X8") + "\r\neva     = 0x" + _e.ToString("X8") + "\r\n";
                    string str3 = "ErrorMessage";
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                    MessageBox.Show(str1 + str2, str3);
                    _free_message_memory(val, dataToDraw);
                    break;
                case TypeFaceReady:
                    // A face result switches the controller to the idle script.
                    modelControl.modeswitch(@"Asc//1_Enter_Idle.asc");
                    _free_message_memory(val, dataToDraw);
                    break;
                // These types are not handled or freed here, but they are still forwarded to the
                // feed below.
                case TypeFaceImageReady:
                    break;
                case TypeSkeletonReady:
                    break;
                case TypeHandkpReady:
                    break;
                case TypeBoundingBoxesReady:
                    break;
            }

            // Every type except log and user-prefix messages is forwarded, including the parallel
            // image whose drawing is still queued.
            if (_ispFeed != null) 
                if (type != TypelogReady && type != TypeuserprefixReady)
                    _ispFeed.vm_message_receive(type, val, dataToDraw);
        }

         /// <summary>
         /// Takes a snapshot of both counters and resets them. The first tick shows the raw counts.
         /// Later ticks scale each count to a one-second rate. For example, 95 reports over 1050 ms
         /// give 95*10000/1050 = 904.76, then 90.476, which rounds to 90. The rate labelled Frame
         /// Rate comes from framecount, and Report Rate comes from reportrate.
         /// </summary>
         public void _Update_FPS_RPS(object source, System.Timers.ElapsedEventArgs e)
        {
            System.DateTime oldetime = System.DateTime.Now;
            long elapsedTicks = oldetime.Ticks - oldelapsedTicks;
            System.TimeSpan elapsedSpan = new System.TimeSpan(elapsedTicks);
            double elapsedMS = elapsedSpan.TotalMilliseconds;
            _time_elaps++;
            uint reportrate = _reportrate_number;
            uint framecount = _framecount_number;
            double fpsData = 0;
            double rpsData = 0;
            _reportrate_number = 0;
            _framecount_number = 0;
            if (oldelapsedTicks == 0)
            {
                fpsData = reportrate / 1;
                rpsData = framecount / 1;
            }
            else
            {
                // Guards against division by zero when two ticks report the same time.
                if (elapsedMS == 0) elapsedMS = 1000.0;
                fpsData = reportrate * 1000u * 10 / elapsedMS;
                rpsData = framecount * 1000u * 10 / elapsedMS;
                // Rounds to a whole number, so the F1 format always ends in .0.
                fpsData = Math.Round(fpsData / 10.0);
                rpsData = Math.Round(rpsData / 10.0);
            }
            // Saved as the start of the next interval.
            oldelapsedTicks = oldetime.Ticks;

            FrameCount = "Frame Rate: " + rpsData.ToString("F1") + " ,Report Rate: " + fpsData.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
        }

        public ImageSource SegmentationImage
        {
            get { return _SegmentationImage; }
            set
            {
                this.RaisePropertyChanged(ref _SegmentationImage, value, nameof(SegmentationImage));
            }
        }

        public ImageSource FilterImage
        {
            get { return _filterimage; }
            set { this.RaisePropertyChanged(ref _filterimage, value, nameof(FilterImage)); }
        }

        public string MessageString
        {
            get { return _messagestring; }
            set { 
                this.RaisePropertyChanged(ref _messagestring, value, nameof(MessageString));
                // Once the text passes 10000 characters, the backing field is emptied after the
                // change notice without a new notice. The next get then returns an empty string.
                if (this._messagestring.Length > 10000) { this._messagestring = ""; }
            }

        }

        /// <summary>
        /// Toggles EN_BIT1_EnRtc in _log_value and sends the updated flags to the controller at
        /// once.
        /// </summary>
        public bool MessageBox_MsgEn{
            get { return _MessageBox_MsgEn; }
            set
            {
                this.RaisePropertyChanged(ref _MessageBox_MsgEn, value, nameof(MessageBox_MsgEn));
                if (_MessageBox_MsgEn) _log_value |= EN_BIT1_EnRtc;
                else _log_value &= ~(uint)EN_BIT1_EnRtc;

                Log_En(_log_value);
            }
        }

        /// <summary>
        /// Toggles EN_BIT3_EnParallelData in _log_value and sends the updated flags to the
        /// controller at once.
        /// </summary>
        public bool MessageBox_ParallelEn
        {
            get { return _MessageBox_ParallelEn; }
            set
            {
                this.RaisePropertyChanged(ref _MessageBox_ParallelEn, value, nameof(MessageBox_ParallelEn));
                if (_MessageBox_ParallelEn) _log_value |= EN_BIT3_EnParallelData;
                else _log_value &= ~(uint)EN_BIT3_EnParallelData;

                Log_En(_log_value);
            }
        }

        /// <summary>
        /// Set once a second by the timer, or by the constructor with the load failure text.
        /// </summary>
        public String FrameCount
        {
            get { return _framecount; }
            set { this.RaisePropertyChanged(ref _framecount, value, nameof(FrameCount)); }
        }
        public int ImageWidth
        {
            get { return _imagewidth; }
            set { this.RaisePropertyChanged(ref _imagewidth, value, nameof(ImageWidth)); }
        }
        public int ImageHeight
        {
            get { return _imageheight; }
            set { this.RaisePropertyChanged(ref _imageheight, value, nameof(ImageHeight)); }
        }

        public System.Windows.Visibility Frame1_Visibility
        {
            get { return _frame1_visibility; }
            set { this.RaisePropertyChanged(ref _frame1_visibility, value, nameof(Frame1_Visibility)); }
        }

        public int ImageWidth_Special
        {
            get { return _imagewidth_special; }
            set { this.RaisePropertyChanged(ref _imagewidth_special, value, nameof(ImageWidth_Special)); }
        }
        public int ImageHeight_Sepcial
        {
            get { return _imageheight_special; }
            set { this.RaisePropertyChanged(ref _imageheight_special, value, nameof(ImageHeight_Sepcial)); }
        }
    }
}
