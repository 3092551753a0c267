/*
 * Backs a WPF page that shows a camera's video, detection boxes, a motion map and status LEDs, fed
 * by messages from a ModelControl and from optional FeedImage and Splitwindow objects. The
 * constructor sizes every bitmap from the driver frame size, builds ModelControl flags from the
 * chosen script name, starts that script and registers the status registers to monitor. vm_message
 * handles each message by its type code. It queues most drawing onto the WPF dispatcher, counts
 * frames and reports for a one-second timer, and passes messages on to the feed and split window.
 * Close stops the model thread and timer. Nulling _api there makes updates still queued on the
 * dispatcher return without drawing.
 */
using System;
using System.Linq;
using TheRFramework.Utilities;

using System.Windows.Media;
using System.Timers;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using Verification.Common;
using Verification.Model;
using Verification.View;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Runtime.InteropServices;


using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Runtime.CompilerServices;
using System.CodeDom;

namespace Verification.ViewModels
{
    /// <summary>
    /// Holds the model, bitmaps, counters and bindable properties of one page. An instance whose
    /// constructor returned early keeps only the default field values.
    /// </summary>
    class PageSMotionDetectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared page context, used for driver size and image bits, register access under
        /// ShareGetLock, scaling, thickness and configuration. It stays null if the constructor
        /// returned early.
        /// </summary>
        PageViewModels _pageshare;
        /// <summary>
        /// Created after all bitmaps in the constructor and subscribed with vm_message as its
        /// handler; Close aborts its thread and drops the reference.
        /// </summary>
        ModelControl modelControl;

        /// <summary>
        /// timer for fps/rate display
        /// </summary>
        private System.Timers.Timer t;

        /// <summary>
        /// 畫圖用WriteableBitmap，一個是阿偶，一個是 黃綠藍，一個是動態格
        /// </summary>
        public WriteableBitmap wb_parallel, wb_rectimage, wb_segmentationimage, wb_ispmotion;
        /// <summary>
        /// Receives the small frames of message type 21, sized _special_frame_width by
        /// _special_frame_height (80x60), apart from the full-size wb_parallel.
        /// </summary>
        public WriteableBitmap wb_parallel_special_frame;

        /// <summary>
        /// Register address of the S-motion state byte; vm_message finds its value in type 5
        /// address/value pairs and tests bits 0x1, 0x4 and 0x40.
        /// </summary>
        public const byte SMOTION_STATUS = 0x7d;
        /// <summary>
        /// Register address watched on monitor 5; a value of 1 in a type 5 message shows a message
        /// box with the elapsed seconds.
        /// </summary>
        public const byte WATCHDOG_STATUS = 0x41;
        /// <summary>
        /// Register read once in the constructor when a split window is present; bit 0x20 of its
        /// value lights LED_CamAlive.
        /// </summary>
        const byte CAMERA_ALIVE = 0x3c;

        Verification.View.TestView testView;

        /// <summary>
        /// Created only when a split window is passed in; they switch the model to the sensor 5
        /// script or to idle.
        /// </summary>
        public CommandParam<string> SetM5Capture { get; set; }
        public CommandParam<string> SetM5Disable { get; set; }

        private ImageSource _SegmentationImage;
        private ImageSource _rectImage;
        private ImageSource _parallel;
        private ImageSource _Parallel_Special;

        private string _messagestring;
        private string _framecount;
        private int _imagewidth;
        private int _imageheight;

        private int _imagewidth_special;
        private int _imageheight_special;

        /// <summary>
        /// Driver frame size, replaced in the constructor by GetDriverWidth/GetDriverHeight; every
        /// full-size bitmap and drawing call uses it.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;
        /// <summary>
        /// Display size derived from the driver size; for sources wider than 320 the width becomes
        /// 640. ImageWidth/ImageHeight multiply it by the page scaling.
        /// </summary>
        private int _show_width = 320;
        private int _show_height = 240;

        private string _teststring;

        CommonDrawFunc _api = new CommonDrawFunc();
        /// <summary>
        /// Last ImageScalingResult applied to ImageWidth/ImageHeight; the type 0 handler compares
        /// against it so the size is recomputed only when the scaling changes.
        /// </summary>
        double _scaling = 1;
        /// <summary>
        /// Frames (type 2) and reports (type 4) counted since the last timer tick; _Update_FPS_RPS
        /// reads and resets both.
        /// </summary>
        uint _framecount_number = 0;
        uint _reportrate_number = 0;
        /// <summary>
        /// Number of timer ticks, one per second while the timer runs; shown in FrameCount and in
        /// the watchdog message box.
        /// </summary>
        uint _time_elaps = 0;
        /// <summary>
        /// DateTime ticks of the previous timer tick; 0 means no tick yet, which makes the first
        /// rate the raw count.
        /// </summary>
        long oldelapsedTicks = 0;
        /// <summary>
        /// Set to 1 once the model has been asked for the small 80x60 stream outside detection
        /// mode, so change_parallelsize is not resent on every status message.
        /// </summary>
        int _internal_parallel_darkflag = 0;
        string lognaming = "S-motion+Detection";
        /// <summary>
        /// Optional image feed; its messages also arrive at vm_message, which passes most message
        /// types on to it.
        /// </summary>
        FeedImage _ispFeed = null;
        /// <summary>
        /// Sensor number from the last type 24 message, starting at 1; sent to the split window
        /// together with detection results.
        /// </summary>
        byte g_sensor_num = 1;

