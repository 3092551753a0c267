/*
 * Drives a vertically oriented page that shows sensor frames, detection rectangles, segmentation
 * maps and status lamps for a script-driven device session. The constructor resolves the .asc
 * script, sizes its bitmaps from the driver size with width and height swapped, builds a
 * ModelControl, runs the script, hooks vm_message to the model and to the optional feed and split
 * windows, registers monitored registers and starts a one-second timer. vm_message is the single
 * entry point for messages: bitmap work is queued on the WPF dispatcher, while status brushes and
 * counters are updated on the caller's thread. _Update_FPS_RPS reads and zeroes the frame and
 * report counters each tick. Close tears everything down, and queued drawing actions return early
 * once _api is null.
 */
using System;
using System.IO;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;

using System.Windows.Media;
using System.Windows.Media.Imaging;

using CommunityToolkit.Mvvm.ComponentModel;

using Microsoft.Win32;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using Verification.Common;
using System.Windows.Forms;
using System.Threading.Tasks;
using TheRFramework.Utilities;

namespace Verification.ViewModels
{
    /// <summary>
    /// Holds per-page display state; the same WriteableBitmap instances are refilled for every
    /// frame and reassigned to the bound image properties.
    /// </summary>
    class PageSMotionDetectionViewModelVertical : BaseViewModel
    {
        /// <summary>
        /// Filled by fillparalleldrawvertical at _ori_width x _ori_height in Bgr24; published as
        /// Parallel only when _parallel_show is 1.
        /// </summary>
        public WriteableBitmap wb_parallel;
        public WriteableBitmap wb_rectimage;
        public WriteableBitmap wb_segmentationimage;
        public WriteableBitmap wb_ispmotion;
        /// <summary>
        /// Fixed at _special_frame_width x _special_frame_height and filled from
        /// SM_PARALEL_SPECIAL_FORMAT_DRAW payloads.
        /// </summary>
        public WriteableBitmap wb_parallel_special_frame;

        private PageViewModels _pageshare;
        private Model.ModelControl modelControl;
        /// <summary>
        /// The 320x240 defaults stay in place only when the script file is missing and the
        /// constructor returns early.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;
        private int _show_width = 320;
        private int _show_height = 240;
        CommonDrawFunc _api = new CommonDrawFunc();
        /// <summary>
        /// Last ImageScalingResult applied to ImageWidth/ImageHeight; starts at 1.0, so the first
        /// frame resizes only when the shared scaling differs from 1.0.
        /// </summary>
        private double _scaling = 1.0d;
        /// <summary>
        /// Incremented per SM_FRAMECOUNT and SM_REPORTRATE message, then read and zeroed by
        /// _Update_FPS_RPS every timer tick.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        /// <summary>
        /// Tick value of the previous timer tick; 0 marks the first tick, which reports raw counts
        /// instead of a rate.
        /// </summary>
        private long oldelapsedTicks = 0;
        private System.Timers.Timer t;
        /// <summary>
        /// 0 means the parallel stream is at full driver size; 1 means it has already been shrunk
        /// to the special frame size, so change_parallelsize is not called again on every status
        /// event.
        /// </summary>
        private int _internal_parallel_darkflag = 0;

        private string lognaming = "S-motion+Detection";
        /// <summary>
        /// Set to 0 for the segmentation and skeleton scripts so parallel frames are still decoded
        /// but never shown in Parallel.
        /// </summary>
        private int _parallel_show = 1;

        private View.FeedImage _ispFeed = null;
        /// <summary>
        /// Starts at 1 and is replaced by SWITCH_MULTISENSOR; it is forwarded to the split window
        /// with each detection message.
        /// </summary>
        private byte g_sensor_num = 1;
        /// <summary>
        /// Register id searched for in SM_EVENTFLAG payloads and added to the monitor list.
        /// </summary>
        public const byte SMOTION_STATUS = 0x7d;
        /// <summary>
        /// Register read once in the constructor when a split window exists; its bit 5 lights
        /// LED_CamAlive.
        /// </summary>
        private const byte CAMERA_ALIVE = 60;
        private View.Splitwindow _splitwindow = null;
        /// <summary>
        /// Both commands are created only when a split window is passed in and stay null otherwise.
        /// </summary>
        public CommandParam<string> SetM5Capture { get; set; }
        public CommandParam<string> SetM5Disable { get; set; }


