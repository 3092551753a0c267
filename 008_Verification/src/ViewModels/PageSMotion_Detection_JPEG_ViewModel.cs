/*
 * Opens a sensor mode from an .asc script and shows what ModelControl streams back: parallel
 * frames, JPEG frames, a small special frame, detection rectangles with a text log, and
 * motion/detection indicator colours. The constructor checks the script, copies layout settings,
 * sizes the bitmaps from the driver dimensions, then creates ModelControl, subscribes vm_message,
 * switches mode, starts a one-second rate timer and starts logging. vm_message dispatches on the
 * message type: drawing runs on the WPF dispatcher, counters feed the timer, and range and status
 * messages set slider values or switch the parallel size. Register writes go through the page
 * share's lock. Close stops the model thread and the timer and nulls _api, which queued dispatcher
 * callbacks check before drawing.
 */
using System;
using System.Threading.Tasks;

using System.Windows.Media;
using System.Windows.Forms;
using TheRFramework.Utilities;

using Verification.Common;
using Verification.Model;

namespace Verification.ViewModels
{
    class PageSMotion_Detection_JPEG_ViewModel : BaseViewModel
    {
        /// <summary>
        /// Each bitmap is allocated once and redrawn in place by the draw helper, then reassigned
        /// to its bound property.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap wb_parallel;
        public System.Windows.Media.Imaging.WriteableBitmap wb_JPEG;
        public System.Windows.Media.Imaging.WriteableBitmap wb_rectimage;

        private PageViewModels _pageshare;
        /// <summary>
        /// Fires every 1000 ms on a pool thread to turn the counters into frame and report rates.
        /// </summary>
        private System.Timers.Timer t;

        /// <summary>
        /// Driver image size. The 320x240 defaults remain only when the constructor returns early
        /// because the script is missing.
        /// </summary>
        private int _ori_width = 320;
        private int _ori_height = 240;
        /// <summary>
        /// On-screen size derived from the driver size in the constructor and multiplied by the
        /// page share's scaling when frames arrive.
        /// </summary>
        private int _show_width = 320;
        private int _show_height = 240;

        private ModelControl modelControl;
        private CommonDrawFunc _api = new CommonDrawFunc();
        private double _scaling = 1.0;

        /// <summary>
        /// Counts of type 2 and type 4 messages since the last timer tick; the timer snapshots and
        /// zeroes them.
        /// </summary>
        private uint _framecount_number = 0;
        private uint _reportrate_number = 0;
        private uint _time_elaps = 0;
        private Int64 oldelapsedTicks = 0;

        /// <summary>
        /// Starts at 1, gets 0x10 on a type 12 message and is cleared to 0 on type 13. Val_T4 loads
        /// stored JPEGs only while it is 0.
        /// </summary>
        private int Val_Flag = 1;

        /// <summary>
        /// 1 while the parallel stream is switched to the small special frame, so the size change
        /// is sent once per motion phase rather than on every status message.
        /// </summary>
        private int _internal_parallel_darkflag = 0;

        private byte[] parallelbk2;
        public System.Windows.Media.Imaging.WriteableBitmap wb_parallel_special_frame;
        /// <summary>
        /// Size and bit depth requested from ModelControl in the motion phase; also the size of
        /// wb_parallel_special_frame.
        /// </summary>
        private int _special_frame_width = 80;
        private int _special_frame_height = 60;
        private int _special_frame_bits = 8;

        private string lognaming = "S-motion+JPEG+Detection";

        /// <summary>
        /// Script path: the default below, or "Asc//" plus the page share's file name when that is
        /// non-empty.
        /// </summary>
        private string Path = "";

        private System.Windows.Media.ImageSource _parallel;
        private System.Windows.Media.ImageSource _JPEG;
        private System.Windows.Media.ImageSource _rectImage;
        private System.Windows.Media.ImageSource _Parallel_Special;
        private string _messagestring;
        private string _framecount;

        /// <summary>
        /// Size of the rectangle overlay, reduced in the constructor so that the width stays at or
        /// below 320.
        /// </summary>
        private int _scalewidth = 320;
        private int _scaleheight = 240;
        /// <summary>
        /// Logging bits 0x2 and 0x8 toggled by the two message-box checkboxes and merged in by
        /// Log_En.
        /// </summary>
        private uint _log_value = 0;
        private bool _MessageBox_MsgEn = false;
        private bool _MessageBox_ParallelEn = false;

        /// <summary>
        /// Playback slider values: Val_T2 is the start index, ShowVal_T3 and ShowVal_T4 are raw end
        /// and current indexes, and Val_T3 and Val_T4 are the same indexes unwrapped past 1024.
        /// </summary>
        private int _Val_T5 = 100;
        private int _Val_T3 = 100;
        private int _showVal_T3 = 100;
        private int _Val_T2 = 0;
        private int _showVal_T4 = 100;
        private int _Val_T4 = 50;
        private bool _Val_Button = true;
        private bool _dumpalljpeg = false;
        private bool _Val_End = false;

