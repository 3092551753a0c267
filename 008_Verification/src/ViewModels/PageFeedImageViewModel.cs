/*
 * Feeds a folder of still images through FX3FeedProcess one at a time and checks that each frame's
 * replies arrive within a time limit. getfilefolder builds the list of image paths.
 * requestprocessstart either sends one frame or starts an auto run, then wakes the "ispfeed"
 * thread, which picks the log state, moves to the next file and calls setprocess. A polling timer
 * and vm_message, which FX3FeedProcess calls, watch the replies: a complete reply wakes the thread
 * for the next frame, and a timeout reconnects the device and retries. Reaching the end of the
 * list or running out of retries resets the run through Buttons_Enabled. These fields are shared
 * by the UI thread, the feed thread and the timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TheRFramework.Utilities;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Verification.Common;


using System.Threading;

using System.IO;
using Verification.Model;
namespace Verification.ViewModels
{
    class PageFeedImageViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared page services used here: driver size, register access inside
        /// ShareGetLock/ShareReleaseLock, and closing and reopening the device.
        /// </summary>
        PageViewModels _pageshare;

        /// <summary>
        /// Polls for the reply after each send. Its interval is _ProcessTimeOut, so
        /// _process_timer_maxcount ticks of 100 ms give about 15 s, or about 30 s at 200 ms for
        /// keypoint files.
        /// </summary>
        System.Timers.Timer _feedprocess_timer;

        FX3FeedProcess _FX3_feed_Process;


        private int _ori_width = 320;

        private int _ori_height = 240;

        /// <summary>
        /// Log states kept in _feedprocess_logstate and read by _feedprocess_loop_LogEnable_check:
        /// initial starts a run, first follows the start, retry follows a timeout, and normal lets
        /// the run advance through the list.
        /// </summary>
        private const int _initial_state = 0;
        private const int _first_state = 1;
        private const int _retry_state = 2;
        private const int _normal_state = 3;

        /// <summary>
        /// _single_state is the log state for a one-off send. _auto_state is stored in
        /// _feedprocess_IsAuto to mark an auto run.
        /// </summary>
        private const int _single_state = 0x40;
        private const int _auto_state = 0x80;
        private int _feedprocess_IsAuto = 0;
        private int _feedprocess_logstate = 0;
        /// <summary>
        /// After this many reconnect attempts without a successful frame, vm_message ends the run,
        /// and Buttons_Enabled then reports "process fail".
        /// </summary>
        private const int _MAX_RETRY = 10;
        private int _retry_fail_counter = 0;

        // 也是預設檔案集合
        List<string> m_globalFilePath = null;

        /// <summary>
        /// Counts successful frames while in retry state. A non-keypoint run returns to normal
        /// state only after _for_retry_log_correction_limit of them.
        /// </summary>
        private int _for_retry_log_correction = 0;
        private int _for_retry_log_correction_limit = 3;

        /// <summary>
        /// The timer sets this to 1 when a frame completes. The feed thread advances to the next
        /// file only when it is nonzero, so a frame that failed or was not counted is sent again.
        /// </summary>
        private int _previous_frame_successd = 0;

        /// <summary>
        /// Reply flags set by vm_message and cleared by the timer after each outcome, success or
        /// timeout.
        /// </summary>
        private int _data_received = 0;
        private int _parallel_received = 0;

        /// <summary>
        /// Timeout in ticks counted from the send. The second limit counts ticks after the parallel
        /// reply while the data reply is still awaited.
        /// </summary>
        private int _process_timer_maxcount = 150;

        private int _process_timer_datareceived_maxcount = 10;
        private int _process_timer_counter = 0;
        private int _process_timer_datareceived_counter = 0;

        // 這是為了變動計時時間
        private int _IsKeypoint = 0;
        /// <summary>
        /// Timer interval in milliseconds; the constructor raises it to 200 for the keypoint .asc
        /// files.
        /// </summary>
        private int _ProcessTimeOut = 100;


        // 每次進到auto會找的路徑, 檔案index
        private string _FullRootPath = "";

        private int _File_Start_Index = 0;

        private int _File_Current_Index = 50;

        private int _File_End_Index = 100;

        private bool _Buttons_Enabled = true;

        private string _AutoButtonContent = "AutoStart";

        private string _Process_FullPath = "";

        private string _Process_Status_Str = "";

        /// <summary>
        /// Signature of messages raised to the view: a type code, optional payload bytes and a
        /// DataToDraw.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);

        #region BIND

        public event _message_handler _vm_message_handler;

        /// <summary>
        /// 利用GetFilefolder 取得現在檔案路徑和檔名
        /// </summary>
        public Command GetFileFolder { get; set; }

        /// <summary>
        /// process request "auto" or "single"
        /// </summary>
        public CommandParam<string> RequestProcessStart { get; set; }

        public string FullRootPath
        {
            get { return _FullRootPath; }
            set
            {
                RaisePropertyChanged(ref _FullRootPath, value);
            }
        }

        public int File_Start_Index
        {
            get { return _File_Start_Index; }
            set
            {
                RaisePropertyChanged(ref _File_Start_Index, value);
            }
        }

        /// <summary>
        /// Setting the index also shows that file's name and points the feed process at its path,
        /// but only while the index lies inside the list. Loading a folder therefore selects the
        /// first file at once.
        /// </summary>
        public int File_Current_Index
        {
            get { return _File_Current_Index; }
            set
            {
                RaisePropertyChanged(ref _File_Current_Index, value);
                if(m_globalFilePath != null && File_Current_Index < m_globalFilePath.Count)
                {
                    Process_FullPath = Path.GetFileName(m_globalFilePath[File_Current_Index]);
                    _FX3_feed_Process.change_ispfilepath(m_globalFilePath[File_Current_Index]);
                }
            }
        }

        public int File_End_Index
        {
            get { return _File_End_Index; }
            set
            {
                RaisePropertyChanged(ref _File_End_Index, value);
            }
        }

        /// <summary>
        /// Setting true ends a run. It writes a status chosen by _retry_fail_counter, stops the
        /// timer, clears every run counter and flag, returns the log state to initial, clears
        /// queued bitmaps and restores the AutoStart label.
        /// </summary>
        public bool Buttons_Enabled
        {
            get { return _Buttons_Enabled; }
            set
            {
                RaisePropertyChanged(ref _Buttons_Enabled, value);
                if (Buttons_Enabled == true)
                {
                    // 0 means no retry was pending, _MAX_RETRY means reconnecting gave up, and any
                    // other count means the run was stopped partway through retries.
                    switch (_retry_fail_counter)
                    {
                        case 0: Process_Status_Str = "process end"; break;
                        case _MAX_RETRY: Process_Status_Str = "process fail"; break;
                        default: Process_Status_Str = "user stop"; break;
                    }
                    _process_timer_counter = 0;
                    _feedprocess_IsAuto = 0;
                    _for_retry_log_correction = 0;
                    _feedprocess_timer.Stop();
                    _retry_fail_counter = 0;
                    _data_received = 0;
                    _parallel_received = 0;
                    // Returning the log state to initial makes the next auto run start again from
                    // the first file.
                    _feedprocess_logstate = 0;
                    AutoButtonContent = "AutoStart";
                    //停止傳送接收框架所留下資料
                    _FX3_feed_Process.clr_queuebmp();
                    _previous_frame_successd = 0;
                }
                else
                {
                    // Setting false during an auto run turns the button into a stop button;
                    // requestprocessstart reads this label to tell a start from a stop.
                    if (_feedprocess_IsAuto == _auto_state)
                        AutoButtonContent = "AutoStop";
                }
            }
        }

        public string AutoButtonContent
        {
            get { return _AutoButtonContent; }
            set
            {
                RaisePropertyChanged(ref _AutoButtonContent, value);
            }
        }

        public string Process_FullPath
        {
            get { return _Process_FullPath; }
            set
            {
                RaisePropertyChanged(ref _Process_FullPath, value);
            }
        }

        public string Process_Status_Str
        {
            get { return _Process_Status_Str; }
            set
            {
                RaisePropertyChanged(ref _Process_Status_Str, value);
            }
        }



        #endregion
        /// <summary>
        /// Maps the driver height to a size code and writes it to register 0x76 under the shared
        /// lock: 240→1, 180→2, 1080→0, 800→3, 480→4, 128→5. Any other height keeps the initial 1.
        /// </summary>
        void set_sensor_size(int height)
        {
            byte sensor_size = 1;

            switch (height)
            {
                case 240:
                    sensor_size = 1;
                    break;
                case 180:
                    sensor_size = 2;
                    break;
                case 1080:
                    sensor_size = 0;
                    break;
                case 800:
                    sensor_size = 3;
                    break;
                case 480:
                    sensor_size = 4;
                    break;
                case 128:
                    sensor_size = 5;
                    break;
                default:    
                    break;
            }

            _pageshare.ShareGetLock();
            _pageshare.ShareRegisterWrite(0x76, sensor_size);
            _pageshare.ShareReleaseLock();
        }

        /// <summary>
        /// The timer gets its final interval here, then is enabled and stopped at once, so it only
        /// counts after a send. The feed process is created and subscribed before the thread
        /// starts, because the thread and the File_Current_Index setter both call into it.
        /// </summary>
        public PageFeedImageViewModel(PageViewModels pageshare)
        {
            _pageshare = pageshare;

            _ori_width = _pageshare.GetDriverWidth();

            _ori_height = _pageshare.GetDriverHeight();

            set_sensor_size(_ori_height);

            GetFileFolder = new Command(getfilefolder);

            RequestProcessStart = new CommandParam<string>(requestprocessstart); 

            // Keypoint files turn on keypoint handling, which means a quicker return from retry
            // and a register reload at the end, and use a 200 ms tick.
            switch(_pageshare._ascfilename)
            {
                case "1_Enter_FaceKeyPoint_fx3.asc":
                    _IsKeypoint = 1;
                    _ProcessTimeOut = 200;
                    break;

                case "1_Enter_FaceKeyPoint.asc":
                    _IsKeypoint = 1;
                    _ProcessTimeOut = 200;
                    break;

                case "1_Enter_HandKeyPoint.asc":
                    _IsKeypoint = 1;
                    _ProcessTimeOut = 200;
                    break;

                case "1_Enter_HandKeyPoint_fx3.asc":
                    _IsKeypoint = 1;
                    _ProcessTimeOut = 200;
                    break;

                default:
                    break;

            }

            _feedprocess_timer = new System.Timers.Timer(_ProcessTimeOut);

            _feedprocess_timer.Elapsed += _func_process_timer;

            _feedprocess_timer.Enabled = true;

            _feedprocess_timer.Stop();


            _FX3_feed_Process = new FX3FeedProcess();
            _FX3_feed_Process._vm_message_handler += vm_message;
            _FX3_feed_Process.ispfeed_create(_pageshare.GetDriverWidth(), _pageshare.GetDriverHeight(), pageshare);


            // The thread never exits its loop. It blocks on _feedprocess_event until a request or
            // a completed frame sets it.
            if (_feedprocess_thread == null)
            {
                _feedprocess_event = new AutoResetEvent(false);
               
                _feedprocess_thread = new Thread(_feedprocess_loop);
                _feedprocess_thread.Name = "ispfeed";
                _feedprocess_thread.Start();
               
            }

        }

        /// <summary>Checks that the first image of the folder can be opened and matches the user size.
        /// </summary>
        /// <returns></returns>
        private int framesource_check()
        {
            try
            {

                // Only the first file is checked. With an empty list the index throws, and the
                // catch reports an invalid path.
                var bi = new BitmapImage(new Uri(m_globalFilePath[0], UriKind.Absolute));
                var newFormatedBitmapSource = new FormatConvertedBitmap();

                // BitmapSource objects like FormatConvertedBitmap can only have their properties
                // changed within a BeginInit/EndInit block.
                newFormatedBitmapSource.BeginInit();

                // Use the BitmapSource object defined above as the source for this new
                // BitmapSource (chain the BitmapSource objects together).
                newFormatedBitmapSource.Source = bi;

                // Calls EndInit to begin the initialization process for this new instance
                // of the FormatConvertedBitmap class -OR- inform the bitmap to complete initialization.
                newFormatedBitmapSource.EndInit();

                newFormatedBitmapSource.Freeze();

                // The image is compared with the size the user entered, not with the driver size.
                if ((_pageshare.UserHeightInput != newFormatedBitmapSource.PixelHeight) ||
                    (_pageshare.UserWidthInput != newFormatedBitmapSource.PixelWidth))
                {
                    Process_Status_Str = "File Size not match!!";
                    return -1;
                }
                Process_Status_Str = "";

            }
            catch
            {
                Process_Status_Str = "Invalid File Path";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// In a keypoint run the register reload sequence runs before the UI is released, unless
        /// the input-height setting equals _auto_state (0x80).
        /// </summary>
        private void feedprocess_end()
        {
            if (_IsKeypoint == 1)
            {
                if (_pageshare._configparser._miscsetting._usersetting_input_height != _auto_state)
                    process_keypoint_reload_feature();
            }

            Buttons_Enabled = true;
        }

        /// <summary>
        /// Message type 18 carries the log value to the view; type 19, in the next method, carries
        /// the log file name.
        /// </summary>
        private void vm_message_update_logenable(int logval)
        {
            DataToDraw dataToDraw = new DataToDraw();
            dataToDraw.logval = logval;

            _vm_message_handler(18, null, dataToDraw);
        }
        
        private void vm_message_update_logfilename(string str)
        {
            DataToDraw dataToDraw = new DataToDraw();
            dataToDraw.str = str;
            _vm_message_handler(19, null, dataToDraw);
        }

        /// <summary>
        /// Returns 1 only for normal state, which lets the caller advance to the next file. Initial
        /// state also starts converting the whole list, selects file 0 and moves to first state.
        /// First and retry states send log value 32770 for keypoint runs and 32768 otherwise, while
        /// single sends send 0.
        /// </summary>
        private int _feedprocess_loop_LogEnable_check(int flag)
        {
            int _check_continue_flag = 0;

            switch (flag)
            {
                case _initial_state:

                    _FX3_feed_Process.startConvert(m_globalFilePath);

                    File_Current_Index = 0;

                    _feedprocess_logstate = 1;

                    _previous_frame_successd = 0;

                    vm_message_update_logenable(0);

                    break;

                case _single_state:

                    vm_message_update_logenable(0);

                    break;

                case _first_state:
                case _retry_state:

                    if (_IsKeypoint == 1) vm_message_update_logenable(32770);
                    else vm_message_update_logenable(32768);

                    break;
                case _normal_state:

                    vm_message_update_logenable(32770);

                    _check_continue_flag = 1;

                    break;

                default:

                    break;
            }

            return _check_continue_flag;
        }

        /// <summary>
        /// Returns 0xff when the current file is the last in the list, otherwise 0.
        /// </summary>
        private int _next_frame_boundary_check()
        {
            int _boundary_flag = 0;

            if((File_Current_Index + 1) == m_globalFilePath.Count)
            {
                _boundary_flag = 0xff;
            }
            return (_boundary_flag);
        }

        /// <summary>
        /// 讓檔案路徑到下一個
        /// </summary>
        /// <returns></returns>
        private int _next_frame()
        {
            // Starts at 0xff, so an index at or past the end of the list also ends the run. With 5
            // files, index 3 moves to 4 and returns 1, while index 4 returns 0xff.
            int _boundary_flag = 0xff;

            if (File_Current_Index < m_globalFilePath.Count)
            {
                if((File_Current_Index + 1) == m_globalFilePath.Count)
                {
                    _boundary_flag = 0xff;
                }
                else
                {
                    File_Current_Index++;

                    //為了往下畫清除之前未畫的圖檔舊資料, 需要能跳下一Frame
                    _FX3_feed_Process.remove_queuebmp();
                    _boundary_flag = 1;
                }

            }

            return (_boundary_flag);

        }

        /// <summary>
        /// 有兩種任務 一種是自動 一種是單次, 如果不是我們需要Auto 的情況下都會走單次
        /// Auto or Single 方式
        /// </summary>
        /// <param name="str">"auto" or any other request for a single frame.</param>
        public void requestprocessstart(string str)
        {
            // Decides between auto start, auto stop and a missing file list. Any other string is a
            // single send of the current file in single log state, which skips the run setup.
            int _process_flag = 1;

            switch (str.ToLower())
            {
                case "auto":
                    if (AutoButtonContent == "AutoStop")
                    {
                        feedprocess_end();
                        _process_flag = 0;
                    }
                    else if (m_globalFilePath == null)
                    {
                        Process_Status_Str = "Invalid File Path";
                        _process_flag = 0;
                    }
                    else
                    {
                        _feedprocess_IsAuto = (_auto_state);
                    }
                    break;

                default:

                    _feedprocess_logstate = (_single_state);
                    break;
            }

            // 介面確認   也是自動任務開始
           
            if (_process_flag == 1)
            {
                {
                    // This must run before the event is set: with _feedprocess_IsAuto already
                    // marked, the setter switches the label to AutoStop, so the next auto request
                    // stops the run.
                    Buttons_Enabled = false;
                }

                _feedprocess_event.Set();
            }
        }
    
        private AutoResetEvent _feedprocess_event;
        private Thread _feedprocess_thread;


        /// <summary>
        /// Each wake-up sends at most one frame. The log state decides whether moving on is
        /// allowed, the previous frame's success flag gates the move, and reaching the end of the
        /// list ends the run instead of sending.
        /// </summary>
        private void _feedprocess_loop()
        {

            int _feedprocess_loop_logenable_flag         = 0;
            int _feedprocess_loop_next_boundary_flag     = 0;
          
            while (true)
            {

                _feedprocess_event.WaitOne();

                _feedprocess_loop_logenable_flag = 0;
                _feedprocess_loop_next_boundary_flag     = 0;
                
                /// 初始化
                _feedprocess_loop_logenable_flag = _feedprocess_loop_LogEnable_check(_feedprocess_logstate);
                
                if (_feedprocess_loop_logenable_flag != 0)
                {
                    /// 下一個PATH Index
                    /// 新增 previous_frame 檢查
                    if (_previous_frame_successd != 0)
                        _feedprocess_loop_next_boundary_flag = _next_frame();
                }

                /// clear sucess flag
                _previous_frame_successd = 0;

                if (_feedprocess_loop_next_boundary_flag != 0xff)
                {

                    // The log file name is a timestamp down to ten-thousandths of a second, a plus
                    // sign and the current file name.
                    vm_message_update_logfilename((DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff") + "+" + Process_FullPath));

                    Process_Status_Str = Process_FullPath + " is Sending";

                    // CILL function to FX3 trasfer
                    _FX3_feed_Process.setprocess();

                    //開始timer 傳送圖片後開始計數, 為了做是否逾時
                    _feedprocess_timer.Start();
                }
                else
                {
                    //確認是不是最後一個了或是無法開啟圖片
                    feedprocess_end();
                }

            }

        }

        /// <summary>
        /// Writes 15 to register 0x21, then reads it back every millisecond until it returns 0. The
        /// shared lock is taken for each access separately, so other users can interleave between
        /// reads.
        /// </summary>
        private void process_keypoint_reload_feature()
        {
            _pageshare.ShareGetLock();
            _pageshare.ShareRegisterWrite(0x21, 15);
            _pageshare.ShareReleaseLock();
            while (true)
            {
                _pageshare.ShareGetLock();
                uint reg = _pageshare.ShareRegisterRead(0x21);
                _pageshare.ShareReleaseLock();
                if (reg == 0)
                    return;
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Runs on each tick after a send. Past _process_timer_maxcount ticks, or past
        /// _process_timer_datareceived_maxcount ticks after the parallel reply with no data reply,
        /// it moves to retry state and calls vm_message(15) to reconnect. A data reply counts only
        /// once the parallel reply has also arrived.
        /// </summary>
        public void _func_process_timer(Object source, System.Timers.ElapsedEventArgs e)
        {
            _process_timer_counter++;
            if (_process_timer_counter > _process_timer_maxcount)
            {
                _feedprocess_timer.Stop();
                _feedprocess_logstate = _retry_state;

                _data_received = 0;
                _parallel_received = 0;
                _for_retry_log_correction = 0;
                _process_timer_counter = 0;
                _process_timer_datareceived_counter = 0;

                vm_message(15, null, null);

            }
            else if (_parallel_received == 1)
            {
                _process_timer_datareceived_counter++;
                if(_process_timer_datareceived_counter > _process_timer_datareceived_maxcount)
                {
                    _feedprocess_timer.Stop();
                    _feedprocess_logstate = _retry_state;

                    _data_received = 0;
                    _parallel_received = 0;
                    _for_retry_log_correction = 0;
                    _process_timer_counter = 0;
                    _process_timer_datareceived_counter = 0;

                    vm_message(15, null, null);
                }
                else if (_data_received == 1)
                {
                    _feedprocess_timer.Stop();
                    _data_received = 0;
                    _parallel_received = 0;
                    _process_timer_counter = 0;
                    _process_timer_datareceived_counter = 0;

                    _previous_frame_successd = 1;
                    _retry_fail_counter = 0;

                    if (_feedprocess_IsAuto == _auto_state)
                    {
                        if (_feedprocess_logstate != _retry_state)
                        {
                            // In first state the success flag becomes 1 - 1 = 0, so the same file
                            // is sent once more in normal state before the run advances.
                            if (_feedprocess_logstate == _first_state)
                                _previous_frame_successd = (_feedprocess_logstate - 1);

                            _feedprocess_logstate = _normal_state;
                        }
                        else
                        {
                            // In retry state a keypoint run returns to normal at the first
                            // success. Other runs need _for_retry_log_correction_limit (3)
                            // successes, and until then each success resends the same file.
                            _for_retry_log_correction++;

                            if (_IsKeypoint == 1)
                            {
                                _feedprocess_logstate = _normal_state;
                                _for_retry_log_correction = 0;
                            }
                            else
                            {
                                if (_for_retry_log_correction >= _for_retry_log_correction_limit)
                                {
                                    _feedprocess_logstate = _normal_state;
                                    _for_retry_log_correction = 0;
                                }
                            }

                        }

                        // Wakes the feed thread for the next send; a single request ends at
                        // feedprocess_end instead.
                        _feedprocess_event.Set();
                    }
                    else
                        feedprocess_end();
                }
            }

        }

        /// <summary>
        /// Gets the filename by opening a file explorer prompt
        /// </summary>
        public void getfilefolder()
        {
            // The dialog is used to pick a folder. Name and existence checks are off and a
            // placeholder file name is preset, so accepting it returns a path inside the chosen
            // folder.
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.ValidateNames = false;

                openFileDialog.CheckFileExists = false;

                openFileDialog.CheckPathExists = true;

                openFileDialog.RestoreDirectory = true;

                openFileDialog.FileName = "Folder Selection.";

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    string FullFolder = Path.GetDirectoryName(openFileDialog.FileName);

                    DirectoryInfo DirInfo = new DirectoryInfo(FullFolder);

                    FileInfo[] filesInfo = DirInfo.GetFiles("*.*");

                    m_globalFilePath = new List<String>();

                    string tmpname;

                    for (var i = 0; i < filesInfo.Length; i++)
                    {
                        tmpname = filesInfo[i].Name.ToLower();

                        // Keeps only .bmp, .jpg and .png files, and stores each under its
                        // lowercased name.
                        if ((tmpname.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase) ||
                            tmpname.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                            tmpname.EndsWith(".png", StringComparison.OrdinalIgnoreCase)))
                        {
                            m_globalFilePath.Add(FullFolder + "\\" + tmpname);
                        }
                    }

                    
                    FullRootPath = FullFolder;

                    File_Start_Index = 0;

                    File_Current_Index = File_Start_Index;

                    // An empty folder gives an end index of -1, and framesource_check then fails
                    // with "Invalid File Path".
                    File_End_Index = m_globalFilePath.Count - 1;

                    if (framesource_check() != 0)
                        return;

                }
            }
        }


        /// <summary>
        /// Stops the feed process's thread, aborts the feed thread, then stops and closes the
        /// timer; all three fields end up null.
        /// </summary>
        public void Close()
        {
            if (_FX3_feed_Process != null)
            {
                _FX3_feed_Process.Abort_thread();
            }

            if (_feedprocess_thread != null)
                _feedprocess_thread.Abort();

            _feedprocess_thread = null;
            _FX3_feed_Process = null;

            _feedprocess_timer.Stop();

            if (_feedprocess_timer != null)
                _feedprocess_timer.Close();

            _feedprocess_timer = null;

        }

        /// <summary>
        /// Receives messages from FX3FeedProcess and from the timer. Types 11, 20 and 0 set the
        /// reply flags the timer polls, 15 reconnects, 14 and 16 show failure text, and every other
        /// type is ignored.
        /// </summary>
        public void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            switch (type)
            {
                case 11:

                    // Type 11 counts as the data reply only when drawTypes has bit value 2 set;
                    // type 20 sets both flags at once.
                    if ((dataToDraw.drawTypes & 2) != 0) _data_received = 1;

                    break;

                case 20:

                    _data_received = 1;
                    _parallel_received = 1;

                    break;
                case 0:

                    _parallel_received = 1;

                    break;


                case 15:

                    _feedprocess_timer.Stop();

                    int _continue_flag = 0;

                    // _retry_fail_counter is reset only on a successful frame, so timeouts in a
                    // row share the _MAX_RETRY (10) attempts. Each attempt closes and reopens the
                    // device with pauses of 200 ms and 500 ms, then asks the feed process to
                    // reconnect; bit 0 of its result means success.
                    while (_retry_fail_counter < _MAX_RETRY)
                    {
                        _retry_fail_counter++;

                        // Starts as 0x80, which has bit 0 clear, so if the feed process is gone
                        // the attempt counts as failed.
                        _continue_flag = _auto_state;


                        _pageshare.CloseDevice("fx3feed");

                        Thread.Sleep(200);

                        _pageshare.OpenDevice("fx3feed", 30, 30, 8);

                        Thread.Sleep(500);

                        if (_FX3_feed_Process != null)
                            _continue_flag = _continue_flag | _FX3_feed_Process.ispfeed_reconnect(_pageshare.GetDriverWidth(), _pageshare.GetDriverHeight(), _pageshare);

                        if ((_continue_flag & 0x01) != 0)
                        {
                            _feedprocess_event.Set();
                            // _normal_state is reused here as a marker meaning a reconnect
                            // succeeded and the feed thread was woken.
                            _continue_flag = _normal_state;
                            break;
                        }

                    }

                    if (_continue_flag != _normal_state)
                        feedprocess_end();

                    break;

                case 14:

                    Process_Status_Str = "file convert fail with "+ Process_FullPath;

                    break;

                case 16:

                    Process_Status_Str = "vendor command fail with " + Process_FullPath;

                    break;

                case 12:

                    break;

                case 13:
                    break;

                default:
                    break;
            }
        }
    }


}