        /// <summary>
        /// Any failure to find the script leaves the object half-built: no model, timer or bitmaps,
        /// so later calls guard against a null modelControl.
        /// </summary>
        public PageSMotionDetectionViewModelVertical(PageViewModels pageshare,Common.UIlayerDef uIlayerDef,View.FeedImage aIspFeed,View.Splitwindow asplitwindow)
        {
            // Used when the shared page supplies an empty script name; otherwise the name is
            // prefixed with the Asc folder.
            string _ascfilename = "Asc//1_Enter_S-motion+Detection.asc";
            uint logflag = 0;
            bool HPDMode = false;
            if (pageshare._ascfilename != "")
            {
                _ascfilename = "Asc//" + pageshare._ascfilename;
            }

            // With the script missing, FrameCount shows the failing path, unless the requested
            // name is "idle", which never maps to an existing file and is therefore expected to
            // fail silently.
            if (!File.Exists(_ascfilename)) 
            {
                if (pageshare._ascfilename.ToLower() != "idle") 
                    FrameCount = "Faile to Load "+ _ascfilename;
                return;
            }

            Frame1_Visibility = uIlayerDef.f1_visibility;
            Frame2_Visibility = uIlayerDef.f2_visibility;
            this.lognaming = uIlayerDef.logname;

            _pageshare = pageshare;
            // Height takes the driver width and width takes the driver height, so every buffer
            // below is sized for the rotated image.
            _ori_height = _pageshare.GetDriverWidth();
            _ori_width = _pageshare.GetDriverHeight();

            // Small images are enlarged by an integer factor. Example: driver width 320 and height
            // 240 give factor 640/320 = 2, so _show_width 640 and _show_height 480; a driver width
            // of 300 gives factor 2 and 600 wide.
            if (_ori_height <= 320)
            {
                int scalingfactor = 640 / _ori_height;
                _show_width = scalingfactor * _ori_height;
                _show_height = scalingfactor * _ori_width;
            }
            else
            {
                // Larger images are shrunk to 640 on that axis. Example: _ori_height 1280 and
                // _ori_width 720 give ratio 2.0, so _show_width 640 and _show_height 360.
                float ratio =_ori_height/ 640.0f;
                _show_width = (int)((float)_ori_height / ratio);
                _show_height = (int)((float)_ori_width / ratio); 
            }
            // The shared page gets the original width and height followed by the shown height and
            // then the shown width.
            _pageshare.SetDefaultScaling(_ori_width, _ori_height,_show_height,_show_width);
            // ImageHeight and ImageWidth are fed crosswise from _show_width and _show_height to
            // match the rotated layout. The resize code in SM_PARALLEL_DRAW uses the same
            // pairing.
            ImageHeight = _show_width;
            ImageWidth = _show_height;

            // Bitmaps are created here, after the early return, so a missing script leaves all of
            // them null.
            wb_parallel = new WriteableBitmap(_ori_width, _ori_height, 96, 96, PixelFormats.Bgr24, null);
            wb_parallel_special_frame= new WriteableBitmap(_special_frame_width, _special_frame_height, 96, 96, PixelFormats.Bgr24, null);
            // The special frame is shown at the full display size even though its bitmap is only
            // 80x60.
            ImageWidth_Special = _show_width;
            ImageHeight_Sepcial = _show_height;

            // Caps the rectangle overlay width at 240 with a ceiling divide. Example: _ori_width
            // 640 gives ratio (640+239)/240 = 3, so _scalewidth 213 and _scaleheight
            // _ori_height/3; a width of 240 or less keeps full size.
            if(_ori_width> _scalewidth)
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
                
            wb_rectimage = new WriteableBitmap(_scalewidth,_scaleheight, 96, 96, PixelFormats.Bgra32, null);
            // _api must know the overlay size before any fillrectdraw call writes into
            // wb_rectimage.
            _api._Set_ARGB_Size(_scalewidth, _scaleheight);
            // Object counts are off by default; only the detection script turns them on below.
            _api._SetObjectNumDisplay(0);

            wb_segmentationimage = new WriteableBitmap(_ori_width,_ori_height, 96, 96, PixelFormats.Bgr24, null);

            // Keeps 80x60 when it matches the image aspect by integer math, e.g. 320/80*60 = 240;
            // anything else, such as 640x360 giving 480, falls back to 160x90 without a further
            // check.
            if(_ori_width/mapwidth*mapheight!= _ori_height)
            {
                mapwidth = 160;
                mapheight = 90;
            }
            wb_ispmotion = new WriteableBitmap(mapwidth, mapheight, 96, 96, PixelFormats.Bgra32, null);

            // Matches the bare script name from the shared page, not the Asc-prefixed path.
            switch (_pageshare._ascfilename)
            {
                case "1_Enter_Segmentation.asc":
                    // Segmentation and skeleton hide the raw parallel view and add 0x80 or 0x100
                    // to the log flags.
                    _parallel_show = 0;
                    logflag += 0x80;
                    break;
                case "1_Enter_Skeleton.asc":
                    _parallel_show = 0;
                    logflag += 0x100;
                    break;
                case "1_Enter_Detection.asc":
                    _api._SetObjectNumDisplay(1);
                    break;
                case "1_Enter_HPD.asc":
                    // HPD hides items 3 to 5, relabels the first two lamps and later skips the
                    // SMOTION_STATUS monitor.
                    Item3 = Visibility.Collapsed;
                    Item4 = Visibility.Collapsed;
                    Item5 = Visibility.Collapsed;
                    Label1 = "Human presence";
                    Label2 = "Attention";
                    HPDMode = true;
                    break;
            }

            // Log flags add 0x04 for the notify display, 0x08 when the fx3feed driver check
            // returns 1, and 0x02 with a split window.
            if (_pageshare.DisplayCurrentNotifyMethod())
                logflag += 0x04;
            if (_pageshare.CheckDriverValid("fx3feed") == 1)
                logflag += 0x08;
            if (asplitwindow != null)
                logflag += 0x02;

            // Bits 0 and 9 (0x201) are always added. Example: split window, detection script, no
            // other flags gives 1 + 2 + 512 = 515.
            modelControl = new Model.ModelControl(_pageshare, 1 + logflag + (1U << 9));
            // Subscribing before modeswitch lets anything the model raises during the switch reach
            // vm_message.
            modelControl._vm_message_handler += vm_message;
            modelControl.modeswitch(_ascfilename);

            // SM_EVENTFLAG handling also requires Frame2_Visibility to be Visible, so the monitor
            // is only added where its result can be shown.
            if (Frame2_Visibility == Visibility.Visible)
            {
                if (!HPDMode)
                {
                    modelControl.add_monitor(0, SMOTION_STATUS);
                }
            }

            // With no synchronizing object, Elapsed runs on a thread-pool thread, so
            // _Update_FPS_RPS updates FrameCount off the UI thread.
            t = new System.Timers.Timer(1000);//实例化Timer类，设置间隔时间为1秒；   
            t.Elapsed += new System.Timers.ElapsedEventHandler(_Update_FPS_RPS);//到达时间的时候执行事件；   
            t.AutoReset = true;//设置是执行一次（false）还是一直执行(true)；   
            t.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；   

            _ispFeed = aIspFeed;
            // Close removes this subscription; the feed also receives some messages back through
            // the forwarding at the end of vm_message.
            if (_ispFeed != null)    aIspFeed._vm_message_handler += vm_message;

            _splitwindow = asplitwindow;
            // Split-window mode shows the CAM 5 controls, creates the capture and disable commands
            // and reports camera state to the split window.
            if (_splitwindow != null)
            {
                CAM_5_Visivility = Visibility.Visible;
                uint cam_alive=0;
                SetM5Capture = new CommandParam<string>(requestcapture);
                SetM5Disable = new CommandParam<string>(requestdisable);
                cam_alive = _pageshare.ShareRegisterRead(CAMERA_ALIVE);
                asplitwindow._vm_message_handler += vm_message;
                byte[] cam_ret = new byte[1];
                // Only the low 8 bits of the register value reach the split window, which receives
                // it as message type 27.
                cam_ret[0] = (byte)cam_alive;
                asplitwindow.vm_message_receive(27, cam_ret, null);

                // Without bit 5, LED_CamAlive keeps its Gray default.
                if ((cam_alive & (1 << 5)) != 0)
                {
                    LED_CamAlive = System.Windows.Media.Brushes.Lime;
                }

                modelControl.add_monitor(0, 63);
                modelControl.add_monitor(0, SMOTION_STATUS);
                // Registers 68–71, 72–75, 76–79, 96–99 and 100–103 are added, four from each
                // range, on top of 63 and SMOTION_STATUS.
                for (uint i = 0; i < 4; i++)
                {
                    modelControl.add_monitor(0,(byte)(68+i)); //fastlearn
                    modelControl.add_monitor(0,(byte)(72+i)); //pdfd
                    modelControl.add_monitor(0,(byte)(76+i)); //pdfd detetced
                    modelControl.add_monitor(0,(byte)(96+i));
                    modelControl.add_monitor(0,(byte)(100+i));
                }
            }
        }
        /// <summary>
        /// Combines the caller's bits with the checkbox bits in _log_value and forces 0x10 in
        /// split-window mode. Example: flag 0x01 with message logging on (0x02) and a split window
        /// gives 0x13. Does nothing when the script was missing.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag = flag | _log_value;
            if (_splitwindow != null)
                flag |= 0x10; //group log