        /// <summary>
        /// Indicator brushes. The code compares Color_Detected by reference against Brushes.Lime,
        /// so it must be set from the shared Brushes instances.
        /// </summary>
        private SolidColorBrush _Color_Motion = System.Windows.Media.Brushes.Gray;
        private SolidColorBrush _Color_Detection = System.Windows.Media.Brushes.Gray;
        private SolidColorBrush _Color_Detected = System.Windows.Media.Brushes.Gray;

        private Boolean _StatusPolling = true;

        private int _imagewidth;
        private int _imageheight;
        private int _jpegwidth;
        private int _jpegheight;

        private System.Windows.Visibility _frame_visibility = System.Windows.Visibility.Hidden;
        private System.Windows.Visibility _component_visibility = System.Windows.Visibility.Hidden;
        private System.Windows.Visibility _component2_visibility = System.Windows.Visibility.Hidden;
        private System.Windows.Visibility _component3_visibility = System.Windows.Visibility.Hidden;
        private string _component_str = "stop";
        public Command SentCommand { get; set; }

        private System.Windows.Visibility _f5_component_visibility = System.Windows.Visibility.Hidden;
        private string _f5_component_str = "PD/FD Mode";

        /// <summary>
        /// Quality radio states; Middle starts true, matching the value 100 the constructor writes.
        /// </summary>
        private bool _imageQuality_high = false;
        private bool _imageQuality_Middle = true;
        private bool _imageQuality_low = false;

        private int _imagewidth_special;
        private int _imageheight_special;

        /// <summary>
        /// Nothing else is initialized when the script file is missing. In that case vm_message is
        /// never subscribed and only FrameCount shows the failure.
        /// </summary>
        public PageSMotion_Detection_JPEG_ViewModel(PageViewModels pageshare, UIlayerDef uIlayerDef)
        {
            Path = "Asc//1_Enter_S-motion+JPEG+Detection.asc";
            uint flag_reg = 0;


            if (pageshare._ascfilename != "")
                Path = "Asc//" + pageshare._ascfilename;

            if (System.IO.File.Exists(Path) == false)
            {
                FrameCount = "Faile to Load " + Path;
                return;
            }


            // Component_Str takes the layout string only when the f4 component is visible;
            // otherwise it stays "stop", which sentcommand ignores.
            Component_Visibility = uIlayerDef.f4_component_visibility;
            Frame_Visibility = uIlayerDef.f5_visibility;
            if (Component_Visibility == System.Windows.Visibility.Visible)
                Component_Str = uIlayerDef.f4_str;
            Component2_Visibility = uIlayerDef.f4_component2_visibility;
            Component3_Visibility = uIlayerDef.f4_component3_visibility;
            F5_Component_Str = uIlayerDef.f5_str;
            F5_Component_Visibility = uIlayerDef.f5_component_visibility;
            lognaming = uIlayerDef.logname;

            _pageshare = pageshare;
            _ori_width = _pageshare.GetDriverWidth();
            _ori_height = _pageshare.GetDriverHeight();

            // Writes the same quality value as ImageQuality_Middle, under the shared lock.
            _pageshare.ShareGetLock();
            _api_change_imagequality(100);
            _pageshare.ShareReleaseLock();


            // Narrow images are enlarged by an integer factor, for example 160x120 gives factor 2
            // and 320x240, and 100 wide gives factor 3 and 300. The driver width must be non-zero.
            if (_ori_width <= 320)
            {
                int factor = 320 / _ori_width;
                _show_width = factor * _ori_width;
                _show_height = factor * _ori_height;
            }
            else
            {
                // For wider images, 640x480 gives factor 2 and a 320x240 display size.
                float factor = _ori_width / 320;
                _show_width = (int)(_ori_width / factor);
                _show_height = (int)(_ori_height / factor);
            }

            _pageshare.SetDefaultScaling(_ori_width, _ori_height, _show_width, _show_height);

            ImageHeight = _show_height;
            ImageWidth = _show_width;
            JPEGHeight = _show_height;
            JPEGWidth = _show_width;

            wb_parallel = new System.Windows.Media.Imaging.WriteableBitmap(
                            _ori_width, _ori_height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);

            // The shift pair rounds the JPEG bitmap height down to a multiple of 8, for example
            // 250 becomes 248.
            int jpeg_height = _ori_height >> 3;
            jpeg_height = jpeg_height << 3;
            wb_JPEG = new System.Windows.Media.Imaging.WriteableBitmap(
                            _ori_width, jpeg_height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);

            // The ratio is the width divided by 320 and rounded up. For example, 640x480 gives
            // ratio 2 and a 320x240 overlay, and 400 wide gives ratio 2 and 200 wide.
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

            wb_rectimage = new System.Windows.Media.Imaging.WriteableBitmap(
                            _scalewidth, _scaleheight, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);


            // The draw helper's ARGB buffer must match the overlay bitmap, because fillrectdraw
            // draws into wb_rectimage at this size.
            _api._Set_ARGB_Size(_scalewidth, _scaleheight);

            // The 80x60 special frame is shown at the main display size, through
            // ImageWidth_Special and ImageHeight_Sepcial.
            wb_parallel_special_frame = new System.Windows.Media.Imaging.WriteableBitmap(
                            _special_frame_width, _special_frame_height, 96, 96,
                            System.Windows.Media.PixelFormats.Bgr24, null);
            Parallel_Special = wb_parallel_special_frame;
            ImageWidth_Special = _show_width;
            ImageHeight_Sepcial = _show_height;
            SentCommand = new Command(sentcommand);

            // ModelControl is created with flags 3, or 7 when the page share's
            // DisplayCurrentNotifyMethod returns true.
            if (_pageshare.DisplayCurrentNotifyMethod())
                flag_reg = 4;
            modelControl = new ModelControl(_pageshare, (uint)(3 | flag_reg));
            // The handler is attached before the mode switch, so messages raised from the mode
            // switch onward reach vm_message.
            modelControl._vm_message_handler += vm_message;
            modelControl.modeswitch(Path);

            t = new System.Timers.Timer(1000);
            t.Elapsed += _Update_FPS_RPS;
            t.AutoReset = true;
            t.Enabled = true;

            // Base value of the JPEG read flags; DumpAllJPEG later toggles bit 1 on top of it.
            modelControl._read_all_jpeg = 16;
            Log_En(16);
            // The monitor is added and the extra parallel buffer of width*height*3 bytes is
            // allocated only when the frame area is visible.
            if (Frame_Visibility == System.Windows.Visibility.Visible)
            {
                modelControl.add_monitor(0, 125);
                parallelbk2 = new byte[_ori_height * _ori_width * 3];
            }
        }