        /// <summary>
        /// Display，contral view part，ex: 畫面要怎麼顯示
        /// </summary>
        Splitwindow _splitwindow = null;
        /// <summary>
        /// Size and bit depth requested from the model with change_parallelsize when the state
        /// leaves detection mode.
        /// </summary>
        int _special_frame_width = 80;
        int _special_frame_height = 60;
        int _special_frame_bits = 8;

        /// <summary>
        /// Size of the motion map bitmap; the constructor keeps 80x60 only when the driver size
        /// fits it exactly, and otherwise uses 160x90.
        /// </summary>
        int mapwidth = 80;// _ori_width/4;
        int mapheight = 60;// _ori_height/4;
        /// <summary>
        /// Size of the box canvas; the constructor reduces the driver size by a whole ratio so the
        /// canvas is at most 320 wide.
        /// </summary>
        int _scalewidth = 320;
        int _scaleheight = 240;// _ori_height/4;
        /// <summary>
        /// Detection messages appended since the text was last cleared in the drawTypes 3 path;
        /// once it passes 200 the text restarts.
        /// </summary>
        int _message_count = 0;
        int _test_counter = 0;
        /// <summary>
        /// Logging bits set by the checkboxes, 0x2 for messages and 0x8 for parallel frames; Log_En
        /// ORs them into every log_start flag.
        /// </summary>
        uint _log_value = 0;

        private bool _MessageBox_MsgEn = false;
        private bool _MessageBox_ParallelEn = false;

        private SolidColorBrush _Color_Motion = Brushes.Gray;
        private SolidColorBrush _Color_FastLearn = Brushes.Gray;
        private SolidColorBrush _Color_Detection = Brushes.Gray;
        private SolidColorBrush _Color_Detected = Brushes.Gray;
        private SolidColorBrush _LED_CamAlive = Brushes.Gray;


        private Visibility _CAM_5_Visivility = Visibility.Collapsed;
        private Visibility _frame1_visibility = Visibility.Hidden;
        private Visibility _frame2_visibility = Visibility.Hidden;

        /// <summary>
        /// True at start; setting it starts or stops ModelControl's register monitoring.
        /// </summary>
        private bool _StatusPolling = true;

        private string _Label1 = "Motion Mode";
        private string _Label2 = "FastLearn Mode";
        private string _Label3 = "PD/FD Mode";
        private string _Label4 = "PD/FD Detected";
        private string _Label5 = "StatusDisplay";

        private Visibility _Item1 = Visibility.Visible;
        private Visibility _Item2 = Visibility.Visible;
        private Visibility _Item3 = Visibility.Visible;
        private Visibility _Item4 = Visibility.Visible;
        private Visibility _Item5 = Visibility.Visible;

        private bool testCheck0 = false;
        private bool testCheck1 = false;
        

        /// <summary>
        /// Sizes must be known before the bitmaps are made, and modelControl must exist before
        /// add_monitor is called for status and split window registers. aIspFeed and asplitwindow
        /// may be null.
        /// </summary>
        public PageSMotionDetectionViewModel(PageViewModels pageshare, UIlayerDef uIlayerDef, FeedImage aIspFeed, Splitwindow asplitwindow)
        {
            //主程式一開始來到的script

            uint flags = 0;
            // Used when the page context names no script; when it does, that name is looked up
            // under the Asc folder instead.
            string _cur_ascfilename = "Asc//1_Enter_S-motion+Detection.asc";

            bool launch_fd = false;

            if (pageshare._ascfilename != "")
                _cur_ascfilename = "Asc//" + pageshare._ascfilename;

            // If the script is missing, the constructor returns before any bitmap, timer or
            // ModelControl is created. Close(), Log_En() and StatusPolling check for null. The
            // error text is suppressed only when the name is "idle", in any letter case.
            if (!File.Exists(_cur_ascfilename))
            {
                if (pageshare._ascfilename.ToLower() != "idle")
                    FrameCount = "Faile to Load " + _cur_ascfilename;
                return;
            }

            // Frame2_Visibility, copied here, later decides whether status registers are monitored
            // and whether type 5 messages change the LEDs.
            Frame1_Visibility = uIlayerDef.f1_visibility;
            Frame2_Visibility = uIlayerDef.f2_visibility;
            lognaming = uIlayerDef.logname;

            _pageshare = pageshare;

            /*
             * default  image size : 320 x 240 -> 640 x 480 : Preview Size
             * Different size : read current default registers
             */
            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();

            // Small sources are zoomed by a whole factor toward 640. 320x240 gives 2 and 640x480,
            // 160x120 gives 4 and 640x480, and a 200-wide source gives 3 and 600 wide.
            if (_ori_width <= 320)
            {
                int zoomx = 640 / _ori_width;
                _show_width = zoomx * _ori_width;
                _show_height = zoomx * _ori_height;
            }
            else
            {
                // Wider sources are scaled to a 640 display width: 1280 gives s = 2, 800 gives
                // s = 1.25, and 400 gives s = 0.625.
                float s = _ori_width / 640f;
                _show_width = (int)(_ori_width / s);
                _show_height = (int)(_ori_height / s);
            }
            
            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);
            ImageHeight = _show_height;
            ImageWidth = _show_width;
            // Full frames are drawn at driver resolution in 24-bit BGR; scaling for display is
            // left to ImageWidth/ImageHeight.
            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
            wb_parallel_special_frame = new WriteableBitmap(_special_frame_width, _special_frame_height, 96, 96, 
                    System.Windows.Media.PixelFormats.Bgr24, null);