            if (modelControl != null)
                modelControl.log_start(lognaming, flag);
        }
        /// <summary>
        /// The feed is detached first so it stops calling vm_message, then the model thread is
        /// aborted and the timer closed. Nulling _api makes every queued dispatcher action return
        /// before touching the now-null bitmaps.
        /// </summary>
        public void Close()
        {
            if (_ispFeed != null) _ispFeed._vm_message_handler -= vm_message;
            if (modelControl != null)
                modelControl.AbortThread();
            if (t != null)
            {
                t.Close();
                t = null;
            }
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
        #region "properties"



        private ImageSource _SegmentationImage;
        public ImageSource SegmentationImage
        {
            get
            {
                return _SegmentationImage;
            }
            set
            {
                RaisePropertyChanged(ref _SegmentationImage, value, nameof(SegmentationImage));
            }
        }
        private ImageSource _rectImage;
        public ImageSource RectImage
        {
            get
            {
                return _rectImage;
            }
            set
            {
                RaisePropertyChanged(ref _rectImage, value, nameof(RectImage));
            }
        }
        private ImageSource _parallel;
        public ImageSource Parallel
        {
            get
            {
                return _parallel;
            }
            set
            {
                RaisePropertyChanged(ref _parallel, value, nameof(Parallel));
            }
        }
        private ImageSource _Parallel_Special;
        public ImageSource Parallel_Special
        {
            get
            {
                return _Parallel_Special;
            }
            set
            {
                RaisePropertyChanged(ref _Parallel_Special, value, nameof(Parallel_Special));
            }
        }
        private string _messagestring;
        /// <summary>
        /// The field is cleared after notifying once it exceeds 10000 characters, so the view keeps
        /// the long text until the next set, which then holds only newly appended entries.
        /// </summary>
        public string MessageString
        {
            get
            {
                return _messagestring;
            }
            set
            {
                RaisePropertyChanged(ref _messagestring, value, nameof(MessageString));
                if (_messagestring.Length > 10000)
                    _messagestring ="";

            }
        }
        private bool _MessageBox_MsgEn = false;
        /// <summary>
        /// Sets or clears bit 0x02 in _log_value (mask 0xfffffffd) and restarts logging with the
        /// new bits.
        /// </summary>
        public bool MessageBox_MsgEn
        {
            get
            {
                return _MessageBox_MsgEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_MsgEn, value, nameof(MessageBox_MsgEn));
                if (_MessageBox_MsgEn)
                    _log_value |= 0x02;
                else _log_value &= (uint)(0xffffffff - 0x02);

                Log_En(_log_value);
            }
        }
        private bool _MessageBox_ParallelEn = false;
        /// <summary>
        /// Same pattern as MessageBox_MsgEn, using bit 0x08.
        /// </summary>
        public bool MessageBox_ParallelEn
        {
            get
            {
                return _MessageBox_ParallelEn;
            }
            set
            {
                RaisePropertyChanged(ref _MessageBox_ParallelEn, value, nameof(MessageBox_ParallelEn));
                if (_MessageBox_ParallelEn)
                    _log_value |= 0x08;
                else _log_value &= (uint)(0xffffffff - 0x08);

                Log_En(_log_value);
            }
        }
        private string _framecount;
        public string FrameCount
        {
            get
            {
                return _framecount;
            }
            set
            {
                RaisePropertyChanged(ref _framecount, value, nameof(FrameCount));
            }
        }
        /// <summary>
        /// The status brushes default to Gray and are set to Lime, Yellow or Gray by vm_message;
        /// Color_Detected is compared by reference against Brushes.Lime, so it must hold that same
        /// instance.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _Color_Motion=System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush Color_Motion
        {
            get
            {
                return _Color_Motion;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Motion, value, nameof(Color_Motion));
            }
        }
        private System.Windows.Media.SolidColorBrush _Color_FastLearn = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush Color_FastLearn
        {
            get
            {
                return _Color_FastLearn;
            }
            set
            {
                RaisePropertyChanged(ref _Color_FastLearn, value, nameof(Color_FastLearn));
            }
        }
        private System.Windows.Media.SolidColorBrush _Color_Detection = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush Color_Detection
        {
            get
            {
                return _Color_Detection;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Detection, value, nameof(Color_Detection));
            }
        }
        private System.Windows.Media.SolidColorBrush _Color_Detected = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush Color_Detected
        {
            get
            {
                return _Color_Detected;
            }
            set
            {
                RaisePropertyChanged(ref _Color_Detected, value, nameof(Color_Detected));
            }
        }
        private System.Windows.Media.SolidColorBrush _LED_CamAlive = System.Windows.Media.Brushes.Gray;
        public System.Windows.Media.SolidColorBrush LED_CamAlive
        {
            get
            {
                return _LED_CamAlive;
            }
            set
            {
                RaisePropertyChanged(ref _LED_CamAlive, value, nameof(LED_CamAlive));
            }
        }
        /// <summary>
        /// Stays Collapsed unless the constructor received a split window.
        /// </summary>
        private Visibility _CAM_5_Visivility = Visibility.Collapsed;
        public Visibility CAM_5_Visivility
        {
            get
            {
                return _CAM_5_Visivility;
            }
            set
            {
                RaisePropertyChanged(ref _CAM_5_Visivility, value, nameof(CAM_5_Visivility));
            }
        }
        private int _imagewidth;
        /// <summary>
        /// ImageWidth is derived from _show_height and ImageHeight from _show_width, both
        /// multiplied by the shared scaling in SM_PARALLEL_DRAW.
        /// </summary>
        public int ImageWidth
        {
            get
            {
                return _imagewidth;
            }
            set
            {
                RaisePropertyChanged(ref _imagewidth, value, nameof(ImageWidth));
            }
        }
        private int _imageheight;
        public int ImageHeight
        {
            get
            {
                return _imageheight;
            }
            set
            {
                RaisePropertyChanged(ref _imageheight, value, nameof(ImageHeight));
            }
        }
        private Visibility _frame1_visibility= Visibility.Hidden;
        public Visibility Frame1_Visibility
        {
            get
            {
                return _frame1_visibility;
            }
            set
            {
                RaisePropertyChanged(ref _frame1_visibility, value, nameof(Frame1_Visibility));
            }
        }
        private Visibility _frame2_visibility = Visibility.Hidden;
        public Visibility Frame2_Visibility
        {
            get
            {
                return _frame2_visibility;
            }
            set
            {
                RaisePropertyChanged(ref _frame2_visibility, value, nameof(Frame2_Visibility));
            }
        }

        private bool _StatusPolling = true;
        public bool StatusPolling
        {
            get
            {
                return _StatusPolling;
            }
            set
            {
                RaisePropertyChanged(ref _StatusPolling, value, nameof(StatusPolling));
                // A page whose script was missing, or that is closed, has no modelControl to poll.
                if (_StatusPolling)
                    modelControl?.start_monitor();
                else
                {
                    // Turning polling off greys three lamps; Color_Detected keeps its last value.
                    Color_Motion = System.Windows.Media.Brushes.Gray;
                    Color_Detection = System.Windows.Media.Brushes.Gray;
                    Color_FastLearn = System.Windows.Media.Brushes.Gray;
                    modelControl?.stop_monitor();
                }
            }
        }

        private int _imagewidth_special;
        public int ImageWidth_Special
        {
            get
            {
                return _imagewidth_special;
            }
            set
            {
                RaisePropertyChanged(ref _imagewidth_special, value, nameof(ImageWidth_Special));
            }
        }
        private int _imageheight_special;
        public int ImageHeight_Sepcial
        {
            get
            {
                return _imageheight_special;
            }
            set
            {
                RaisePropertyChanged(ref _imageheight_special, value, nameof(ImageHeight_Sepcial));
            }
        }
        /// <summary>
        /// Size and bit depth passed to change_parallelsize when a status event switches the stream
        /// to the small special frame.
        /// </summary>
        private int _special_frame_width = 80;
        private int _special_frame_height = 60;
        private int _special_frame_bits = 8;
        /// <summary>
        /// Default segmentation map size; the constructor may replace it with 160x90.
        /// </summary>
        private int mapwidth = 80;
        private int mapheight = 60;
        /// <summary>
        /// Upper bound for the overlay width; _scaleheight is always recomputed in the constructor.
        /// </summary>
        private int _scalewidth = 240;
        private int _scaleheight = 320;
        /// <summary>
        /// Counts combined detection updates; once it exceeds 200, the accumulated log text is
        /// reset.
        /// </summary>
        private int _message_count = 0;
        /// <summary>
        /// Holds the checkbox log bits 0x02 and 0x08 that Log_En ORs into every request.
        /// </summary>
        private uint _log_value = 0;

        private string _Label1 = "Motion Mode";
        public string Label1
        {
            get
            {
                return _Label1;
            }
            set
            {
                RaisePropertyChanged(ref _Label1, value, nameof(Label1));

            }
        }
        private string _Label2 = "FastLearn Mode";
        public string Label2
        {
            get
            {
                return _Label2;
            }
            set
            {
                RaisePropertyChanged(ref _Label2, value, nameof(Label2));
            }
        }
        private string _Label3 = "PD/FD Mode";
        public string Label3
        {
            get
            {
                return _Label3;
            }
            set
            {
                RaisePropertyChanged(ref _Label3, value, nameof(Label3));
            }
        }
        private string _Label4 = "PD/FD Detected";
        public string Label4
        {
            get
            {
                return _Label4;
            }
            set
            {
                RaisePropertyChanged(ref _Label4, value, nameof(Label4));

            }
        }
        private string _Label5 = "StatusDisplay";
        public string Label5
        {
            get
            {
                return _Label5;
            }
            set
            {
                RaisePropertyChanged(ref _Label5, value, nameof(Label5));
            }
        }
        private Visibility _Item1 = Visibility.Visible;
        public Visibility Item1
        {
            get
            {
                return _Item1;
            }
            set
            {
                RaisePropertyChanged(ref _Item1, value, nameof(Item1));

            }
        }
        private Visibility _Item2 = Visibility.Visible;
        public Visibility Item2
        {
            get
            {
                return _Item2;
            }
            set
            {
                RaisePropertyChanged(ref _Item2, value, nameof(Item2));
            }
        }
        private Visibility _Item3 = Visibility.Visible;
        public Visibility Item3
        {
            get
            {
                return _Item3;
            }
            set
            {
                RaisePropertyChanged(ref _Item3, value, nameof(Item3));
            }
        }
        private Visibility _Item4 = Visibility.Visible;
        public Visibility Item4
        {
            get
            {
                return _Item4;
            }
            set
            {
                RaisePropertyChanged(ref _Item4, value, nameof(Item4));
            }
        }
        private Visibility _Item5 = Visibility.Visible;
        public Visibility Item5
        {
            get
            {
                return _Item5;
            }
            set
            {
                RaisePropertyChanged(ref _Item5, value, nameof(Item5));
            }
        }


        #endregion

        #region "plot"

        /// <summary>
        /// Entry point for messages from the model, the feed and the split window. Because
        /// WriteableBitmap belongs to the UI thread, drawing is queued with BeginInvoke and runs
        /// later, while lamp brushes and counters change at once on the caller's thread. After
        /// local handling, some message types are passed on to the feed and the split window.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {

            switch (type)
            {
                case drawapi.SM_DETECTION_DRAW://detection HPD
                    // Exact equality selects messages carrying DETECTION and REG with no other
                    // flags; other messages with the REG bit fall to the next branch.
                    if (dataToDraw.drawTypes == ((int)drawapi.drawTypes.DETECTION | (int)drawapi.drawTypes.REG))
                    {
                        // The lambda captures dataToDraw and runs later, so the thickness written
                        // into each rectangle is set just before fillrectdraw reads it.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                string ss = "";
                                if (_api == null) return;

                                // Only this path resets the log text every 200 updates; the
                                // REG-only path relies on the 10000-character cap in
                                // MessageString.
                                if (_messagestring != null)
                                    if (_message_count > 200)
                                    {
                                        _messagestring = "";
                                        _message_count = 0;
                                    }
                                for (int x = 0; x < dataToDraw.regDataArray.Count; x++)
                                {
                                    // Each rectangle becomes one row with left-aligned fixed-width
                                    // columns, and every rectangle takes the current shared line
                                    // thickness.
                                    ss += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n", x.ToString(), dataToDraw.regDataArray[x].X, dataToDraw.regDataArray[x].Y, dataToDraw.regDataArray[x].Width, dataToDraw.regDataArray[x].Height, dataToDraw.regDataArray[x].classtype, dataToDraw.regDataArray[x].conf);
                                    dataToDraw.regDataArray[x].Thickness = _pageshare.Thickness;
                                }

                                // Each entry is a timestamp line, a count line and then the rows.
                                _messagestring += string.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), ss);

                                // The third argument is the integer downscale factor, e.g. 640/213
                                // = 3 for a 640-wide image.
                                _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
                                RectImage = wb_rectimage;
                                // A map is drawn only when present, but SegmentationImage is
                                // reassigned either way and keeps showing the previous map.
                                if (dataToDraw._UIBGRArray != null)
                                    _api.fillparalleldraw(mapwidth, mapheight, ref wb_ispmotion, dataToDraw._UIBGRArray);//show segmentation mapping

                                SegmentationImage = wb_ispmotion;
                                _message_count++;
                                MessageString = _messagestring;

                            })
                        );
                        // Only the first rectangle decides the lamp: a nonzero width means Lime,
                        // and an empty list or zero width means Gray.
                        if (dataToDraw.regDataArray.Count > 0)
                        {
                            if (dataToDraw.regDataArray[0].Width != 0)
                                Color_Detected = System.Windows.Media.Brushes.Lime;
                            else
                                Color_Detected = System.Windows.Media.Brushes.Gray;
                        }
                        else Color_Detected = System.Windows.Media.Brushes.Gray;
                    }
                    else if ((dataToDraw.drawTypes & ((int)drawapi.drawTypes.REG)) != 0)//0x02
                    {
                        // Same formatting and overlay drawing as above, but without the
                        // segmentation map or the update counter.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                           new Action(() =>
                           {
                               string ss = "";
                               if (_api == null) return;
                               for (int x = 0; x < dataToDraw.regDataArray.Count; x++)
                               {
                                   ss += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n", x.ToString(), dataToDraw.regDataArray[x].X, dataToDraw.regDataArray[x].Y, dataToDraw.regDataArray[x].Width, dataToDraw.regDataArray[x].Height, dataToDraw.regDataArray[x].classtype, dataToDraw.regDataArray[x].conf);
                                   dataToDraw.regDataArray[x].Thickness = _pageshare.Thickness;
                               }
                               _messagestring += string.Format("{0} \nNum {1}\n{2}", DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"), dataToDraw.regDataArray.Count.ToString(), ss);

                               _api.fillrectdraw(_scalewidth, _scaleheight, _ori_width / _scalewidth, ref wb_rectimage, dataToDraw.regDataArray);
                               RectImage = wb_rectimage;
                               MessageString = _messagestring;
                               
                           }));

                        // In HPD mode the motion lamp follows the first rectangle, and the second
                        // lamp follows the largest class-1 rectangle.
                        if (_pageshare._ascfilename == "1_Enter_HPD.asc")
                        {
                            if (dataToDraw.regDataArray.Count > 0)
                            {
                                if (dataToDraw.regDataArray[0].Width != 0)
                                    Color_Motion = System.Windows.Media.Brushes.Lime;
                                else
                                    Color_Motion = System.Windows.Media.Brushes.Gray;

                                int ii = 0;
                                uint maxs = 0;
                                // Picks the class-1 rectangle with the largest area. Example:
                                // class 2 at 50x50, class 1 at 10x20 and class 1 at 30x30 give ii
                                // = 2 (area 900).
                                for (int x = 0; x < dataToDraw.regDataArray.Count; x++)
                                {
                                    if (dataToDraw.regDataArray[x].classtype == 1)
                                    {
                                        if (maxs < dataToDraw.regDataArray[x].Width * dataToDraw.regDataArray[x].Height)
                                        {
                                            maxs = (uint)(dataToDraw.regDataArray[x].Width * dataToDraw.regDataArray[x].Height);
                                            ii = x;
                                        }
                                    }
                                }

                                // If no class-1 rectangle exists, ii stays 0 and this check fails,
                                // greying the lamp; otherwise the lamp is Lime when the absolute
                                // yaw is under the configured threshold.
                                if (dataToDraw.regDataArray[ii].classtype == 1)
                                {
                                    if (Math.Abs(dataToDraw.regDataArray[ii].yaw) < _pageshare._configparser._miscsetting._detectionplus_threshold)
                                        Color_FastLearn = System.Windows.Media.Brushes.Lime;
                                    else
                                        Color_FastLearn = System.Windows.Media.Brushes.Gray;
                                }
                                else
                                    Color_FastLearn = System.Windows.Media.Brushes.Gray;
                            }
                            else
                            {
                                Color_Motion = System.Windows.Media.Brushes.Gray;
                                Color_FastLearn = System.Windows.Media.Brushes.Gray;
                            }


                        }
                        else
                        {
                            // Outside HPD, only the detected lamp is driven by the first
                            // rectangle.
                            if (dataToDraw.regDataArray.Count > 0)
                            {
                                if (dataToDraw.regDataArray[0].Width != 0)
                                    Color_Detected = System.Windows.Media.Brushes.Lime;
                                else
                                    Color_Detected = System.Windows.Media.Brushes.Gray;
                            }
                            else Color_Detected = System.Windows.Media.Brushes.Gray;
                        }
                    }
                    break;
                // Raw frames are drawn rotated into wb_parallel; the display size is recomputed
                // only when the shared scaling changes. Example: _show_width 640, _show_height 480
                // and scaling 1.5 give ImageHeight 960, ImageWidth 720 and ModifySize "720 x 960".
                case drawapi.SM_PARALLEL_DRAW:
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (_api == null) return;
                            _api.fillparalleldrawvertical( _ori_width, _ori_height, ref wb_parallel,val);
                            if (_scaling != _pageshare.ImageScalingResult)
                            {
                                ImageHeight = (int)(_show_width * _pageshare.ImageScalingResult);
                                ImageWidth = (int)(_show_height * _pageshare.ImageScalingResult);
                                _scaling = _pageshare.ImageScalingResult;
                                _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                            }


                            // The bitmap is refilled even when it is not published, so switching
                            // _parallel_show needs no redraw.
                            if (_parallel_show == 1) Parallel = wb_parallel;
                        }));
                    break;
                    
                case drawapi.SM_PARALEL_SPECIAL_FORMAT_DRAW://special frame
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (_api == null) return;
                            // The special frame is drawn unrotated at its fixed small size.
                            _api.fillparalleldraw(_special_frame_width, _special_frame_height, ref wb_parallel_special_frame, val);
                            Parallel_Special = wb_parallel_special_frame;
                           
                        }));
                    break;
                
                // Only counted here; the timer turns counts into a rate.
                case drawapi.SM_FRAMECOUNT:
                    _framecount_number++;
                    break;
                   
                case drawapi.SM_SEGMENTATION_DRAW:
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (_api == null) return;
                            // dataToDraw is checked inside the lambda, so a null payload is
                            // dropped on the UI thread.
                            if (dataToDraw == null) return;
                            _api.fillparalleldraw(_ori_width, _ori_height, ref wb_segmentationimage, dataToDraw._UIBGRArray);
                            // Clearing Parallel leaves only the segmentation image on screen.
                            Parallel = null;
                            SegmentationImage = wb_segmentationimage;

                        }));
                    break;
                case drawapi.SM_EVENTFLAG:
                    byte eventvalue = 0;
                    byte showevent = 0;
                    
                    // The payload is read as (register, value) byte pairs; the first pair whose
                    // register is SMOTION_STATUS supplies eventvalue, and only when frame 2 is
                    // visible.
                    for (int i = 0; i < val.Length; i = i + 2)
                    {
                        if (val[i] == SMOTION_STATUS)
                        {
                            eventvalue = val[i + 1];
                            if (_frame2_visibility == Visibility.Visible) showevent = 1;
                            break;
                        }

                    }

                    if (showevent == 1)
                    {
                        // Bit 0x01 is the detection state: Detection goes Lime, Motion and
                        // FastLearn go Gray, the stream returns to full size at 8 times the driver
                        // image bits, and the flag resets so the next non-detection event shrinks
                        // the stream again.
                        if ((eventvalue & 0x01) != 0)
                        {
                            Color_Motion = System.Windows.Media.Brushes.Gray;
                            Color_FastLearn = System.Windows.Media.Brushes.Gray;
                            Color_Detection = System.Windows.Media.Brushes.Lime;
                            modelControl.change_parallelsize((uint)(_ori_width), (uint)(_ori_height), (uint)(8 * _pageshare.GetDriverImageBits()));
                            Parallel_Special = null;
                            _internal_parallel_darkflag = 0;
                        }
                        else
                        {
                            // Otherwise Motion is Lime with bit 0x04 and Yellow without it;
                            // FastLearn turns Lime with 0x40 and is otherwise left unchanged.
                            if ((eventvalue & 0x04) != 0) Color_Motion = System.Windows.Media.Brushes.Lime;
                            else Color_Motion = System.Windows.Media.Brushes.Yellow;

                            if ((eventvalue & 0x40) != 0) Color_FastLearn = System.Windows.Media.Brushes.Lime;

                            Color_Detection = System.Windows.Media.Brushes.Gray;
                            // A lit Detected lamp is greyed and also resets the flag, forcing one
                            // more shrink call.
                            if (Color_Detected == System.Windows.Media.Brushes.Lime) { Color_Detected = System.Windows.Media.Brushes.Gray; _internal_parallel_darkflag = 0; }
                            // Shrinks only on transition. Example: events 0x04, 0x04, 0x01, 0x04
                            // shrink on the first, do nothing on the second, restore on the third
                            // and shrink again on the fourth.
                            if (_internal_parallel_darkflag == 0)
                            {
                                _internal_parallel_darkflag = 1;
                                RectImage = null;
                                Parallel = null;
                                modelControl.change_parallelsize((uint)(_special_frame_width), (uint)(_special_frame_height), (uint)(_special_frame_bits));
                            }
                        }
                    }
                    break;
                case drawapi.SM_REPORTRATE:
                    _reportrate_number++;
                    break;
                case drawapi.SHOW_EXTERNAL_MESSAGE:
                    // The external log value is used directly as log flags, merged by Log_En with
                    // the checkbox bits.
                    uint txtlog = (uint)dataToDraw.logval;
                    Log_En(txtlog);

                    break;
                case drawapi.USER_PREFIX:
                    modelControl.userprefix(1, dataToDraw.str);

                    break;
                case drawapi.MESSAGE_REPORT:
                    // Bytes 0–15 hold four little-endian 32-bit words, e.g. 78 56 34 12 gives
                    // 0x12345678; bytes 16 and 17 form the two-digit version, so the payload needs
                    // at least 18 bytes.
                    uint bootrom = ((uint)val[0] + (((uint)val[1]) << 8) + (((uint)val[2]) << 16) + (((uint)val[3]) << 24));
                    uint icss_type = ((uint)val[4] + (((uint)val[5]) << 8) + (((uint)val[6]) << 16) + (((uint)val[7]) << 24));
                    uint ipc = ((uint)val[8] + (((uint)val[9]) << 8) + (((uint)val[10]) << 16) + (((uint)val[11]) << 24));
                    uint eva = ((uint)val[12] + (((uint)val[13]) << 8) + (((uint)val[14]) << 16) + (((uint)val[15]) << 24));

                    string strRet32, strRet34, strRetn;
                    strRet32 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                    strRet34 = "ostrap = 0x" + bootrom.ToString("X8") + "\r\nitype   = 0x" + icss_type.ToString("X8") + "\r\nipc      = 0x" + ipc.ToString("X8") + "\r\neva     = 0x" + eva.ToString("X8") + "\r\n";

                    strRetn = "ErrorMessage";
                    // The dialog is shown only when the config setting is exactly "y"; otherwise
                    // the report is dropped.
                    if (_pageshare._configparser._miscsetting._exception_show == "y")
                        System.Windows.MessageBox.Show(strRet32 + strRet34, strRetn);

                    break;
                // Example: val[0] = 3 runs "Asc//1_Enter_MultiSensor_Sensor3.asc", sets a
                // timestamped prefix ending in _MultiSensor_Sensor3 and starts logging with 0x10.
                case drawapi.SWITCH_MULTISENSOR://multiisensor mode, default is single sensor
                    g_sensor_num = val[0];
                    modelControl.modeswitch("Asc//1_Enter_MultiSensor_Sensor" + g_sensor_num.ToString() + ".asc");
                    modelControl.userprefix(1, DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff") + "_MultiSensor_Sensor" + g_sensor_num.ToString());
                    Log_En(0x10);
                    break;
                case drawapi.SWITCH_ASC_TO_IDLE:
                    modelControl.modeswitch("Asc//1_Enter_Idle.asc");
                    break;
            }


            // After local handling, external and internal messages are passed to the feed window.
            if (_ispFeed != null)
            {
                switch (type)
                {
                    case drawapi.SHOW_EXTERNAL_MESSAGE:
                    case drawapi.INTERNAL_MESSAGE:
                        _ispFeed.vm_message_receive(type, val, dataToDraw);
                        break;
                }
            }
            // Detection messages carrying the DETECTION bit go to the split window retagged as
            // SM_DETECTION_MULTISENSOR with the current sensor number; event flags are forwarded
            // unchanged.
            if (_splitwindow != null)
            {
                if (type == drawapi.SM_DETECTION_DRAW)
                {
                    if ((dataToDraw.drawTypes & ((int)drawapi.drawTypes.DETECTION)) != 0)
                    {
                        byte[] sensor_num = new byte[1];
                        sensor_num[0] = g_sensor_num;
                        _splitwindow.vm_message_receive(drawapi.SM_DETECTION_MULTISENSOR, sensor_num, dataToDraw);
                    }
                }
                else if (type == drawapi.SM_EVENTFLAG)
                    _splitwindow.vm_message_receive(type, val, dataToDraw);
            }
        }
        

        /// <summary>
        /// Runs once per second on the timer thread. Counters are copied and zeroed, then scaled by
        /// the measured interval: count*10000/ms, then /10 and rounded. Example: 30 frames over
        /// 1020 ms give 294.1, then 29.41, then 29, shown as "29.0".
        /// </summary>
        public void _Update_FPS_RPS(object source, ElapsedEventArgs e)
        {
            DateTime newtime = DateTime.Now;
            long elapsedTicks = newtime.Ticks - oldelapsedTicks;
            TimeSpan elapsedSpan = new TimeSpan(elapsedTicks);
            double elaptime = elapsedSpan.TotalMilliseconds;

            _time_elaps++;
            //report frame rate
            uint rpc = 0;
            uint fpc = 0;
            double frcount_total = 0;
            double rpcount_total = 0;

            rpc = _reportrate_number;
            fpc = _framecount_number;


            _reportrate_number = 0;
            _framecount_number = 0;

            // On the first tick there is no previous time, so the raw counts are shown as the
            // rate.
            if (oldelapsedTicks == 0)
            {
                rpcount_total = (rpc) / (1);
                frcount_total = (fpc) / (1);
            }
            else
            {
                // A zero interval is treated as one second to avoid dividing by zero.
                if (elaptime == 0) elaptime = 1000;
                rpcount_total = ((double)(rpc) * 1000 * 10) / elaptime;
                frcount_total = ((double)(fpc) * 1000 * 10) / elaptime;

                rpcount_total = Math.Round(((double)(rpcount_total) / 10.0));
                frcount_total = Math.Round(((double)(frcount_total) / 10.0));
                
            }
            oldelapsedTicks = newtime.Ticks;
            FrameCount = "Frame Rate: " + frcount_total.ToString("F1") + " ,Report Rate: " + rpcount_total.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
        }
        /// <summary>
        /// Runs the sensor-5 multisensor script through the same model.
        /// </summary>
        private void requestcapture(string str)
        {
            modelControl.modeswitch("Asc//1_Enter_MultiSensor_Sensor5.asc");
        }
        /// <summary>
        /// Clears both images before switching to the idle script, so no stale frame stays visible.
        /// </summary>
        private void requestdisable(string str)
        {
            Parallel = null;
            RectImage = null;
            modelControl.modeswitch("Asc//1_Enter_Idle.asc");
        }
        #endregion


    }
}