        /// <summary>
        /// Restarts logging under lognaming with the caller's bits plus the checkbox bits plus 16.
        /// For example, flag 0 with _log_value 0x8 gives 0x18.
        /// </summary>
        public void Log_En(uint flag)
        {
            flag |= _log_value;
            flag |= 16;
            if (this.modelControl != null)
                this.modelControl.log_start(lognaming, flag);
        }

        /// <summary>
        /// Safe to call after an early constructor return, because modelControl and t are checked
        /// for null. Callbacks already queued on the dispatcher return without drawing once _api is
        /// null.
        /// </summary>
        public void Close()
        {
            if (modelControl != null)
                modelControl.AbortThread();
            if (t != null)
            {
                t.Close();
                t = null;
            }
            parallelbk2 = null;
            wb_JPEG = null;
            wb_parallel = null;
            wb_rectimage = null;
            wb_parallel_special_frame = null;
            modelControl = null;
            _api = null;
        }

        /// <summary>
        /// Drops the array references held by the draw payload once a frame has been drawn.
        /// </summary>
        private void _free_message_memory(byte[] val, DataToDraw dataToDraw)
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
        /// Called from ModelControl's event. Bitmap work is queued with BeginInvoke, so a payload
        /// must stay intact until its callback runs; for those types the arrays are released inside
        /// the callback.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {

            switch (type)
            {
                case 11:
                    {
                        // Bit 1 (JPEG data) is checked before bit 2 (detection rectangles), so a
                        // payload with both bits set draws only the JPEG.
                        if ((dataToDraw.drawTypes & 1) != 0)
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                (System.Action)(() =>
                                {
                                    int h = _ori_height;
                                    if (_api == null)
                                        return;
                                    // The height is derived from the array length. For example,
                                    // 230400 bytes at width 320 gives 230400/960 = 240 rows; an
                                    // empty array keeps the driver height.
                                    if (dataToDraw._UIBGRArray.Length != 0)
                                        h = dataToDraw._UIBGRArray.Length / (_ori_width * 3);
                                    _api.fillparalleldraw(_ori_width, h, ref wb_JPEG, dataToDraw._UIBGRArray);
                                    JPEG = wb_JPEG;
                                })
                             );

                        }
                        else if ((dataToDraw.drawTypes & 2) != 0)
                        {
                            // Builds one text line per detected box, stamps each box with the page
                            // share's line thickness and draws the boxes on the overlay.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                (System.Action)(() =>
                                {
                                    string i = "";
                                    if (_api == null)
                                        return;
                                    for (int j = 0; j < dataToDraw.regDataArray.Count; j++)
                                    {
                                        i += string.Format("idx={0,-3} X {1,-6}  Y {2,-6}  W {3,-6} H {4,-6} C {5,-6} Conf {6}\n",
                                                            j.ToString(),
                                                            dataToDraw.regDataArray[j].X,
                                                            dataToDraw.regDataArray[j].Y,
                                                            dataToDraw.regDataArray[j].Width,
                                                            dataToDraw.regDataArray[j].Height,
                                                            dataToDraw.regDataArray[j].classtype,
                                                            dataToDraw.regDataArray[j].conf);
                                        dataToDraw.regDataArray[j].Thickness = _pageshare.Thickness;
                                    }
                                    // Appends a timestamped block to the log text. The
                                    // MessageString setter clears the backing text once it grows
                                    // past 10000 characters.
                                    _messagestring += string.Format("{0} \nNum {1}\n{2}",
                                        System.DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff"),
                                        dataToDraw.regDataArray.Count.ToString(), i);
                                    // The scale passed is the integer ratio of driver width to
                                    // overlay width, for example 640/320 = 2.
                                    _api.fillrectdraw(_scalewidth, _scaleheight,
                                        _ori_width / _scalewidth,
                                        ref wb_rectimage, dataToDraw.regDataArray);
                                    RectImage = wb_rectimage;

                                    MessageString = _messagestring;


                                })
                             );
                            // Set from the calling thread, outside the dispatcher callback: lime
                            // when any box is present, grey otherwise. It applies only when the
                            // frame area is shown.
                            if (this.Frame_Visibility == System.Windows.Visibility.Visible)
                            {
                                if (dataToDraw.regDataArray.Count > 0)
                                    Color_Detected = System.Windows.Media.Brushes.Lime;
                                else
                                    Color_Detected = System.Windows.Media.Brushes.Gray;
                            }
                        }
                    }
                    break;
                // Parallel frame at driver size. The display size is recomputed only when the page
                // share's scaling differs from the cached _scaling.
                case 0:
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            (System.Action)(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(_ori_width, _ori_height, ref wb_parallel, val);

                                if (_scaling != this._pageshare.ImageScalingResult)
                                {
                                    // For example, 320x240 at scaling 1.5 gives 480x360, and
                                    // ModifySize shows "480 x 360".
                                    ImageHeight = (int)(_show_height * _pageshare.ImageScalingResult);
                                    ImageWidth = (int)(_show_width * _pageshare.ImageScalingResult);
                                    _scaling = this._pageshare.ImageScalingResult;
                                    _pageshare.ModifySize = ImageWidth.ToString() + " x " + ImageHeight.ToString();
                                }
                                Parallel = wb_parallel;
                                _free_message_memory(val, dataToDraw);
                            })
                         );
                    }
                    break;
                // Special-frame image, always drawn at the fixed 80x60 size.
                case 21:
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                              (System.Action)(() =>
                              {
                                  if (_api == null)
                                      return;
                                  _api.fillparalleldraw(_special_frame_width, _special_frame_height, ref wb_parallel_special_frame, val);
                                  Parallel_Special = wb_parallel_special_frame;
                                  _free_message_memory(val, dataToDraw);
                              })
                         );
                    }
                    break;
                // Full-size JPEG. Val_T4 also uses this path to show a JPEG replayed from disk.
                case 8:
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            (System.Action)(() =>
                            {
                                if (_api == null)
                                    return;
                                _api.fillparalleldraw(_ori_width, _ori_height, ref wb_JPEG, val);
                                JPEG = wb_JPEG;
                                _free_message_memory(val, dataToDraw);
                            })
                         );
                    }
                    break;
                case 12:
                    // Three little-endian 32-bit values from bytes 0–3, 4–7 and 8–11, so the
                    // payload needs at least 12 bytes.
                    Val_T2 = val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24);
                    ShowVal_T3 = val[4] + (val[5] << 8) + (val[6] << 16) + (val[7] << 24);
                    Val_T5 = val[8] + (val[9] << 8) + (val[10] << 16) + (val[11] << 24);
                    // Frame indexes wrap at 1024. If the end is before the start, 1024 is added so
                    // the slider range stays increasing; for example, start 1000, end 5 gives
                    // 1029.
                    if (ShowVal_T3 < Val_T2)
                        Val_T3 = ShowVal_T3 + 1024;
                    else
                        Val_T3 = ShowVal_T3;
                    // The 0x10 bit keeps Val_T4 from loading files until a type 13 message clears
                    // the flag. The button is disabled for the same period.
                    Val_Flag |= 0x10;
                    Val_Button = false;
                    Val_End = false;
                    _free_message_memory(val, dataToDraw);
                    break;
                // Enables replay. Val_End is then forced back to false by its own setter unless
                // DumpAllJPEG is on.
                case 13:
                    Val_Flag = 0;
                    Val_End = true;
                    Val_Button = true;
                    _free_message_memory(val, dataToDraw);
                    break;
                case 9:
                    // The current index unwraps against the start, for example start 1000 and
                    // current 3 gives 1027. While Val_Flag is 0, setting Val_T4 also loads and
                    // draws the matching stored JPEG.
                    ShowVal_T4 = val[0] + (val[1] << 8) + (val[2] << 16) + (val[3] << 24);
                    if (ShowVal_T4 < Val_T2)
                        Val_T4 = ShowVal_T4 + 1024;
                    else
                        Val_T4 = ShowVal_T4;
                    _free_message_memory(val, dataToDraw);
                    break;
                // Bit 0 of byte 1 selects the detection phase. In that phase the parallel stream
                // is restored to driver size at 8 times the driver's image bits, the special image
                // is cleared and the motion-phase latch is reset.
                case 5:
                    if ((val[1] & 0x01) != 0)
                    {
                        Color_Motion = System.Windows.Media.Brushes.Gray;
                        Color_Detection = System.Windows.Media.Brushes.Lime;
                        modelControl.change_parallelsize((uint)_ori_width, (uint)_ori_height, (uint)(8 * _pageshare.GetDriverImageBits()));
                        this.Parallel_Special = null;
                        _internal_parallel_darkflag = 0;
                    }
                    else
                    {
                        // Motion phase: bit 2 of byte 1 chooses lime or yellow for the motion
                        // indicator.
                        if ((val[1] & 0x04) != 0)//Motion Matched
                            Color_Motion = System.Windows.Media.Brushes.Lime;
                        else
                            Color_Motion = System.Windows.Media.Brushes.Yellow;
                        Color_Detection = System.Windows.Media.Brushes.Gray;
                        // Leaving a detected state resets the latch, so the block below switches
                        // to the small frame again.
                        if (Color_Detected == System.Windows.Media.Brushes.Lime)
                        {
                            Color_Detected = System.Windows.Media.Brushes.Gray;
                            _internal_parallel_darkflag = 0;
                        }


                        // On the first motion message of a phase, the full-size images are cleared
                        // and the stream is switched to 80x60 at 8 bits.
                        if (_internal_parallel_darkflag == 0)
                        {
                            _internal_parallel_darkflag = 1;
                            RectImage = null;
                            Parallel = null;
                            modelControl.change_parallelsize((uint)_special_frame_width, (uint)_special_frame_height, (uint)(_special_frame_bits));
                        }
                    }
                    _free_message_memory(val, dataToDraw);
                    break;
                // Only counted here; the timer turns these counts into rates.
                case 4:
                    _reportrate_number++;
                    _free_message_memory(val, dataToDraw);
                    break;
                case 2:
                    _framecount_number++;
                    _free_message_memory(val, dataToDraw);
                    break;
                case 23:
                    {

                        // Four little-endian 32-bit words from bytes 0–15 are shown in hex. Bytes
                        // 16 and 17 form the version text, for example 3 and 12 give "v03_12".
                        uint ostrap = val[0] + ((uint)val[1] << 8) + ((uint)val[2] << 16) + ((uint)val[3] << 24);
                        uint itype = val[4] + ((uint)val[5] << 8) + ((uint)val[6] << 16) + ((uint)val[7] << 24);
                        uint ipc = val[8] + ((uint)val[9] << 8) + ((uint)val[10] << 16) + ((uint)val[11] << 24);
                        uint eva = val[12] + ((uint)val[13] << 8) + ((uint)val[14] << 16) + ((uint)val[15] << 24);
                        string info1 = "FirmwareVersion = v" + val[16].ToString("D2") + "_" + val[17].ToString("D2") + "\r\n\r\n";
                        string info2 = "ostrap = 0x" + ostrap.ToString("X8") +
                                             "\r\nitype   = 0x" + itype.ToString("X8") +
                                             "\r\nipc      = 0x" + ipc.ToString("X8") +
                                             "\r\neva     = 0x" + eva.ToString("X8") + "\r\n";
                        string info3 = "ErrorMessage";
                        // The dialog appears only when the configuration's exception setting is
                        // exactly "y"; the payload is released either way.
                        if (this._pageshare._configparser._miscsetting._exception_show == "y")
                            System.Windows.MessageBox.Show(info1 + info2, info3);
                        _free_message_memory(val, dataToDraw);
                    }
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Acts on the current button label, compared in lower case; any other label, including the
        /// default "stop", does nothing.
        /// </summary>
        public void sentcommand()
        {
            switch (Component_Str.ToLower())
            {
                case "save jpegs":
                    _pageshare.ShareGetLock();
                    _pageshare.ShareRegisterWrite(0x21, 10);
                    _pageshare.ShareReleaseLock();
                    break;
                case "trigger jpeg":
                    _pageshare.ShareGetLock();
                    _pageshare.ShareRegisterWrite(0x50, 1);
                    _pageshare.ShareReleaseLock();
                    break;
                case "reset mode":
                    // "Reset mode" reruns the same script, sets sub-event 1 and restarts logging
                    // with the same flags the constructor uses.
                    this.modelControl.modeswitch(Path);
                    modelControl.subevent_set(1);
                    Log_En(16);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes per-second rates from the counts since the last tick, then shows them with the
        /// number of ticks so far.
        /// </summary>
        public void _Update_FPS_RPS(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            System.DateTime now = System.DateTime.Now;
            Int64 itick = now.Ticks - oldelapsedTicks;
            TimeSpan times = new TimeSpan(itick);
            double milliseconds = times.TotalMilliseconds;
            _time_elaps++;

            // The counts are snapshotted and zeroed first, so messages arriving after this point
            // count toward the next tick.
            uint reportvalue = _reportrate_number;
            uint framecountvalue = _framecount_number;

            double reportrate = 0;
            double framecountrate = 0;

            this._reportrate_number = 0;
            this._framecount_number = 0;

            // On the first tick there is no previous time, so the raw counts are shown as
            // per-second rates.
            if (oldelapsedTicks == 0)
            {
                reportrate = reportvalue / 1;
                framecountrate = framecountvalue / 1;
            }
            else
            {
                if (milliseconds == 0)
                    milliseconds = 1000;
                // Multiplying by 10 and later dividing by 10 leaves round(count*1000/ms). For
                // example, 30 frames in 1005 ms gives 29.85, which rounds to 30 and shows as
                // "30.0".
                reportrate = reportvalue * 1000 * 10 / milliseconds;
                framecountrate = framecountvalue * 1000 * 10 / milliseconds;

                reportrate = Math.Round(reportrate / 10d);
                framecountrate = Math.Round(framecountrate / 10d);
            }
            oldelapsedTicks = now.Ticks;

            FrameCount = "Frame Rate: " + framecountrate.ToString("F1")
                    + " ,Report Rate: " + reportrate.ToString("F1") + " ,TimeElaps :" + _time_elaps.ToString();
        }





        public System.Windows.Media.ImageSource Parallel
        {
            get { return this._parallel; }
            set { RaisePropertyChanged(ref this._parallel, value, nameof(Parallel)); }
        }

        public System.Windows.Media.ImageSource JPEG
        {
            get { return this._JPEG; }
            set { RaisePropertyChanged(ref this._JPEG, value, nameof(JPEG)); }
        }

        public System.Windows.Media.ImageSource RectImage
        {
            get { return this._rectImage; }
            set { RaisePropertyChanged(ref this._rectImage, value, nameof(RectImage)); }
        }

        public System.Windows.Media.ImageSource Parallel_Special
        {
            get { return this._Parallel_Special; }
            set { RaisePropertyChanged(ref this._Parallel_Special, value, nameof(Parallel_Special)); }
        }

        public string MessageString
        {
            get { return this._messagestring; }
            // The bound text is raised first, then the backing field is cleared past 10000
            // characters, so the next append starts a new log while the screen keeps the last
            // text.
            set
            {
                RaisePropertyChanged(ref this._messagestring, value, nameof(MessageString));
                if (_messagestring.Length > 10000)
                    _messagestring = "";
            }
        }

        /// <summary>
        /// Toggles log bit 0x2 and restarts logging with the new bits.
        /// </summary>
        public Boolean MessageBox_MsgEn
        {
            get { return this._MessageBox_MsgEn; }
            set
            {
                RaisePropertyChanged(ref this._MessageBox_MsgEn, value, nameof(MessageBox_MsgEn));
                if (_MessageBox_MsgEn)
                    _log_value |= 0x2;
                else
                    _log_value &= ~(uint)(0x2);
                Log_En(_log_value);
            }
        }

        /// <summary>
        /// Toggles log bit 0x8 and restarts logging with the new bits.
        /// </summary>
        public Boolean MessageBox_ParallelEn
        {
            get { return this._MessageBox_ParallelEn; }
            set
            {
                RaisePropertyChanged(ref this._MessageBox_ParallelEn, value, nameof(MessageBox_ParallelEn));
                if (_MessageBox_ParallelEn)
                    _log_value |= 0x8;
                else
                    _log_value &= ~(uint)(0x8);
                Log_En(_log_value);
            }
        }

        public string FrameCount
        {
            get { return this._framecount; }
            set { RaisePropertyChanged(ref this._framecount, value, nameof(FrameCount)); }
        }

        public int Val_T5
        {
            get { return this._Val_T5; }
            set { RaisePropertyChanged(ref this._Val_T5, value, nameof(Val_T5)); }
        }

        public int Val_T3
        {
            get { return this._Val_T3; }
            set { RaisePropertyChanged(ref this._Val_T3, value, nameof(Val_T3)); }
        }

        public int ShowVal_T3
        {
            get { return this._showVal_T3; }
            set { RaisePropertyChanged(ref this._showVal_T3, value, nameof(ShowVal_T3)); }
        }

        public int Val_T2
        {
            get { return this._Val_T2; }
            set { RaisePropertyChanged(ref this._Val_T2, value, nameof(Val_T2)); }
        }

        public int ShowVal_T4
        {
            get { return this._showVal_T4; }
            set { RaisePropertyChanged(ref this._showVal_T4, value, nameof(ShowVal_T4)); }
        }

        /// <summary>
        /// Slider position for replay; setting it also draws the matching stored JPEG when replay
        /// is enabled.
        /// </summary>
        public int Val_T4
        {
            get { return this._Val_T4; }
            set
            {
                RaisePropertyChanged(ref this._Val_T4, value, nameof(Val_T4));
                if (Val_Flag == 0)
                {
                    try
                    {
                        // The unwrapped position goes back to a file index, for example 1027 gives
                        // "_3.jpg" after the log path. Any load or decode failure is swallowed and
                        // the display stays as it was.
                        int val = _Val_T4 % 1024;
                        byte[] jpeg = jpegfile_to_rgbarray(modelControl.log_jpeg_path() + "_" + val.ToString() + ".jpg");
                        ShowVal_T4 = val;
                        vm_message(8, jpeg, null);
                    }
                    catch { }
                }
            }
        }

        public Boolean Val_Button
        {
            get { return this._Val_Button; }
            set { RaisePropertyChanged(ref this._Val_Button, value, nameof(Val_Button)); }
        }

        /// <summary>
        /// Decodes a JPEG file into a 24-bit BGR byte array and sets JPEGWidth and JPEGHeight to
        /// the file's size.
        /// </summary>
        private byte[] jpegfile_to_rgbarray(string path)
        {

            System.Windows.Media.Imaging.BitmapImage image =
                new System.Windows.Media.Imaging.BitmapImage(new Uri(path));

            System.Windows.Media.Imaging.FormatConvertedBitmap roundedBitmap = new System.Windows.Media.Imaging.FormatConvertedBitmap();
            roundedBitmap.BeginInit();
            roundedBitmap.Source = image;
            roundedBitmap.DestinationFormat = System.Windows.Media.PixelFormats.Bgr24;
            roundedBitmap.EndInit();
            // Freezing makes the converted bitmap read-only before its pixels are copied.
            roundedBitmap.Freeze();

            int height = roundedBitmap.PixelHeight;
            int width = roundedBitmap.PixelWidth;
            this.JPEGHeight = height;
            this.JPEGWidth = width;

            int bitsPerPixel = roundedBitmap.Format.BitsPerPixel;
            // At 24 bits per pixel the stride is width*3, for example 960 bytes for 320 pixels, so
            // the buffer is stride*height.
            int stride = width * ((bitsPerPixel + 7) / 8);

            byte[] bits = new byte[height * stride];
            roundedBitmap.CopyPixels(bits, stride, 0);


            return bits;
        }

        /// <summary>
        /// Only bit 1 of the model's JPEG read flags changes, so the 16 set in the constructor is
        /// kept; for example, 16 becomes 17 and back.
        /// </summary>
        public bool DumpAllJPEG
        {
            get { return this._dumpalljpeg; }
            set
            {
                RaisePropertyChanged(ref this._dumpalljpeg, value, nameof(DumpAllJPEG));
                if (_dumpalljpeg == false)
                    modelControl._read_all_jpeg &= ~1;
                else
                    modelControl._read_all_jpeg |= 1;
            }
        }

        public bool Val_End
        {
            get { return this._Val_End; }
            set
            {
                RaisePropertyChanged(ref this._Val_End, value, nameof(Val_End));
                if (Val_End == true)
                {
                    // Without JPEG dumping the end flag cannot stay true. The setter sets itself
                    // to false, which raises the change a second time.
                    if (DumpAllJPEG == false)
                        this.Val_End = false;
                }
            }
        }

        public SolidColorBrush Color_Motion
        {
            get { return this._Color_Motion; }
            set { RaisePropertyChanged(ref this._Color_Motion, value, nameof(Color_Motion)); }
        }
        public SolidColorBrush Color_Detection
        {
            get { return this._Color_Detection; }
            set { RaisePropertyChanged(ref this._Color_Detection, value, nameof(Color_Detection)); }
        }
        public SolidColorBrush Color_Detected
        {
            get { return this._Color_Detected; }
            set { RaisePropertyChanged(ref this._Color_Detected, value, nameof(Color_Detected)); }
        }
        /// <summary>
        /// Turning polling off greys both indicators before stopping the monitor. The
        /// null-conditional calls cover a missing modelControl after Close or an early constructor
        /// return.
        /// </summary>
        public bool StatusPolling
        {
            get { return _StatusPolling; }
            set
            {
                RaisePropertyChanged(ref this._StatusPolling, value, nameof(StatusPolling));
                if (_StatusPolling == true)
                    modelControl?.start_monitor();
                else
                {
                    Color_Motion = System.Windows.Media.Brushes.Gray;
                    Color_Detection = System.Windows.Media.Brushes.Gray;
                    modelControl?.stop_monitor();
                }
            }
        }





        public int ImageWidth
        {
            get { return this._imagewidth; }
            set { RaisePropertyChanged(ref this._imagewidth, value, nameof(ImageWidth)); }
        }
        public int ImageHeight
        {
            get { return this._imageheight; }
            set { RaisePropertyChanged(ref this._imageheight, value, nameof(ImageHeight)); }
        }
        public int JPEGWidth
        {
            get { return this._jpegwidth; }
            set { RaisePropertyChanged(ref this._jpegwidth, value, nameof(JPEGWidth)); }
        }
        public int JPEGHeight
        {
            get { return this._jpegheight; }
            set { RaisePropertyChanged(ref this._jpegheight, value, nameof(JPEGHeight)); }
        }

        public System.Windows.Visibility Frame_Visibility
        {
            get { return this._frame_visibility; }
            set { RaisePropertyChanged(ref this._frame_visibility, value, nameof(Frame_Visibility)); }
        }
        public System.Windows.Visibility Component_Visibility
        {
            get { return this._component_visibility; }
            set { RaisePropertyChanged(ref this._component_visibility, value, nameof(Component_Visibility)); }
        }
        public System.Windows.Visibility Component2_Visibility
        {
            get { return this._component2_visibility; }
            set { RaisePropertyChanged(ref this._component2_visibility, value, nameof(Component2_Visibility)); }
        }
        public System.Windows.Visibility Component3_Visibility
        {
            get { return this._component3_visibility; }
            set { RaisePropertyChanged(ref this._component3_visibility, value, nameof(Component3_Visibility)); }
        }
        public string Component_Str
        {
            get { return this._component_str; }
            set { RaisePropertyChanged(ref this._component_str, value, nameof(Component_Str)); }
        }

        public System.Windows.Visibility F5_Component_Visibility
        {
            get { return this._f5_component_visibility; }
            set { RaisePropertyChanged(ref this._f5_component_visibility, value, nameof(F5_Component_Visibility)); }
        }

        public string F5_Component_Str
        {
            get { return this._f5_component_str; }
            set { RaisePropertyChanged(ref this._f5_component_str, value, nameof(F5_Component_Str)); }
        }

        /// <summary>
        /// Writes the given quality byte to register 0x69; every caller holds the shared lock
        /// around it.
        /// </summary>
        private void _api_change_imagequality(byte val)
        {
            _pageshare.ShareRegisterWrite(0x69, val);
        }

        /// <summary>
        /// Each quality setter writes only when set to true, so the radio button that is being
        /// cleared sends nothing. High, Middle and Low write 32, 100 and 128.
        /// </summary>
        public bool ImageQuality_High
        {
            get => _imageQuality_high;
            set
            {
                RaisePropertyChanged(ref _imageQuality_high, value, nameof(ImageQuality_High));
                if (value == true)
                {
                    _pageshare.ShareGetLock();
                    _api_change_imagequality(32);
                    _pageshare.ShareReleaseLock();
                }
            }
        }

        public bool ImageQuality_Middle
        {
            get => _imageQuality_Middle;
            set
            {
                RaisePropertyChanged(ref _imageQuality_Middle, value, nameof(ImageQuality_Middle));
                if (value == true)
                {
                    _pageshare.ShareGetLock();
                    _api_change_imagequality(100);
                    _pageshare.ShareReleaseLock();
                }
            }
        }

        public bool ImageQuality_Low
        {
            get => _imageQuality_low;
            set
            {
                RaisePropertyChanged(ref _imageQuality_low, value, nameof(ImageQuality_Low));
                if (value == true)
                {
                    _pageshare.ShareGetLock();
                    _api_change_imagequality(128);
                    _pageshare.ShareReleaseLock();
                }
            }
        }

        public int ImageWidth_Special
        {
            get { return this._imagewidth_special; }
            set { RaisePropertyChanged(ref this._imagewidth_special, value, nameof(ImageWidth_Special)); }
        }
        public int ImageHeight_Sepcial
        {
            get { return this._imageheight_special; }
            set { RaisePropertyChanged(ref this._imageheight_special, value, nameof(ImageHeight_Sepcial)); }
        }
    }
}