            // The special frame is shown at the full display size, not at its 80x60 pixel size.
            ImageWidth_Special = _show_width;
            ImageHeight_Sepcial = _show_height;
            

            // Integer ratio again: 640x480 gives 640/320 = 2 and a 320x240 box canvas. A width
            // that is not a multiple of 320 rounds the divisor up (960 gives 3, 800 gives 3).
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

            // The box canvas is 32-bit with alpha, unlike the 24-bit frames. _api gets the same
            // size so fillrectdraw matches it, and object numbering stays off unless the Detection
            // script turns it on below.
            wb_rectimage = new WriteableBitmap(_scalewidth, _scaleheight, 96, 96, PixelFormats.Bgra32, null);
            _api._Set_ARGB_Size(_scalewidth, _scaleheight);
            _api._SetObjectNumDisplay(0);
            wb_segmentationimage = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);


            // 320x240 and 640x480 pass this test (4*60 = 240, 8*60 = 480). 1280x720 gives 16*60 =
            // 960, not 720, so the map becomes 160x90.
            if ((_ori_width / mapwidth) * mapheight != _ori_height)
            {
                mapwidth = 160;
                mapheight = 90;
            }
            wb_ispmotion = new WriteableBitmap(mapwidth, mapheight, 96, 96, PixelFormats.Bgra32, null);

            // Only an exact script name picks extra model flags or a page layout. Detection_Plus
            // renames the first two LEDs, hides the other three and skips status monitoring.
            switch (_pageshare._ascfilename)
            {
                case "1_Enter_Segmentation.asc": flags += 0x0400; flags += 0x80; break;
                case "1_Enter_Skeleton.asc": flags += 0x0400; flags += 0x100; break;
                case "1_Enter_Skeleton_Plus.asc": flags += 0x0400; flags += 0x300; break;
                case "1_Enter_Detection.asc": _api._SetObjectNumDisplay(1); break;
                case "1_Enter_Detection_Plus.asc":
                    Item3 = Visibility.Collapsed;
                    Item4 = Visibility.Collapsed;
                    Item5 = Visibility.Collapsed;
                    Label1 = "Human presence";
                    Label2 = "Attention";
                    launch_fd = true;
                    break;
                default: break;
            }
            // Bit 4 follows the notify method and bit 8 a valid fx3feed driver; bit 2 marks a
            // split window. ModelControl gets bits 1 and 0x200 in every case.
            if (_pageshare.DisplayCurrentNotifyMethod()) flags += 4;
            if (_pageshare.CheckDriverValid("fx3feed") == 1) flags += 8;

            if (asplitwindow != null) flags |= 2;

            modelControl = new ModelControl(_pageshare, 1 | flags | 0x200);
            modelControl._vm_message_handler += new ModelControl._message_handler(vm_message);
            modelControl.modeswitch(_cur_ascfilename);

            // Status registers are watched only when the second frame is visible, the same
            // condition under which type 5 messages change the LEDs.
            if (Frame2_Visibility == Visibility.Visible)
            {
                if (!launch_fd)
                {
                    modelControl.add_monitor(0, SMOTION_STATUS);
                    modelControl.add_monitor(5, WATCHDOG_STATUS);
                }
            }

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so _Update_FPS_RPS runs
            // off the UI thread once per second until Close.
            t = new System.Timers.Timer(1000); // 1 seconds
            t.Elapsed += new ElapsedEventHandler(_Update_FPS_RPS);
            t.AutoReset = true;
            t.Enabled = true;

            // Feed messages also go through vm_message; Close removes this handler.
            _ispFeed = aIspFeed;
            if (_ispFeed != null)
                aIspFeed._vm_message_handler += new FeedImage._message_handler(vm_message);

            _splitwindow = asplitwindow;
            if (_splitwindow != null)
            {
                CAM_5_Visivility = Visibility.Visible;
                uint tmp = 0;
                SetM5Capture = new CommandParam<string>(requestcapture);
                SetM5Disable = new CommandParam<string>(requestdisable);
                // The camera-alive register value is handed to the split window as a one-byte type
                // 27 message.
                tmp = _pageshare.ShareRegisterRead(CAMERA_ALIVE);
                asplitwindow._vm_message_handler += new Splitwindow._message_handler(vm_message);
                byte[] val = new byte[1];
                val[0] = (byte)tmp;
                asplitwindow.vm_message_receive(27, val, null);
                if ((tmp & 0x20) != 0)
                {
                    LED_CamAlive = Brushes.Lime;
                }
                // Adds 22 monitor entries: 0x3F, the S-motion state, and four consecutive
                // registers from each of 0x44, 0x48, 0x4C, 0x60 and 0x64.
                modelControl.add_monitor(0, 0x3F);
                modelControl.add_monitor(0, SMOTION_STATUS);
                for (int j = 0; j < 4; j++)
                {
                    modelControl.add_monitor(0, 0x44 + j);
                    modelControl.add_monitor(0, 0x48 + j);
                    modelControl.add_monitor(0, 0x4C + j);
                    modelControl.add_monitor(0, 0x60 + j);
                    modelControl.add_monitor(0, 0x64 + j);
                }
            }
        }


        /// <summary>
        /// Starts logging under lognaming. The flag is combined with the checkbox bits in
        /// _log_value and, when there is a split window, bit 0x10. Type 18 and 24 messages and both
        /// checkbox setters call it.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag |= (uint)_log_value;
            if (_splitwindow != null) flag |= 0x10;
            if (modelControl != null)
                modelControl.log_start(lognaming, flag);
        }

        /// <summary>
        /// Release
        /// </summary>
        public void Close()
        {
            // Delegate removal matches on target and method, so a new delegate for vm_message
            // removes the one added in the constructor.
            if (_ispFeed != null) _ispFeed._vm_message_handler -= new FeedImage._message_handler(vm_message);
            if (modelControl != null)
                modelControl.AbortThread();
            if (t != null)
            {
                t.Close();
                t = null;
            }
            // Queued dispatcher updates test _api first and return when it is null, so they do not
            // draw into the released bitmaps.
            wb_parallel = null;
            wb_rectimage = null;
            wb_segmentationimage = null;
            wb_ispmotion = null;
            modelControl = null;
            _splitwindow = null;
            wb_parallel_special_frame = null;
            _ispFeed = null;
            _api = null;
        }

        /// <summary>
        /// Drops the pixel and float arrays held by a message once its update is done, so a large
        /// frame is not kept alive through the DataToDraw object.
        /// </summary>
        void _free_message_memory(byte[] val, DataToDraw dataToDraw)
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
        /// Recevies msg from di, updates UI controls, and sends msg to helper modules.
        /// </summary>
        /// <param name="type">message type</param>
        /// <param name="val">message value byte[]</param>
        /// <param name="dataToDraw">struct for drawing.</param>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            // Types: 11 detection results, 0 full frame, 21 small frame, 2 frame counted, 20
            // segmentation, 5 status pairs, 4 report counted, 18 log, 19 user prefix, 23 firmware
            // exception, 24 sensor switch, 26 idle. Drawing runs later on the UI thread through
            // BeginInvoke, while counters, status LEDs and model calls run on the calling thread.
            switch (type)
            {
                case 11: // detection results
                    // drawTypes 3 is tested for equality first, so it never reaches the bit 2
                    // branch. Other values with bit 2 set, such as 2 or 6, take the second branch,
                    // and values with neither bit only go on to the split window when bit 1 is
                    // set.
                    if (dataToDraw.drawTypes == 3)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            string str = "";
                            if (_api == null) return;

                            if (_messagestring != null)
                            {
                                // Only this path resets the log text by count: after more than 200
                                // messages the next one starts a fresh text. MessageString's
                                // setter also clears it past 10000 characters.
                                if (_message_count > 200)
                                {
                                    _messagestring = "";
                                    _message_count = 0;
                                }
                            }
                            int bRetv;
                            // One fixed-width line per region; each region's Thickness is set from
                            // the page before the boxes are drawn.
                            for (int i = 0; i < dataToDraw.regDataArray.Count; i++)
                            {
                                str += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                    i.ToString(), dataToDraw.regDataArray[i].X, dataToDraw.regDataArray[i].Y, dataToDraw.regDataArray[i].Width, dataToDraw.regDataArray[i].Height, dataToDraw.regDataArray[i].classtype, dataToDraw.regDataArray[i].conf);
                                dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                            }
                            _messagestring += string.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), str);

                            bRetv = 1;
                            // The whole ratio of driver to canvas width scales the boxes down,
                            // e.g. 640/320 = 2; for a 320-wide source it is 1.
                            _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
                            RectImage = wb_rectimage;

                            // The motion map is drawn at map size from _UIBGRArray;
                            // SegmentationImage is replaced only when fillparalleldraw returns 0.
                            bRetv = _api.fillparalleldraw(mapwidth, mapheight, ref wb_ispmotion, dataToDraw._UIBGRArray);
                            if (bRetv == 0)
                                SegmentationImage = wb_ispmotion;
                            _message_count++;
                            MessageString = _messagestring;

                            // The detected LED follows only the first region: lime when its width
                            // is nonzero, gray when it is zero or when there are no regions.
                            if (dataToDraw.regDataArray.Count>0)
                            {
                                if (dataToDraw.regDataArray[0].Width != 0)
                                    Color_Detected = Brushes.Lime;
                                else
                                    Color_Detected = Brushes.Gray;
                            }else
                                Color_Detected = Brushes.Gray;


                            // Clears the message arrays at the end of the queued update, after
                            // both drawings have used them.
                            _free_message_memory(val, dataToDraw);
                        }), new object[] { });
                    }
                    else if ((dataToDraw.drawTypes & 2) != 0)
                    {
                        // Same listing and box drawing as above, without the count reset or the
                        // motion map; this text is bounded only by MessageString's 10000-character
                        // limit.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            string str = "";
                            if (_api == null) return;

                            for (int i = 0; i < dataToDraw.regDataArray.Count; i++)
                            {
                                str += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                    i.ToString(), dataToDraw.regDataArray[i].X, dataToDraw.regDataArray[i].Y, dataToDraw.regDataArray[i].Width, dataToDraw.regDataArray[i].Height, dataToDraw.regDataArray[i].classtype, dataToDraw.regDataArray[i].conf);
                                dataToDraw.regDataArray[i].Thickness = _pageshare.Thickness;
                            }
                            _messagestring += string.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), str);

                            _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
                            RectImage = wb_rectimage;
                            MessageString = _messagestring;

                            // In the Detection_Plus layout the first two LEDs read human presence
                            // and attention, so this script updates them instead of
                            // Color_Detected.
                            if (_pageshare._ascfilename == "1_Enter_Detection_Plus.asc")
                            {
                                # region Update Color Flags
                                if (dataToDraw.regDataArray.Count > 0)
                                {
                                    if (dataToDraw.regDataArray[0].Width != 0)
                                        Color_Motion = Brushes.Lime;
                                    else
                                        Color_Motion = Brushes.Gray;

                                    //flag to find out larger area
                                    int idx = 0;
                                    // Picks the largest class 1 region by width times height, and
                                    // ties keep the earlier index. Example: class 1 areas of 100
                                    // at index 1 and 400 at index 3 give idx 3.
                                    uint w_h = 0;
                                    for (int i = 0; i < dataToDraw.regDataArray.Count; i++)
                                    {
                                        if (dataToDraw.regDataArray[i].classtype == 1)
                                        {
                                            if (w_h < dataToDraw.regDataArray[i].Width * dataToDraw.regDataArray[i].Height)
                                            {
                                                w_h = (uint) (dataToDraw.regDataArray[i].Width * dataToDraw.regDataArray[i].Height);
                                                idx = i;
                                            }
                                        }
                                    }
                                    
                                    // idx stays 0 when no class 1 region has a positive area, so
                                    // this test then checks region 0 itself and stays gray unless
                                    // it is class 1.
                                    if (dataToDraw.regDataArray[idx].classtype == 1)
                                    {
                                        // Attention is lit when the absolute yaw of that region is
                                        // below the configured threshold; a yaw exactly at the
                                        // threshold stays gray.
                                        if (Math.Abs(dataToDraw.regDataArray[idx].yaw) < _pageshare._configparser._miscsetting._detectionplus_threshold)
                                            Color_FastLearn = Brushes.Lime;
                                        else
                                            Color_FastLearn = Brushes.Gray;
                                    }
                                    else
                                        Color_FastLearn = Brushes.Gray;
                                }
                                else
                                {
                                    Color_Motion = Brushes.Gray;
                                    Color_FastLearn = Brushes.Gray;
                                }
                                #endregion Update Color Flags
                            }
                            else
                            {
                                if (dataToDraw.regDataArray.Count > 0)
                                {
                                    if (dataToDraw.regDataArray[0].Width != 0)
                                        Color_Detected = Brushes.Lime;
                                    else
                                        Color_Detected = Brushes.Gray;
                                }
                                else
                                    Color_Detected = Brushes.Gray;
                            }
                            _free_message_memory(val, dataToDraw);
                        }), new object[] { });
                    }
                    break;

                case 0: // parallel image
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        int bRetv = 1;
                        if (_api == null) return;

                        // Draws the full frame at driver size. Parallel is replaced only when the
                        // draw returns 0, but the size update below runs either way.
                        bRetv = _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);

                        // Display size follows the page scaling, e.g. 640x480 at 1.5 gives 960x720
                        // and the text "960 x 720"; the int cast drops fractions.
                        if (_scaling != _pageshare.ImageScalingResult)
                        {
                            ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                            ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);
                            _scaling = _pageshare.ImageScalingResult;
                            _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                        }
                        if (bRetv == 0)
                            Parallel = wb_parallel;
                        _free_message_memory(val, dataToDraw);
                    }), new object[] { });
                    break;

                case 21: // special (dark) parallel frame
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_api == null) return;

                        // The draw result is not checked here; Parallel_Special is set after every
                        // type 21 message.
                        _api.fillparalleldraw(_special_frame_width, _special_frame_height, ref wb_parallel_special_frame, val);
                        Parallel_Special = wb_parallel_special_frame;
                        _free_message_memory(val, dataToDraw);
                    }), new object[] { });
                    break;

                // Only counted here; the timer turns the count into the frame rate.
                case 2: // image received
                    _framecount_number++;
                    break;


                case 20: // segmentation image
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (_api == null) return;
                        if (dataToDraw == null) return;
                        int bRetv = 1;
                        bRetv = _api.fillparalleldraw(_ori_width, _ori_height, ref wb_segmentationimage, dataToDraw._UIBGRArray);
                        // Parallel is cleared even when the draw fails, and SegmentationImage then
                        // keeps its previous image.
                        Parallel = null;
                        if (bRetv == 0)
                            SegmentationImage = wb_segmentationimage;

                        _free_message_memory(val, dataToDraw);
                    }), new object[] { });
                    break;

                case 5: // status registers, address/value pairs
                    byte STATE = 0, stateedge = 0;
                    // val holds address/value byte pairs, read with no length check, so it has to
                    // have an even length. When the state register appears more than once, the
                    // last pair wins.
                    for (int i = 0; i < val.Length; i += 2)
                    {
                        if (val[i] == SMOTION_STATUS)
                        {
                            STATE = val[i + 1];
                            if (Frame2_Visibility == Visibility.Visible)
                                stateedge = 1;
                        }
                        if (val[i] == WATCHDOG_STATUS)
                        {
                            // MessageBox.Show blocks the thread that delivered this message until
                            // the box is closed.
                            if (val[i + 1] == 1)
                                MessageBox.Show("exception@" + _time_elaps.ToString());
                        }
                    }
                    if (stateedge == 1)
                    {
                        // Bit 0x1 marks detection mode. The full-size stream is requested again at
                        // 8 times the driver image bits (3 gives 24), and the small frame is
                        // cleared.
                        if ((STATE & 0x1) != 0)
                        {
                            Color_Motion = Brushes.Gray;
                            Color_FastLearn = Brushes.Gray;
                            Color_Detection = Brushes.Lime;
                            modelControl.change_parallelsize((uint)_ori_width, (uint)_ori_height, (uint)(8 * _pageshare.GetDriverImageBits()));
                            Parallel_Special = null;
                            _internal_parallel_darkflag = 0;
                        }
                        else
                        {
                            // Outside detection mode, bit 0x4 chooses lime over yellow for motion.
                            // Bit 0x40 only turns fast learn lime; it does not gray it here.
                            if ((STATE & 0x4) != 0)
                                Color_Motion = Brushes.Lime;
                            else
                                Color_Motion = Brushes.Yellow;
                            if ((STATE & 0x40) != 0)
                                Color_FastLearn = Brushes.Lime;
                            Color_Detection = Brushes.Gray;
                            // A lime detected LED was set by a type 11 message after the last
                            // switch, so it is grayed and the dark flag reset so the small stream
                            // is requested again.
                            if (Color_Detected == Brushes.Lime)
                            {
                                Color_Detected = Brushes.Gray;
                                _internal_parallel_darkflag = 0;
                            }
                            // The switch to the 80x60, 8-bit stream happens once per stay outside
                            // detection mode, not on every status message; the full video and
                            // boxes are cleared first.
                            if (_internal_parallel_darkflag == 0)
                            {
                                _internal_parallel_darkflag = 1;
                                RectImage = null;
                                Parallel = null;
                                modelControl.change_parallelsize((uint)_special_frame_width, (uint)_special_frame_height, (uint)_special_frame_bits);
                            }
                        }
                    }

                    _free_message_memory(val, dataToDraw);
                    break;

                case 4: // motion change
                    _reportrate_number++;
                    _free_message_memory(val, dataToDraw);
                    break;

                // The log value from the message goes to Log_En, which adds the checkbox and split
                // window bits.
                case 18: // update log
                    {
                        uint u32value = (uint)dataToDraw.logval;
                        Log_En(u32value);
                    }
                    break;

                // Sets a user prefix from the message text; types 18 and 19 are not passed on to
                // the feed below.
                case 19: modelControl.userprefix(1, dataToDraw.str); break;

                case 23: // firmware exception
                    {
                        // Four 32-bit values read little-endian from bytes 0-15, e.g. bytes 10 00
                        // 00 00 give 16; bytes 16 and 17 form the version, shown as two-digit
                        // numbers.
                        uint otstrap = (uint)(val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24));
                        uint itype = (uint)(val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24));
                        uint ipc = (uint)(val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24));
                        uint eva = (uint)(val[12] + (val[13] << 8) + (val[14] << 16) + (val[15] << 24));
                        string str1 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                        string str2 = "ostrap = 0x" + otstrap.ToString("D2") + "\r\nitype   = 0x" + itype.ToString("X8") + "\r\nipc      = 0x" + ipc.ToString("X8") + "\r\neva     = 0x" + eva.ToString("X8") + "\r\n";
                        string str3 = "ErrorMessage";
                        // The dialog appears only when the configuration setting is exactly "y".
                        if (_pageshare._configparser._miscsetting._exception_show == "y")
                            MessageBox.Show(str1 + str2, str3);
                    }
                    break;
                // The sensor number picks the script, e.g. 2 loads
                // Asc//1_Enter_MultiSensor_Sensor2.asc, and is kept for later split window
                // messages. Logging restarts with a timestamped prefix and bit 0x10.
                case 24: // multi sensor switch
                    g_sensor_num = val[0];
                    modelControl.modeswitch("Asc//1_Enter_MultiSensor_Sensor" + g_sensor_num.ToString() + ".asc");
                    modelControl.userprefix(1, DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff") + "_MultiSensor_Sensor" + g_sensor_num.ToString());
                    Log_En(0x10);
                    break;
                case 26: // enter idle
                    modelControl.modeswitch("Asc//1_Enter_Idle.asc");
                    break;
                
                default: break;
            }
            // Every type except 18 and 19 is passed to the feed after the handling above, while
            // work queued on the dispatcher may still run later.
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
            // The split window gets detection results with bit 1 set as type 25, carrying the
            // current sensor number in one byte, and status pairs unchanged as type 5.
            if (_splitwindow != null)
            {
                if (type == 11)
                {
                    if ((dataToDraw.drawTypes & 1) != 0)
                    {
                        byte[] v = new byte[1];
                        v[0] = g_sensor_num;
                        _splitwindow.vm_message_receive(25, v, dataToDraw);
                    }
                }
                else if (type == 5)
                    _splitwindow.vm_message_receive(type, val, dataToDraw);
            }
        }

        /// <summary>
        /// Turns the frame and report counters into rates, writes FrameCount, and runs the register
        /// read tests whose checkboxes are set.
        /// </summary>
        public void _Update_FPS_RPS(object source, ElapsedEventArgs e)
        {
            DateTime dt = DateTime.Now;
            Int64 elapsedTicks = dt.Ticks - oldelapsedTicks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double elaptms = elapsedSpan.TotalMilliseconds;
            _time_elaps++;

            // Counts are copied and then reset so each tick covers one interval.
            uint report_rate = _reportrate_number;
            uint frame_rate = _framecount_number;
            double fps = 0, rrp = 0;
            _reportrate_number = 0;
            _framecount_number = 0;
            // The first tick has no previous time, so the raw counts are used as per-second rates.
            if (oldelapsedTicks == 0)
            {
                fps = report_rate / 1;
                rrp = frame_rate / 1;
            }
            else
            {
                if (elaptms == 0) elaptms = 1000;
                // Rates are rounded to whole numbers: 30 frames over 1005 ms give 300000/1005 =
                // 298.5, /10 = 29.85, rounded to 30 and shown as "30.0". A zero interval counts as
                // 1000 ms.
                fps = report_rate * 1000 * 10 / elaptms;
                rrp = frame_rate * 1000 * 10 / elaptms;
                fps = Math.Round(fps / 10);
                rrp = Math.Round(rrp / 10);
            }
            oldelapsedTicks = dt.Ticks;

            // rrp comes from frame counts and fps from report counts, and each is shown under the
            // matching label.
            FrameCount = "Frame Rate: " + rrp.ToString("F1") + " ,Report Rate: " + fps.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
            // Register read test: reads registers 0 to 127 under the shared lock and adds a
            // counter line; TestString clears itself past 10000 characters.
            if (TestCheck0)
            {
                _pageshare.ShareGetLock();
                for (int i = 0; i < 128; i++)
                    _pageshare.ShareRegisterRead((byte)i);
                _pageshare.ShareReleaseLock();
                _test_counter++;
                string tmp = "Counter = " + _test_counter.ToString("D8") + "\r\n";
                TestString += tmp;
            }
            if (TestCheck1)
            {
                _pageshare.ShareGetLock();
                // Same read on bank 2; the bank is set back to 0 before the lock is released.
                _pageshare.ShareRegisterBankSwitch(2);
                for (int i = 0; i < 128; i++)
                    _pageshare.ShareRegisterRead((byte)i);
                _pageshare.ShareRegisterBankSwitch(0);
                _pageshare.ShareReleaseLock();
                _test_counter++;
                string tmp = "Counter = " + _test_counter.ToString("D8") + "\r\n";
                TestString += tmp;
            }
        }

        void requestcapture(string str)
        {
            byte[] v = new byte[1];

            // Runs for the SetM5Capture command and switches the model to the sensor 5 script.
            modelControl.modeswitch("Asc//1_Enter_MultiSensor_Sensor5.asc");
        }

        /// <summary>
        /// Runs for the SetM5Disable command: the video and boxes are cleared before the model goes
        /// idle.
        /// </summary>
        void requestdisable(string str)
        {
            Parallel = null;
            RectImage = null;
            modelControl.modeswitch("Asc//1_Enter_Idle.asc");
        }
        #region Image Output
        /// <summary>
        /// segmentation image
        /// </summary>
        public ImageSource SegmentationImage
        {
            get
            {
                return _SegmentationImage;
            }
            set
            {
                RaisePropertyChanged(ref _SegmentationImage, value);
            }
        }
        /// <summary>
        /// detection rectangle image
        /// </summary>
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
        /// <summary>
        /// main parrallel video
        /// </summary>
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
        /// <summary>
        /// main parallel Special frame
        /// </summary>
        public ImageSource Parallel_Special
        {
            get
            {
                return _Parallel_Special;
            }
            set
            {
                RaisePropertyChanged(ref _Parallel_Special, value);
            }
        }
        #endregion
        #region Message condiated stuff
        /// <summary>
        /// messages showed at message box
        /// </summary>
        public string MessageString
        {
            get
            {
                return _messagestring;
            }
            set
            {
                RaisePropertyChanged(ref _messagestring, value);
                // The long text is still raised once; the backing field is then emptied so the
                // next append starts fresh.
                if (_messagestring.Length > 10000) _messagestring = "";
            }
        }
        /// <summary>
        /// Checkbox of message enable
        /// </summary>
        public bool MessageBox_MsgEn
        {
            get
            {
                return _MessageBox_MsgEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value);
                // Checkbox bit 0x2 in _log_value; each change restarts logging through Log_En with
                // the updated bits.
                if (_MessageBox_MsgEn) _log_value |= 0x2;
                else _log_value &= ~(0x2u);
                Log_En(_log_value);
            }
        }
        /// <summary>
        /// Checkbox of parallel enable
        /// </summary>
        public bool MessageBox_ParallelEn
        {
            get
            {
                return _MessageBox_ParallelEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_ParallelEn, value);
                // Checkbox bit 0x8, handled the same way as MessageBox_MsgEn.
                if (_MessageBox_ParallelEn) _log_value |= 0x8;
                else _log_value &= ~(0x8u);
                Log_En(_log_value);
            }
        }
        #endregion
        #region frame rate and led controls
        /// <summary>
        /// display framerate, reportrate... on the top of PD page...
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
        /// <summary>
        /// led of motion detection
        /// </summary>
        public SolidColorBrush Color_Motion
        {
            get
            {
                return _Color_Motion;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Motion, value);
            }
        }
        /// <summary>
        /// led of fast learn detection
        /// </summary>
        public SolidColorBrush Color_FastLearn
        {
            get
            {
                return _Color_FastLearn;
            }
            set
            {
                RaisePropertyChanged(ref _Color_FastLearn, value);
            }
        }
        /// <summary>
        /// led of PC/FD detection
        /// </summary>
        public SolidColorBrush Color_Detection
        {
            get
            {
                return _Color_Detection;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Detection, value);
            }
        }
        /// <summary>
        /// led of detected
        /// </summary>
        public SolidColorBrush Color_Detected
        {
            get
            {
                return _Color_Detected;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Detected, value);
            }
        }
        /// <summary>
        /// led of heart biting
        /// </summary>
        public SolidColorBrush LED_CamAlive
        {
            get
            {
                return _LED_CamAlive;
            }
            set
            {
                RaisePropertyChanged(ref _LED_CamAlive, value);
            }
        }
        #endregion

        public Visibility CAM_5_Visivility
        {
            get
            {
                return _CAM_5_Visivility;
            }
            set
            {
                RaisePropertyChanged(ref _CAM_5_Visivility, value);
            }
        }
        /// <summary>
        /// Display width: _show_width times the page scaling, set in the constructor and on scaling
        /// changes in the type 0 handler.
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
        public Visibility Frame1_Visibility
        {
            get
            {
                return _frame1_visibility;
            }
            set
            {
                RaisePropertyChanged(ref _frame1_visibility, value);
            }
        }
        public Visibility Frame2_Visibility
        {
            get
            {
                return _frame2_visibility;
            }
            set
            {
                RaisePropertyChanged(ref _frame2_visibility, value);
            }
        }
        public bool StatusPolling
        {
            get
            {
                return _StatusPolling;
            }
            set
            {
                RaisePropertyChanged(ref _StatusPolling, value);
                // modelControl may be null when the constructor returned early. Turning polling
                // off grays motion, detection and fast learn but leaves Color_Detected as it is.
                if (_StatusPolling)
                    modelControl?.start_monitor();
                else
                {
                    Color_Motion = Brushes.Gray;
                    Color_Detection = Brushes.Gray;
                    Color_FastLearn = Brushes.Gray;
                    modelControl?.stop_monitor();
                }
            }
        }
        /// <summary>
        /// Set once to the display size in the constructor.
        /// </summary>
        public int ImageWidth_Special
        {
            get
            {
                return _imagewidth_special;
            }
            set
            {
                RaisePropertyChanged(ref _imagewidth_special, value);
            }
        }
        public int ImageHeight_Sepcial
        {
            get
            {
                return _imageheight_special;
            }
            set
            {
                RaisePropertyChanged(ref _imageheight_special, value);
            }
        }

        /// <summary>
        /// Texts of the five LED labels; the Detection_Plus script renames the first two.
        /// </summary>
        public string Label1 { get { return _Label1; } set { RaisePropertyChanged(ref _Label1, value); } }
        public string Label2 { get { return _Label2; } set { RaisePropertyChanged(ref _Label2, value); } }
        public string Label3 { get { return _Label3; } set { RaisePropertyChanged(ref _Label3, value); } }
        public string Label4 { get { return _Label4; } set { RaisePropertyChanged(ref _Label4, value); } }
        public string Label5 { get { return _Label5; } set { RaisePropertyChanged(ref _Label5, value); } }

        /// <summary>
        /// Visibility of the five LED items; the Detection_Plus script collapses items 3 to 5.
        /// </summary>
        public Visibility Item1 { get { return _Item1; } set { RaisePropertyChanged(ref _Item1, value); } }
        public Visibility Item2 { get { return _Item2; } set { RaisePropertyChanged(ref _Item2, value); } }
        public Visibility Item3 { get { return _Item3; } set { RaisePropertyChanged(ref _Item3, value); } }
        public Visibility Item4 { get { return _Item4; } set { RaisePropertyChanged(ref _Item4, value); } }
        public Visibility Item5 { get { return _Item5; } set { RaisePropertyChanged(ref _Item5, value); } }


        /// <summary>
        /// Read by the timer every second to run the bank 0 register read test; TestCheck1 runs the
        /// bank 2 test.
        /// </summary>
        public bool TestCheck0
        {
            get
            {
                return testCheck0;
            }
            set
            {
                RaisePropertyChanged(ref testCheck0, value);
            }
        }
        public bool TestCheck1
        {
            get
            {
                return testCheck1;
            }
            set
            {
                RaisePropertyChanged(ref testCheck1, value);
            }
        }
        public string TestString
        {
            get
            {
                return _teststring;
            }
            set
            {
                RaisePropertyChanged(ref _teststring, value);
                // Same 10000-character limit as MessageString.
                if (_teststring.Length > 10000) _teststring = "";
            }
        }
    }
}
