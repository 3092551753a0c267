/*
 * ModelControl runs the device data pipeline. The constructor sets hardware registers, creates
 * algorithm objects chosen by flag bits, and starts up to three worker threads and a one-shot
 * display timer. controlflow waits on a manual event and reads the device event value under the
 * shared lock. It fetches report data and passes ParserData to parserflow through a bounded
 * ConcurrentQueue; an event with bit 0x40 also wakes jpegflow, which reads JPEG frames by T index.
 * parserflow picks a parser by event value, logs the result and posts DataToDraw through
 * vm_message or through the display queue that the timer drains. AbortThread sets _abort_flag,
 * stops the events and threads, empties the queues and puts the device back in idle mode.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Verification.Common;
using Verification.Model;
using Verification.Model.Parser;
using Verification.ViewModels;
using Verification.Message;
using PostProcess;
using VMath = System.Math;

namespace Verification.Model
{
    public class ModelControl
    {
        /// <summary>
        /// Size of the T-index ring. jpegflow adds it to an end index that has wrapped below its
        /// start, and takes loop indices modulo it before passing them to the reader or using them
        /// in file names.
        /// </summary>
        private const int DEFAULT_TINDEX = 1024;

        #region global variables
        private ParallelProcess parallelProcess;
        private Thread _controlThread;
        private ManualResetEvent _controlthread_event;
        private int _width;
        private int _height;
        private Log _log;
        /// <summary>
        /// Set once, at the end of the constructor, from bit 5 of register 0x7d in bank 0. It is
        /// handed to every FaceIDParser.
        /// </summary>
        private readonly bool hasAlignedFaceCrop;
        /// <summary>
        /// _logEnFlag holds bits 1 to 9 of the last log_start flag. Bit 0x2 enables parser and CSV
        /// logs, 0x8 parallel images and 0x10 JPEG frames. _logEnSet records that the log folder
        /// has already been created.
        /// </summary>
        private uint _logEnFlag = 0, _logEnSet = 0;

        /*Parser thread accelerate*/
        private Thread _jpegThread;
        /// <summary>
        /// Auto-reset, so each Set releases exactly one jpegflow pass.
        /// </summary>
        private AutoResetEvent _jpegthread_event;
        /// <summary>
        /// controlflow sets this before it signals, and jpegflow_end clears it. A JPEG event that
        /// arrives while a pass is running is dropped, not queued.
        /// </summary>
        private bool _jpegthread_in_progress = false;
        /// <summary>
        /// Timestamp or user prefix taken from the controlflow pass that triggered the JPEG read.
        /// It is used for frame names and by log_jpeg_path.
        /// </summary>
        private string _jpegPrefix = "";
        /// <summary>
        /// Mode bits, read once at the start of each JPEG pass. 0x01 reads every index from T2 to
        /// T3, 0x10 reads only T4, and any other value reads only T3.
        /// </summary>
        public int _read_all_jpeg = 0;

        private Thread _parserThread;
        /// <summary>
        /// Manual reset, so parserflow keeps looping while it is set. parserflow resets it once the
        /// queue is empty.
        /// </summary>
        private ManualResetEvent _parserthread_event;
        private bool _parserthread_in_progress = false;

        /// <summary>
        /// Created only when flag bit 0x01 starts the worker threads. controlflow trims it to
        /// _MaxQueueCount entries.
        /// </summary>
        private ConcurrentQueue<ParserData> _ParserQueue;

        //algorithm object class
        private Segmentation.algo_seg _algo_Seg;
        private algo_ske _algo_Ske;
        private algo_fkp _algo_fkp;
        private algo_hkp _algo_hkp;
        private algo_ske_12kp _algo_ske_12kp;

        /// <summary>
        /// When non-null at the start of a JPEG pass, it is copied and cleared. Its detection data
        /// is then combined with the frame at max_T_arrayIdx.
        /// </summary>
        private IsrData g_isrDataObj = null;  //use for jpeg flow

        private PageViewModels _share;

        private DataReaderClass _dataReader = null;
        private StatusProcess _statusprocess;

        private AscReader _ascReader;
        public ConfigParser _configparser;

        private int _userassign_prefix_flag = 0;
        private string _userassign_prefix = "";

        private int _ispfeed_enable = 0;

        /// <summary>
        /// Height passed to SegmentationParser. The constructor lowers it to 22 when the driver
        /// height is not a multiple of 240.
        /// </summary>
        private int segmentationheight = 30;

        public event _message_handler _vm_message_handler;

        /// <summary>
        /// Interval of the display timer in milliseconds. The timer fires once and is re-armed by
        /// its own handler.
        /// </summary>
        private int _displaytimeout = 1;
        private System.Timers.Timer _display_timer;

        private uint _controlthreaddelay = 5;
        private byte[] parallblank;
        /// <summary>
        /// Background image with three bytes per pixel, filled with one constant colour triple. It
        /// is built only when segmentation is enabled.
        /// </summary>
        private byte[] _SegmentationBG;

        /// <summary>
        /// 0 selects the read path based on the data description in controlflow; any other value
        /// selects FastGetReportDataFromFX3.
        /// </summary>
        private int _enable_faster_protocol = 0;

        /// <summary>
        /// Holds skeleton and segmentation results. OnDisplayTimerEvent removes one entry per tick
        /// and sends it as message 20.
        /// </summary>
        private ConcurrentQueue<DataToDraw> _DisplayQueue;

        /// <summary>
        /// Shared cap for the parser and display queues. When they overflow, the oldest entries are
        /// dropped, so the newest data wins.
        /// </summary>
        private int _MaxQueueCount = 2;

        /// <summary>
        /// Each worker checks this right after its wait returns and exits if it is 1.
        /// </summary>
        private int _abort_flag = 0;
        #endregion

        /// <summary>
        /// Message codes raised through this delegate in this class are 4, 9, 11, 12, 13, 17, 20
        /// and 23.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);

        public ModelControl(PageViewModels pageshare, uint flag)
        {
            /*mode select 1: bypass; 2: parsing*/
            int mode = 0;

            // The order matters here. Driver size and config are read and the driver started
            // before any register access, and the QSPI and MIPI selection runs before threads or
            // the timer exist.
            _width = pageshare.GetDriverWidth();
            _height = pageshare.GetDriverHeight();
            _share = pageshare;
            _configparser = pageshare._configparser;

            _share.StartDriverRun();

            _QSPISelect_for_FW();
            _MIPISelect_for_FW();

            // Bit 0x04 chooses reader mode 1; otherwise mode 2 is passed to DataReaderClass.
            if ((flag & 0x04) != 0)
            {
                mode = 1;
            }
            else
            {
                mode = 2;
            }

            if ((flag & 0x200) != 0)
                _enable_faster_protocol = 0;

            if ((flag & 0x08) != 0)
                _ispfeed_enable = 1;

            // Bit 0x80 enables segmentation: its algorithm object, its row height and its
            // background buffer.
            if ((flag & 0x80) != 0)
            {
                _algo_Seg = new Segmentation.algo_seg();
                _algo_Seg.InitialFunc();

                // For example, a height of 240 or 480 keeps 30, while a height of 200 gives 22.
                if (_height % 240 != 0)
                {
                    segmentationheight = 22;
                }

                // width × height × 3 bytes. For example, 320×240 gives 230400 bytes, filled three
                // bytes at a time.
                _SegmentationBG = new byte[_width * _height * 3];
                for (int i = 0; i < _SegmentationBG.Length; i += 3)
                {
                    _SegmentationBG[i + 0] = 14;
                    _SegmentationBG[i + 1] = 201;
                    _SegmentationBG[i + 2] = 255;
                }
            }

            if ((flag & 0x100) != 0)
            {
                _algo_Ske = new algo_ske();
                _algo_Ske.InitialFunc();
            }

            if ((flag & 0x20) != 0)
            {
                _algo_fkp = new algo_fkp();
                parallblank = new byte[_share.GetDriverHeight() * _share.GetDriverWidth() * 3];
                Array.Clear(parallblank, 0, parallblank.Length);
            }

            if ((flag & 0x40) != 0)
            {
                _algo_hkp = new algo_hkp();
                parallblank = new byte[_share.GetDriverHeight() * _share.GetDriverWidth() * 3];
                Array.Clear(parallblank, 0, parallblank.Length);
            }

            // The 0x300 mask is true when either 0x100 or 0x200 is set. So the 12-keypoint object
            // also exists whenever the skeleton bit 0x100 is set.
            if ((flag & 0x300) != 0)
            {
                _algo_ske_12kp = new algo_ske_12kp();
            }

            _dataReader = new DataReaderClass(_share, mode, _configparser._miscsetting._iolevel);

            parallelProcess = new ParallelProcess(_share, _width, _height, _share.GetDriverImageBits());
            // Messages from ParallelProcess and StatusProcess are sent through vm_message into
            // this class's own _vm_message_handler.
            parallelProcess._vm_message_handler += vm_message;
            if ((flag & 0x400) != 0)
            {
                parallelProcess._func_disable_parallelmessage();
            }

            _statusprocess = new StatusProcess(_share);
            _statusprocess._vm_message_handler += vm_message;

            _log = new Log(_width, _height);

            _controlthread_event = new ManualResetEvent(false);

            _jpegthread_event = new AutoResetEvent(false);

            _parserthread_event = new ManualResetEvent(false);

            // Bit 0x01 creates the control and parser threads together. The control thread starts
            // before _ParserQueue exists, which works because controlflow blocks on
            // _controlthread_event, created unset, until event_set(1) is called.
            if ((flag & 0x01) != 0)
            {
                _controlThread = new Thread(new ThreadStart(this.controlflow));
                _controlThread.Name = "control";
                _controlThread.Start();

                _ParserQueue = new ConcurrentQueue<ParserData>();

                _parserThread = new Thread(new ThreadStart(this.parserflow));
                _parserThread.Name = "parser";
                _parserThread.Start();
            }

            //jpegparser thread
            if ((flag & 0x02) != 0)
            {
                _jpegThread = new Thread(new ThreadStart(this.jpegflow));
                _jpegThread.Name = "jpeg";
                _jpegThread.Start();
            }

            _ascReader = new AscReader();

            _DisplayQueue = new ConcurrentQueue<DataToDraw>();
            // The timer fires once after _displaytimeout ms. OnDisplayTimerEvent re-enables it, so
            // handler runs never overlap.
            _display_timer = new System.Timers.Timer(_displaytimeout);
            _display_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnDisplayTimerEvent);
            _display_timer.AutoReset = false;
            _display_timer.Enabled = true;

            // Bank 0 is selected first so that register 0x7d is read from the right bank.
            pageshare.ShareRegisterBankSwitch(0x00);
            uint cameraModeLockResult = pageshare.ShareRegisterRead(0x7d);
            hasAlignedFaceCrop = ((cameraModeLockResult >> 5) & 0x1) == 0x1;
        }

        /// <summary>
        /// Sets bit 2 of register 0x77 in bank 0 when the "qspi" driver is valid and clears it
        /// otherwise, keeping the other bits. For example, 0x03 becomes 0x07 or stays 0x03. The
        /// read-modify-write runs under the shared lock.
        /// </summary>
        private void _QSPISelect_for_FW()
        {
            uint reg_val = 0;

            _share.ShareGetLock();

            _share.ShareRegisterBankSwitch(0x00);
            reg_val = _share.ShareRegisterRead(0x77);

            if (_share.CheckDriverValid("qspi") == 1)
                _share.ShareRegisterWrite(0x77, (byte)(reg_val | (1 << 2)));
            else
                _share.ShareRegisterWrite(0x77, (byte)(reg_val & (0xff & ~(1 << 2))));

            _share.ShareReleaseLock();
        }

        /// <summary>
        /// Runs only when CheckifCX3_Connected returns 1. Bit 3 of register 0x78 follows
        /// MENU_SELECT[5], then CX3_MIPIConfig runs, and only after that is bit 3 of 0x77 set. All
        /// of this happens under one lock hold, so the TX config is in place before the bus starts.
        /// </summary>
        private void _MIPISelect_for_FW()
        {
            uint reg_val = 0;
            if (_share.CheckifCX3_Connected() == 1)
            {
                _share.ShareGetLock();

                #region Set host control FW selected MIPI port to RX
                _share.ShareRegisterBankSwitch(0x00);
                reg_val = _share.ShareRegisterRead(0x78);
                if (_share.MENU_SELECT[5])
                    _share.ShareRegisterWrite(0x78, (byte)(reg_val | (1 << 3)));
                else
                    _share.ShareRegisterWrite(0x78, (byte)(reg_val & (0xff & ~(1 << 3))));
                #endregion

                #region Initialize TX config
                _share.CX3_MIPIConfig();
                #endregion

                #region Start MIPI bus
                reg_val = _share.ShareRegisterRead(0x77);
                _share.ShareRegisterWrite(0x77, (byte)(reg_val | (1 << 3)));
                #endregion

                _share.ShareReleaseLock();
            }
        }

        #region monitor function
        public void add_monitor(int bank, int reg)
        {
            _statusprocess.status_monitor_add(bank, reg);
        }

        public void stop_monitor()
        {
            _statusprocess.event_set(0);
        }

        public void start_monitor()
        {
            _statusprocess.event_set(1);
        }

        /// <summary>
        /// Busy-waits for times_ms × 10000 loop iterations, so the real time depends on CPU speed.
        /// The product is a uint and wraps for times_ms of 429497 or more.
        /// </summary>
        private void _func_delay_Nms(uint times_ms)
        {
            uint _delayms_iterator = 0;
            uint delaytime = times_ms * 10000;
            while (true)
            {
                _delayms_iterator++;
                if (_delayms_iterator > delaytime)
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Writes the value to register 0x62, sets the parallel image to 320×240 at 8 bpp, then
        /// reloads the ASC setting through modeswitch.
        /// </summary>
        public void setCapture(byte val, string path)
        {
            _share.ShareRegisterWrite(0x62, val);
            change_parallelsize(320, 240, 8);
            modeswitch(path);
        }

        /// <summary>
        /// Pauses the control loop, logging, the parallel transceiver and status monitoring before
        /// the ASC load, so that no worker uses the device while it is reconfigured. Only the
        /// parallel transceiver (skipped for "hidi2c") and the control loop are resumed afterwards;
        /// logging and status stay paused until restarted elsewhere.
        /// </summary>
        public void modeswitch(string path)
        {
            event_set(0);
            _log.event_set("", 0);
            parallelProcess.event_set(0); 
            _statusprocess.event_set(0);

            _share.ShareGetLock();
            loadAsc(path);
            _share.ShareReleaseLock();


            if (_share.CheckDriverValid("hidi2c") != 1)
                parallelProcess.event_set(1);
            event_set(1);
        }

        /// <summary>
        /// Does nothing when _share is null. Otherwise, in bank 0, it writes 0 to registers 0x04
        /// and 0x74 with 1 ms pauses, then hands the lines parsed from the ASC file to
        /// ShareLoadAscSetting.
        /// </summary>
        public void loadAsc(string path)
        {
            bool checkerror = false;
            if (_share != null)
            {
                _share.ShareRegisterBankSwitch(0x0);
                Thread.Sleep(1);
                _share.ShareRegisterWrite(0x04, 0x00);
                Thread.Sleep(1);
                _share.ShareRegisterWrite(0x74, 0x00);
                Thread.Sleep(1);

                List<string>[] b3 = _ascReader.LoadString(path, ref checkerror);

                int ret = _share.ShareLoadAscSetting(b3);
            }
        }

        #region Log

        /// <summary>
        /// Creates the log folder on the first call only and then marks _logEnSet. A new ML log
        /// file is started when bit 0x2 differs from the current setting and bit 0x8000 is clear.
        /// </summary>
        public void log_start(string name, uint flag)
        {
            /*0: new file*/
            if ((flag & 0x00) != 0)
            {
                _log.create_new_mllogfile();
            }
            else
            {
                if ((_logEnSet & 0xffff) == 0)
                {
                    _log.create_new_floder(name);
                    _logEnSet |= 0xffff;
                }

                if ((_logEnFlag & 0x2) != (flag & 0x2))
                {
                    if ((flag & 0x8000) == 0)
                        _log.create_new_mllogfile();
                }
            }
            _logEnFlag = 0x00;
            // Rebuilds _logEnFlag from bits 1 to 9 of flag, dropping bit 0 and everything above
            // bit 9. For example, flag 0x8012 gives 0x12, which enables parser logs and JPEG logs.
            for (int i = 1; i < 10; i++)
            {
                if ((flag & (1UL << i)) != 0)
                {
                    _logEnFlag |= (1U << i);
                }
            }
            

            _log.event_set(name, _logEnFlag); 
        }

        /// <summary>
        /// Joins the log path and the current JPEG prefix with a backslash.
        /// </summary>
        public string log_jpeg_path()
        {
            return _log.LogPath + "\\" + _jpegPrefix;
        }
        #endregion

        #region ViewModel function
        /// <summary>
        /// Forwards to subscribers of _vm_message_handler; with no subscriber, the message is
        /// dropped.
        /// </summary>
        private void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            if (_vm_message_handler != null)
                _vm_message_handler(type, val, dataToDraw);
        }
        #endregion

        #region jpegflow function
        /// <summary>
        /// Pairs with the ShareGetLock taken in jpegflow. It also clears the in-progress flag so
        /// that controlflow can trigger the next pass.
        /// </summary>
        private void jpegflow_end()
        {
            _jpegthread_in_progress = false;
            _share.ShareReleaseLock();
        }

        private void _assigned_value_to_bytearray(ref byte[] array, int offset, int value, int valuelength)
        {
            for (int i = offset; i < offset + valuelength; i ++)
            {
                array[i] = (byte)(value >> 8 * i);
            }
        }

        /// <summary>
        /// Each pass reads one or more JPEG frames chosen by _read_all_jpeg, parses them into BGR
        /// images, then checks for pending error events and clears the JPEG-ready event. Each pass
        /// ends through jpegflow_end.
        /// </summary>
        private void jpegflow()
        {
            IsrData dataObj_tmp_ = null;
            int _tmp_read_all_jpeg;
            uint[] data_jpeg = null;
            DataDescription pipe_data_description1;
            byte[] error_T_array = new byte[20];

            while (true)
            {
                _jpegthread_event.WaitOne();
                if (_abort_flag == 1)
                {
                    return;
                }

                // Snapshot taken so that a change to _read_all_jpeg during a pass does not change
                // its index range.
                _tmp_read_all_jpeg = _read_all_jpeg;

                if (g_isrDataObj != null)
                {
                    dataObj_tmp_ = new IsrData(g_isrDataObj.isrvalue, g_isrDataObj.isrdata);
                    g_isrDataObj = null;
                }

                _jpegthread_in_progress = true;
                // The lock is held while indices are computed and the first frame is read. It is
                // released between frames and retaken with bank 0 reselected, because another
                // holder may switch banks in between.
                _share.ShareGetLock();
                _share.ShareRegisterBankSwitch(0x00);

                try
                {
                    int error_flag = 0;
                    int ret_flag = -1; /*initial assigned*/
                    uint jpeg_tidx_s = 0, jpeg_tidx_e = 0, i;
                    byte AE_JPEG_READY_ISR = 0x40;
                    bool needReleaseLock = false;
                    int max_T_arrayIdx = 0;

                    //step_0: according to _read_all_jpeg, we could decide the read and jpeg mode we need
                    _dataReader.SetJPEGparameter(DEFAULT_TINDEX);
                    pipe_data_description1 = new DataDescription();
                    ret_flag = _dataReader.GetDataDescription(AE_JPEG_READY_ISR, ref pipe_data_description1);
                    // A failed description read releases the lock and goes back to waiting for the
                    // next signal.
                    if (ret_flag < 0)
                    {
                        error_flag |= ret_flag;
                        jpegflow_end();
                        continue;
                    }

                    if ((_tmp_read_all_jpeg & 0x01) != 0)
                    {
                        jpeg_tidx_s = pipe_data_description1.T2;
                        jpeg_tidx_e = pipe_data_description1.T3 + 1;
                    }
                    else if ((_tmp_read_all_jpeg & 0x10) != 0)
                    {
                        jpeg_tidx_s = pipe_data_description1.T4;
                        jpeg_tidx_e = pipe_data_description1.T4 + 1;
                        max_T_arrayIdx = (int)(pipe_data_description1.T4);
                    }
                    else
                    {
                        jpeg_tidx_s = pipe_data_description1.T3;
                        jpeg_tidx_e = pipe_data_description1.T3 + 1;
                        max_T_arrayIdx = (int)(pipe_data_description1.T3);
                    }

                    // Handles wrap-around of the ring. For example, with T2=1020 and T3=3 in
                    // read-all mode, the end index 4 becomes 1028. The loop then runs 1020 to
                    // 1027, and i % 1024 gives indices 1020 to 1023 and then 0 to 3.
                    // max_T_arrayIdx is shifted by the same amount, so it is compared with i on
                    // the same scale.
                    if (jpeg_tidx_e < jpeg_tidx_s)
                    {
                        jpeg_tidx_e += DEFAULT_TINDEX;
                        max_T_arrayIdx += DEFAULT_TINDEX;
                    }

                    _assigned_value_to_bytearray(ref error_T_array, 0, (int)pipe_data_description1.T2, 4);
                    _assigned_value_to_bytearray(ref error_T_array, 4, (int)pipe_data_description1.T3, 4);
                    _assigned_value_to_bytearray(ref error_T_array, 8, (int)pipe_data_description1.T4, 4);
                    // Message 12 carries the T indices packed into error_T_array.
                    _vm_message_handler(12, error_T_array, null);

                    for (i = jpeg_tidx_s; i < jpeg_tidx_e; i++)
                    {
                        if (needReleaseLock == true)
                        {
                            needReleaseLock = false;
                            _share.ShareGetLock();
                            _share.ShareRegisterBankSwitch(0x00);
                        }

                        needReleaseLock = false;

                        //step_1: allocate data array size
                        if ((_tmp_read_all_jpeg & 0x01) != 0)
                        {
                            _dataReader.SetJPEGparameter(i % DEFAULT_TINDEX);
                            ret_flag = _dataReader.GetDataDescription(AE_JPEG_READY_ISR, ref pipe_data_description1);
                            if (ret_flag < 0)
                            {
                                error_flag |= ret_flag;
                                jpegflow_end();
                                break;
                            }
                        }
                        // The buffer is sized from the description's totalLength; GetReportData
                        // fills it.
                        data_jpeg = new uint[pipe_data_description1.totalLength];

                        ret_flag = _dataReader.GetReportData(pipe_data_description1, AE_JPEG_READY_ISR, ref data_jpeg);
                        // Any nonzero result releases the lock and leaves the frame loop.
                        if (ret_flag != 0)
                        {
                            error_flag |= ret_flag;
                            jpegflow_end();
                            break;
                        }

                        if (data_jpeg.Length != 0)
                        {
                            _assigned_value_to_bytearray(ref error_T_array, 0, (int)pipe_data_description1.T4, 4);
                            _vm_message_handler(9, error_T_array, null);

                            JpegParser jpegparser = new JpegParser();
                            jpegparser.prefix = _jpegPrefix;
                            jpegparser.SetPoseFix("_" + (i % DEFAULT_TINDEX).ToString());

                            // Only the frame at max_T_arrayIdx is merged with the pending ISR
                            // detection data, through DataParse2. The pending object is used once
                            // and then cleared.
                            if (max_T_arrayIdx == i)
                            {
                                if (dataObj_tmp_ != null)
                                {
                                    DetectionDataParser dataToUse = new DetectionDataParser(_configparser, _ispfeed_enable);
                                    dataToUse.prefix = _jpegPrefix;
                                    dataToUse.DataParse(dataObj_tmp_.isrdata);
                                    jpegparser.DataParse2(data_jpeg, dataToUse.GetData(1));
                                    dataObj_tmp_ = null;
                                }
                                else
                                {
                                    jpegparser.DataParse(data_jpeg);
                                }
                            }
                            else
                            {
                                jpegparser.DataParse(data_jpeg);
                            }

                            if ((_logEnFlag & 0x10) == 0x10)
                                _log.QueueLogData(jpegparser);

                            DataToDraw tempDataToDraw = new DataToDraw();
                            // Bit 0 of drawTypes marks a BGR image. It is sent as message 11 only
                            // when the parser produced an image.
                            tempDataToDraw.drawTypes |= 1 << 0;
                            tempDataToDraw._UIBGRArray = jpegparser.bgrArray;

                            try
                            {
                                if (jpegparser.bgrArray != null)
                                    vm_message(11, null, tempDataToDraw);
                            }
                            catch (Exception err)
                            {
                                System.Windows.MessageBox.Show("dump fail %d", err.ToString());
                            }

                        }

                        // The lock is released between frames but kept after the last one, so the
                        // event check below runs under the same hold.
                        if ((i + 1) != jpeg_tidx_e)
                        {
                            needReleaseLock = true;
                            _share.ShareReleaseLock();
                        }
                    }

                    //Indicat Flow End + status judge
                    uint event_tmp = 0;
                    _dataReader.CheckEvent(ref event_tmp);
                    // The 0xbf mask ignores bit 0x40 (JPEG ready), so only other pending bits
                    // cause the extra detection read. That data is read with description type 0x02
                    // and drawn as register data (drawTypes bit 1).
                    if ((event_tmp & 0xbf) != 0) /*if exception is occur, ready bit is done*/
                    {
                        IsrData errEventData = null;
                        DataDescription pipe_data_description = new DataDescription();
                        DataToDraw dataToDraw = new DataToDraw();

                        ret_flag = _dataReader.GetDataDescription(0x02, ref pipe_data_description);
                        if (ret_flag >= 0)
                        {
                            data_jpeg = new uint[pipe_data_description.totalLength];
                            ret_flag = _dataReader.GetReportData(pipe_data_description, (event_tmp & 0xbf), ref data_jpeg);
                            errEventData = new IsrData(0x02, data_jpeg);

                            DetectionDataParser errorDataParser = new DetectionDataParser(_configparser, _ispfeed_enable);
                            errorDataParser.prefix = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff");
                            errorDataParser.DataParse(errEventData.isrdata);

                            if ((_logEnFlag & 0x2) == 0x2)
                                _log.QueueLogData(errorDataParser);

                            dataToDraw.drawTypes += (1 << 1);
                            dataToDraw.regDataArray = errorDataParser.GetData(1);

                            if (dataToDraw.drawTypes != 0)
                                vm_message(11, null, dataToDraw);
                        }
                    }

                    // The JPEG-ready event is cleared and message 13 sent on every pass that
                    // reaches this point.
                    ret_flag = _dataReader.SetEventClear(AE_JPEG_READY_ISR); /*always use*/
                    _vm_message_handler(13, null, null); /*update last 2 information*/

                    jpegflow_end();
                }
                catch
                {
                    // Any exception still releases the lock and clears the in-progress flag, so
                    // the thread keeps serving later signals.
                    jpegflow_end();
                }
            }
        }
        #endregion

        #region controlflow function
        /// <summary>
        /// Each pass runs while _controlthread_event is set. It reads and sorts the device event
        /// under the shared lock, then builds a ParserData outside the lock and hands it to
        /// parserflow.
        /// </summary>
        public void controlflow()
        {
            uint eventflag = 0;
            IsrData isrDataObj = null;
            string s9 = "";
            int char2_result, char3_result;
            int subeventflag = 0;
            uint localControlData = 0;
            ParallelTimeDomain parallelImageData = new ParallelTimeDomain();
            uint[] data = null;

            //shakeHandCheck
            while (true)
            {
                // Per-pass reset. char2_result starts at 1, which means no ParserData is produced
                // unless a branch below sets it to 0.
                s9 = ""; eventflag = 0; isrDataObj = null; char2_result = 1; char3_result = 1;

                // A manual event, so the loop repeats without pause while it stays set, taking the
                // lock on every pass.
                _controlthread_event.WaitOne();
                if (_abort_flag == 1)
                {
                    return;
                }

                // Names the records of this pass: a timestamp by default, or the fixed prefix set
                // through userprefix.
                if (_userassign_prefix_flag == 0)
                    s9 = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff");
                else
                    s9 = _userassign_prefix;

                _share.ShareGetLock();
                _share.ShareRegisterBankSwitch(0x00);

                _dataReader.CheckEvent(ref eventflag);
                // Matches the whole event value. 0x04 sends message 4, clears that event and sets
                // char2_result to 0, so the hand-off below runs with data still null.
                switch (eventflag)
                {
                    case 0x00:
                        break;
                    case 0x04:
                        vm_message(4, null, null);
                        char2_result = 0;
                        _dataReader.SetEventClear(0x04);
                        break;
                    case 0x03:
                        {
                            /*FW version*/
                            byte[] charcharInfo = new byte[18];
                            // charcharInfo bytes 0 to 15 take the low byte of each of the 16
                            // exception words, and bytes 16 and 17 take the firmware version.
                            // Resetting eventflag has no effect on the rest of this pass.
                            uint[] tempExceptionInfo = new uint[16];
                            _share.ShareGetFirmwareVersion(ref charcharInfo[16], ref charcharInfo[17]);
                            _dataReader.GetExceptionInfo(tempExceptionInfo);
                            eventflag = 0;

                            for (int i = 0; i < tempExceptionInfo.Length; i++)
                                charcharInfo[i] = (byte)tempExceptionInfo[i];

                            vm_message(23, charcharInfo, null); //update status[0] information
                        }
                        break;
                    default:
                        vm_message(4, null, null);

                        // Strips bit 0x40 so the report read uses the other ready bits. For
                        // example, event 0x42 reads report 0x02 and also wakes jpegflow.
                        uint downloadRDYinfo = eventflag & 0xbf;

                        if (downloadRDYinfo != 0)
                        {
                            if (_enable_faster_protocol == 0)
                            {
                                DataDescription description = new DataDescription();
                                _dataReader.GetDataDescription(downloadRDYinfo, ref description);
                                subeventflag = (int)description.dataformat;
                                // A totalLength of 0 or 0xffffffff is treated as no data, so
                                // char2_result stays 1 and nothing is queued.
                                if (description.totalLength == 0 || description.totalLength == 0xffffffff)
                                {
                                    char2_result = 1;
                                }
                                else
                                {
                                    data = new uint[description.totalLength];
                                    char2_result = _dataReader.GetReportData(description, downloadRDYinfo, ref data);
                                    // The event is cleared right after the read, whatever the read
                                    // result.
                                    _dataReader.SetEventClear((byte)downloadRDYinfo); /*always use*/
                                }
                                description = null;
                            }
                            else
                            {
                                char2_result = _dataReader.FastGetReportDataFromFX3(downloadRDYinfo, ref data);
                            }
                        }

                        /*jpeg function individually use*/
                        if ((eventflag & 0x40) == 0x40)
                        {
                            if (this._jpegthread_in_progress == false)
                            {
                                this._jpegthread_in_progress = true;
                                this._jpegPrefix = s9;
                                _jpegthread_event.Set();
                            }
                        }

                        // Matches exact values only, so combined flags such as 0x42 fall to
                        // default. localControlData is not reset per pass and keeps its last
                        // value.
                        switch (eventflag)
                        {
                            case 0x80:
                                localControlData = _share.ShareRegisterRead(0x7a);
                                break;
                            case 0x10:
                                // Register 0x39 is read from bank 0x0d, and bank 0 is selected
                                // again before the lock is released.
                                _share.ShareRegisterBankSwitch(0x0d);
                                localControlData = _share.ShareRegisterRead(0x39);
                                _share.ShareRegisterBankSwitch(0x00);
                                break;
                            case 0x05: /*parallel ready bypass*/
                            case 0x81:
                            case 0x82:
                                if (_ispfeed_enable == 1)
                                {
                                    if (_width != 128)
                                        _dataReader.SentHostRequest(0x21, 0x0f); /*shake16_isr==1*/
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                }
                // The lock is released before parsing and GUI work, so only device access holds
                // it.
                _share.ShareReleaseLock();

                //gui callback
                if (char2_result == 0)
                {
                    // Unless the driver is "hidi2c", one parallel frame is dequeued per pass. With
                    // log bit 0x8 set, its bytes are copied, so the log keeps its own array
                    // separate from the one given to the parser.
                    if (_share.CheckDriverValid("hidi2c") != 1)
                    {
                        char3_result = this.dequeue_parallel_image(out parallelImageData);
                        if (char3_result == 0)
                        {
                            if ((_logEnFlag & 0x8) == 0x8)
                            {
                                ParallelParser parallelParser = new ParallelParser();
                                parallelParser.prefix = s9 + "_parallel";
                                byte[] temp = new byte[parallelImageData._bytearray.Length];
                                Array.Copy(parallelImageData._bytearray, temp, temp.Length);
                                parallelParser.setrgbimage(temp);
                                this._log.QueueLogData(parallelParser);
                                parallelParser = null;
                            }
                        }
                    }

                    ParserData parserData = new ParserData();
                    parserData._data = data;
                    parserData._parserPrefix = s9;
                    parserData._localcontrol = localControlData;

                    if (_share.CheckDriverValid("hidi2c") != 1)
                    {
                        if (parallelImageData != null)
                            parserData._parallelrgbarray = parallelImageData._bytearray;
                        else
                            parserData._parallelrgbarray = null;
                    }
                    else
                        parserData._parallelrgbarray = new byte[(_share.GetDriverHeight() * _share.GetDriverWidth() * 3)];

                    parserData._Eventflag = eventflag;
                    // The report's data format (MLDataFormat) picks the parser in mldataoutput.
                    parserData._SubEventflag = subeventflag;
                    this._ParserQueue.Enqueue(parserData);

                    // Keeps at most _MaxQueueCount entries by dropping the oldest. For example, a
                    // third item enqueued while two are waiting removes the oldest.
                    while (_ParserQueue.Count > _MaxQueueCount)
                    {
                        _ParserQueue.TryDequeue(out ParserData o1);
                    }

                    parserData = null;

                    // Signals only when the parser is idle; parserflow resets the event itself
                    // once the queue is empty.
                    if (this._parserthread_in_progress == false)
                    {
                        this._parserthread_in_progress = true;
                        this._parserthread_event.Set();
                    }
                }

                // Cleared so the next pass does not resend this buffer.
                data = null;
            }
        }
        #endregion

        #region parserflow function
        /// <summary>
        /// Takes one ParserData per pass and picks a parser by its exact event value. Results are
        /// logged when enabled and sent as message 11, or queued for the display timer.
        /// </summary>
        public void parserflow()
        {
            DataToDraw dataToDraw = null;
            byte[] val = null;

            while (true)
            {
                this._parserthread_event.WaitOne();
                if (_abort_flag == 1)
                {
                    return;
                }

                _parserthread_in_progress = true;

                ParserData parserData;
                // When the queue is already empty, nothing is drawn for this pass.
                bool ret = _ParserQueue.TryDequeue(out parserData);

                if (ret)
                {
                    dataToDraw = new DataToDraw();
                    // 256-byte payload for message 11; only thermaloutput writes to it, filling
                    // its first 16 bytes.
                    val = new byte[256];
                }
                else
                {
                    continue;
                }

                switch (parserData._Eventflag)
                {
                    case 0x05:
                        #region raw data
                        // Raw frames are logged whatever _logEnFlag holds.
                        RawParser rawParser = new RawParser();
                        rawParser.prefix = parserData._parserPrefix;
                        rawParser.setrgbimage(parserData._data);
                        _log.QueueLogData(rawParser);
                        rawParser = null;
                        #endregion
                        break;
                    case 0x08:
                        #region temperature
                        thermaloutput(ref dataToDraw, parserData._parserPrefix, parserData._data, ref val);
                        #endregion
                        break;
                    case 0x02:
                        #region data output
                        mldataoutput(parserData._SubEventflag, ref dataToDraw, parserData._parserPrefix, parserData._data);
                        #endregion
                        break;
                    case 0x88:
                        #region motion
                        EmbededMotionParser dataEmbededObjMotion = new EmbededMotionParser(_configparser);
                        dataEmbededObjMotion.prefix = parserData._parserPrefix;
                        int flag_temp;
                        flag_temp = dataEmbededObjMotion.DataParse(parserData._data, _width, _height);

                        dataToDraw.regDataArray = dataEmbededObjMotion.GetData(1);
                        dataToDraw._UIBGRArray = dataEmbededObjMotion.GetData();
                        dataToDraw.drawTypes |= 0x03;

                        //csv log
                        if ((_logEnFlag & 0x2) == 2)
                        {
                            if (flag_temp != 0)
                                this._log.QueueLogData(dataEmbededObjMotion);
                        }
                        break;
                    #endregion
                    case 0x80:
                        #region SKE
                        // The skeleton, segmentation and keypoint cases need a parallel image and
                        // do nothing without one. The skeleton and segmentation results go to the
                        // display queue rather than message 11, because drawTypes is left unset.
                        if (parserData._parallelrgbarray != null)
                        {
                            SkeletonParser skeParser = new SkeletonParser(_ispfeed_enable, parserData._localcontrol, this._algo_Ske);
                            skeParser.prefix = parserData._parserPrefix;
                            skeParser.SaveData(parserData._data, _width, parserData._parallelrgbarray);
                            dataToDraw._UIBGRArray = skeParser.getImageData();
                            if ((_logEnFlag & 0x2) == 2)
                                this._log.QueueLogData(skeParser);
                            this.OnDisplayEnqueue(dataToDraw);
                            skeParser = null;
                        }
                        #endregion
                        break;
                    case 0x83:
                        #region SKE
                        if (parserData._parallelrgbarray != null)
                        {
                            SkeletonPlusDataParser skeParser = new SkeletonPlusDataParser(_configparser, _ispfeed_enable, this._algo_ske_12kp);
                            skeParser.prefix = parserData._parserPrefix;
                            skeParser.SaveData(parserData._data, _width, parserData._parallelrgbarray);
                            dataToDraw._UIBGRArray = skeParser.getImageData();
                            if ((_logEnFlag & 0x2) == 2)
                                this._log.QueueLogData(skeParser);
                            this.OnDisplayEnqueue(dataToDraw);
                            skeParser = null;
                        }
                        #endregion
                        break;
                    case 0x20:
                        #region Segmentation
                        if (parserData._parallelrgbarray != null)
                        {
                            SegmentationParser segParser = new SegmentationParser(0, this._algo_Seg, _configparser._miscsetting._segmentation_list, _configparser._miscsetting._segmentation_drawmode);
                            segParser.prefix = parserData._parserPrefix;
                            segParser.SaveData(parserData._data, _width, this.segmentationheight, parserData._parallelrgbarray, this._SegmentationBG);
                            dataToDraw._UIBGRArray = segParser.getImageData();
                            dataToDraw._SubUI_BGRArray = segParser.getFilterImageData();
                            if ((_logEnFlag & 0x2) == 0x2)
                                this._log.QueueLogData(segParser);
                            this.OnDisplayEnqueue(dataToDraw);
                            segParser = null;
                        }
                        #endregion
                        break;
                    case 0x81:
                        #region Facial Keypoint
                        if (parserData._parallelrgbarray != null)
                        {
                            // Facial keypoints fill three images and the register data. They set
                            // drawTypes bits 0x01, 0x02, 0x10 and 0x20, so they are sent as
                            // message 11 below.
                            FaceKeypointParser faParser = new FaceKeypointParser(this._configparser, this._ispfeed_enable, this._width, this._height, this._algo_fkp);
                            faParser.prefix = parserData._parserPrefix;
                            faParser.SaveData(parserData._data, _width, parserData._parallelrgbarray);

                            dataToDraw._SubUI_BGRArray = faParser.getrefptsimage();
                            dataToDraw.drawTypes |= 0x10;

                            dataToDraw._SubUI_BGRArray2 = faParser.getcoordimage();
                            dataToDraw.drawTypes |= 0x20;

                            dataToDraw._UIBGRArray = faParser.getvectorimage();
                            dataToDraw.drawTypes |= 0x01;

                            dataToDraw.drawTypes |= 0x02;
                            dataToDraw.regDataArray = faParser.GetData(1);

                            if ((_logEnFlag & 0x2) == 0x2)
                                _log.QueueLogData(faParser);
                            faParser = null;
                        }
                        #endregion
                        break;
                    case 0x82:
                        #region Hand Keypoint
                        if (parserData._parallelrgbarray != null)
                        {
                            HandKeypointParser handParser = new HandKeypointParser(this._configparser, this._ispfeed_enable, this._width, this._height, this._algo_hkp);
                            handParser.prefix = parserData._parserPrefix;
                            handParser.SaveData(parserData._data, _width, parserData._parallelrgbarray);

                            dataToDraw._SubUI_BGRArray = handParser.getrefptsimage();
                            dataToDraw.drawTypes |= 0x10;

                            dataToDraw._SubUI_BGRArray2 = handParser.getcoordimage();
                            dataToDraw.drawTypes |= 0x20;

                            dataToDraw._UIBGRArray = handParser.getdepthimage();
                            dataToDraw.drawTypes |= 0x01;

                            dataToDraw.regDataArray = handParser.GetData(1);
                            dataToDraw.drawTypes |= 0x02;

                            if ((_logEnFlag & 0x2) == 0x2)
                                _log.QueueLogData(handParser);
                            handParser = null;
                        }
                        #endregion
                        break;
                    case 0x10:
                        #region classify
                        ClassifyParser classifyParser = new ClassifyParser();
                        classifyParser.prefix = parserData._parserPrefix;
                        // The divisor comes from localControlData, which controlflow read from
                        // bank 0x0d register 0x39 for event 0x10.
                        classifyParser.SetDiv(parserData._localcontrol);
                        classifyParser.DataParse(parserData._data);
                        if ((_logEnFlag & 0x2) == 2)
                            this._log.QueueLogData(classifyParser);
                        dataToDraw.drawTypes += (1 << 3);
                        dataToDraw._UIFloatArray = classifyParser.GetData();
                        #endregion
                        break;
                    case 0x89:
                        {
                            /*Detection plus format*/
                            DetectionPlusDataParser objPlusDtObj = new DetectionPlusDataParser(_configparser, _ispfeed_enable);
                            objPlusDtObj.prefix = parserData._parserPrefix;
                            flag_temp = objPlusDtObj.DataParse(parserData._data);

                            dataToDraw.regDataArray = objPlusDtObj.GetData(1);

                            dataToDraw.drawTypes |= (1 << 1);
                            //csv log
                            if ((_logEnFlag & 0x2) == 2)
                            {
                                if (flag_temp != 0)
                                    this._log.QueueLogData(objPlusDtObj);
                            }
                        }
                        break;
                    case 0x8a:
                        {
                            #region PPG
                            // Keeps only the low byte of each data word. These PPG and FaceID
                            // results go to listeners through WeakReferenceMessenger and are
                            // logged whatever _logEnFlag holds.
                            byte[] tmp_data = new byte[parserData._data.Length];
                            for (int i = 0; i < tmp_data.Length; i++)
                            {
                                tmp_data[i] = (byte)(parserData._data[i]);
                            }

                            PPG0Parser ppg_data = new PPG0Parser(tmp_data);
                            WeakReferenceMessenger.Default.Send<PPG0Message>(new PPG0Message(ppg_data));
                            this._log.QueueLogData(ppg_data);
                            #endregion
                        }
                        break;
                    case 0x8b:
                        {
                            #region PPG1
                            byte[] tmp_data = new byte[parserData._data.Length];
                            for (int i = 0; i < tmp_data.Length; i++)
                            {
                                tmp_data[i] = (byte)(parserData._data[i]);
                            }

                            PPG1Parser ppg1_data = new PPG1Parser(tmp_data);
                            WeakReferenceMessenger.Default.Send<PPG1Message>(new PPG1Message(ppg1_data));
                            this._log.QueueLogData(ppg1_data);
                            #endregion
                        }
                        break;
                    case 0x90:
                        {
                            #region FaceID
                            byte[] tmp_data = new byte[parserData._data.Length];
                            for (int i = 0; i < tmp_data.Length; i++)
                            {
                                tmp_data[i] = (byte)(parserData._data[i]);
                            }

                            FaceIDParser fid_data = new FaceIDParser(tmp_data, hasAlignedFaceCrop);
                            WeakReferenceMessenger.Default.Send<FaceID_Message>(new FaceID_Message(fid_data));
                            this._log.QueueLogData(fid_data);
                            #endregion
                        }
                        break;
                    case 0x91:
                        {
                            #region FaceID
                            // No data is parsed; only the no-face notice is sent.
                            WeakReferenceMessenger.Default.Send<FaceID_NoFaceMessage>(new FaceID_NoFaceMessage());
                            #endregion
                        }
                        break;
                    default:
                        break;
                }

                //cocurrentpool dequeue the value
                if (_ParserQueue.Count == 0)
                {
                    _parserthread_event.Reset();
                    _parserthread_in_progress = false;
                }

                if (dataToDraw.drawTypes != 0)
                    vm_message(11, val, dataToDraw);

                dataToDraw = null;
                parserData = null;
            }
        }
        #endregion

        #region tempDataParse  function
        /// <summary>
        /// Logs the thermal parse if bit 0x2 is set and marks drawTypes bits 1, 3 and 2. It then
        /// writes four little-endian 32-bit values into val: bytes 0 to 3 the head temperature, 4
        /// to 7 the flag, 8 to 11 point X and 12 to 15 point Y. For example, a temperature of
        /// 0x0E5A is stored as 5A 0E 00 00.
        /// </summary>
        public void thermaloutput(ref DataToDraw dataToDraw, string prefix, uint[] dataIn, ref byte[] val)
        {
            uint bit16 = 0;
            #region temperature
            ThermalParser dataObj = new ThermalParser(_configparser);
            dataObj.prefix = prefix;
            dataObj.DataParse(dataIn);
            if ((_logEnFlag & 0x2) == 2)
                this._log.QueueLogData(dataObj);
            dataToDraw.drawTypes += (1 << 1);
            dataToDraw.regDataArray = dataObj.GetData(1);

            dataToDraw.drawTypes += (1 << 3);
            dataToDraw._UIFloatArray = dataObj.GetData();

            dataToDraw.drawTypes += (1 << 2);

            bit16 = dataObj.GetForHeadTemp();
            for (var i = 0; i < 4; i++) val[i] = (byte)(bit16 >> (8 * i));

            bit16 = dataObj.GetForHeadFlag();
            for (var i = 0; i < 4; i++) val[i + 4] = (byte)(bit16 >> (8 * i));

            bit16 = (uint)dataObj.GetForHeadPointX();
            for (var i = 0; i < 4; i++) val[i + 8] = (byte)(bit16 >> (8 * i));

            bit16 = (uint)dataObj.GetForHeadPointY();
            for (var i = 0; i < 4; i++) val[i + 12] = (byte)(bit16 >> (8 * i));
            dataObj = null;
            #endregion
        }
        #endregion

        #region mldataoutput  function
        /*format -1: error occur*/
        /*format 0: detection format*/
        /*format 1: classify*/
        /*format 2: seg*/
        /*format 3: TOF temp*/
        /*format 4: skeleton*/
        /*format 5: thermal(human)*/
        /*format 6: motion*/
        public int mldataoutput(int dataformat, ref DataToDraw dataToDraw, string prefix, uint[] dataIn)
        {
            switch (dataformat)
            {
                case 0x03:
                    #region TOF temperature sensor
                    int T_centerX, T_centerY, ObjSizeX, ObjSizeY, CentorX, CentorY;
                    double angleX, angleY, Theta_x, Theta_y;
                    byte[] val;
                    int judge = 0;
                    T_centerX = 0;
                    T_centerY = 0;
                    ObjSizeX = 0;
                    ObjSizeY = 0;
                    CentorX = 0;
                    CentorY = 0;
                    angleX = 36.15;
                    Theta_x = 0;
                    angleY = 27.1;
                    Theta_y = 0;
                    TofDataParser tofDataObj = new TofDataParser(_configparser);
                    tofDataObj.prefix = prefix;
                    judge = tofDataObj.DataParse(dataIn);
                    if ((_logEnFlag & 0x2) == 2)
                        this._log.QueueLogData(tofDataObj);
                    dataToDraw.drawTypes += (1 << 1);
                    dataToDraw.regDataArray = tofDataObj.GetData(1);

                    // Message 17 payload: bytes 0 and 1 are the low bytes of words 0 and 1. Bytes
                    // 2 to 5 hold CentorX and CentorY as little-endian 16-bit values, and stay
                    // zero unless judge is 1.
                    val = new byte[6];
                    val[0] = (byte)dataIn[0];
                    val[1] = (byte)dataIn[1];
                    if (judge == 1)//Theta per Pixel
                    {
                        Theta_x = angleX * VMath.PI / 180;
                        Theta_y = angleY * VMath.PI / 180;

                        // Word 0 is the low byte and word 1 the high byte. For example, with words
                        // 0x2C and 0x01, T_centerX is 300. With ObjSizeX=32, CentorX =
                        // tan(36.15°)·2·300·32/320 ≈ 0.7306·60 ≈ 43.8, which truncates to 43.
                        T_centerX = (int)dataIn[0] + ((int)(dataIn[1]) << 8);
                        ObjSizeX = (int)dataIn[10] + ((int)(dataIn[11]) << 8);
                        ObjSizeY = (int)dataIn[12] + ((int)(dataIn[13]) << 8);
                        // object center camera
                        CentorX = (int)(VMath.Tan(Theta_x) * 2 * T_centerX * ObjSizeX / 320);
                        CentorY = (int)(VMath.Tan(Theta_y) * 2 * T_centerX * ObjSizeY / 240);
                        val[2] = (byte)((CentorX) & 0xFF);
                        val[3] = (byte)((CentorX >> 8) & 0xFF);
                        val[4] = (byte)((CentorY) & 0xFF);
                        val[5] = (byte)((CentorY >> 8) & 0xFF);
                    }
                    vm_message(17, val, null);
                    tofDataObj = null;
                    val = null;
                    #endregion
                    break;
                case 0x04:
                    break;
                case 0x05:
                    #region thermal(human)

                    ThermalHumanParser dataThermalHumanObj = new ThermalHumanParser(_configparser);
                    dataThermalHumanObj.prefix = prefix;
                    dataThermalHumanObj.DataParse(dataIn);
                    if ((_logEnFlag & 0x2) == 2)
                        this._log.QueueLogData(dataThermalHumanObj);
                    dataToDraw.drawTypes += (1 << 1);
                    dataToDraw.regDataArray = dataThermalHumanObj.GetData(1);
                    dataThermalHumanObj = null;
                    #endregion
                    break;
                default:
                    #region detection output
                    DetectionDataParser dataObj = new DetectionDataParser(_configparser, _ispfeed_enable);
                    dataObj.prefix = prefix;
                    dataObj.DataParse(dataIn);
                    if ((_logEnFlag & 0x2) == 2)
                        this._log.QueueLogData(dataObj);
                    dataToDraw.drawTypes += (1 << 1);
                    dataToDraw.regDataArray = dataObj.GetData(1);
                    dataObj = null;
                    #endregion
                    break;
            }
            return 0;
        }
        #endregion

        /*public func*/
        public int dequeue_parallel_image(out ParallelTimeDomain data)
        {
            // Returns the transceiver's result unchanged; controlflow treats 0 as a frame
            // received.
            int ret = 1;
            ret = parallelProcess._TransceiverTryDequeue(out data);
            return ret;
        }

        /// <summary>
        /// Any nonzero flag lets controlflow loop continuously, and 0 blocks it before its next
        /// pass; a pass already running still completes.
        /// </summary>
        public void event_set(int flag)
        {
            if (flag != 0)
                _controlthread_event.Set();
            else
                _controlthread_event.Reset();
        }

        /// <summary>
        /// Starts or stops the parallel transceiver, status monitoring and the control loop
        /// together, in that order.
        /// </summary>
        public void subevent_set(int flag)
        {
            parallelProcess.event_set(flag);
            _statusprocess.event_set(flag);
            this.event_set(flag);
        }

        /// <summary>
        /// A nonzero flag makes every later controlflow pass, and the JPEG frames it triggers, use
        /// the same fixed prefix instead of a timestamp.
        /// </summary>
        public void userprefix(int flag, string _prefix)
        {
            _userassign_prefix_flag = flag;
            _userassign_prefix = _prefix;
        }

        public void change_parallelsize(uint width, uint height, uint bpp)
        {
            parallelProcess.setimagelen(width, height, bpp);
        }

        /// <summary>
        /// Drops oldest entries until fewer than _MaxQueueCount remain, then enqueues. For example,
        /// with two entries waiting, one is removed and the new one makes two again.
        /// </summary>
        private void OnDisplayEnqueue(DataToDraw dataToDraw)
        {
            while (this._DisplayQueue.Count >= this._MaxQueueCount)
                this._DisplayQueue.TryDequeue(out DataToDraw o);

            this._DisplayQueue.Enqueue(dataToDraw);
        }

        /// <summary>
        /// Delivers at most one display entry per tick as message 20, then re-arms the one-shot
        /// timer.
        /// </summary>
        private void OnDisplayTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            if (this._DisplayQueue.TryDequeue(out DataToDraw dequeueVal))
            {
                this.vm_message(20, /*stroke*/null, dequeueVal);
                dequeueVal = null;
            }

            _display_timer.Enabled = true;
        }

        /// <summary>
        /// Calls Abort repeatedly until the thread is no longer alive.
        /// </summary>
        private void _thread_end_api(Thread thread)
        {
            if (thread != null)
            {
                thread.Abort();
                while (true)
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                    }
                    else
                    {
                        break;
                    }
                }
                thread = null;
            }
        }

        /// <summary>
        /// After the idle write, bank 0 is selected again and the idle ASC file is loaded through
        /// loadAsc.
        /// </summary>
        private void GetBacktoIdleMode()
        {
            _share.ShareRegisterBankSwitch(0x0c);
            Thread.Sleep(1);
            _share.ShareRegisterWrite(0x0a ,0x00); // Return to idle mode
            Thread.Sleep(1);
            _share.ShareRegisterBankSwitch(0x00);
            loadAsc("Asc//1_Enter_Idle.asc");
        }

        /// <summary>
        /// Disables the timer, then sleeps 100 ms before returning.
        /// </summary>
        private void _api_timer_end(System.Timers.Timer timer)
        {
            if (timer != null)
            {
                timer.Enabled = false;
                Thread.Sleep(100);
                timer = null;
            }
        }

        public void AbortThread()
        {
            // Set first, so any worker whose wait returns after this point exits instead of using
            // the objects cleared below.
            _abort_flag = 1;

            _share.StopDriverRun();
            _api_timer_end(_display_timer);

            // The events are reset before the workers are ended, so the loops stop starting new
            // passes.
            event_set(0); /*stop controlflow()*/
            parallelProcess.event_set(0); /*stop _TransceiverProcess()*/
            _log.event_set("", 0);  /*stop logInstance*/
            _statusprocess.event_set(0);

            parallelProcess.AbortThread();
            _log.AbortThread();
            _statusprocess.AbortThread();

            _thread_end_api(_controlThread);   /*stop controlflow()*/
            _thread_end_api(_jpegThread); /*stop jpegflow()*/
            _thread_end_api(_parserThread);   /*stop parserflow()*/

            parallelProcess = null;
            _statusprocess = null;
            _controlThread = null;
            _jpegThread = null;
            _parserThread = null;

            _log = null;

            // Both queues are emptied, then dropped, so no parsed data or pending display frames
            // remain after shutdown.
            while (_ParserQueue.Count > 0)
            {
                _ParserQueue.TryDequeue(out ParserData o2);
            }
            _ParserQueue = null;

            _algo_fkp = null;
            _algo_hkp = null;
            _algo_Seg = null;
            _algo_Ske = null;

            while (_DisplayQueue.Count > 0)
            {
                _DisplayQueue.TryDequeue(out DataToDraw o2);
            }
            _DisplayQueue = null;

            _SegmentationBG = null;

            // The shared lock is released before the idle sequence, which writes registers and
            // loads the idle ASC file.
            _share.ShareReleaseLock();

            GetBacktoIdleMode();

            _ascReader = null;
        }
    }
}
