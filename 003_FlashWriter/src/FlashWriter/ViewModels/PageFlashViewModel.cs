/*
 * Drives the flash page: it turns button actions into a FlashParam job, hands the job to a
 * ModelControl or ModelControl_HIDI2C, and shows and logs the messages the job sends back. Initial
 * commands come from an .asc script read with AscReader. AscStringListToFlashFunc converts them to
 * three-byte entries, which are kept in initialCommandBytes until a job copies them in. Page
 * selection, the firmware and feature paths and their start pages live in bound properties that
 * the erase and download actions read. BindProcessing holds "1" while a job runs and "0" once
 * TerminalUIUpdate returns the view to idle.
 */
using Common.ErrorFlag;
using FlashWriter.Model;
using FlashWriter.Common;
using FlashWriter;
using FlashWriter.Utilities;

using CyleRa.Model;
using TheRFramework.Utilities;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;


// flash
namespace FlashWriter.ViewModels
{
    /// <summary>
    /// Created with the connection settings, which are copied into the FlashMiscParam that every
    /// job receives; ViewModelReinit replaces those settings later.
    /// </summary>
    public class PageFlashViewModel : BaseViewModel
    {
        // binding for ui
        public CommandParam<string> BindFlashOP { get; set; }      // button action

        #region Setting parameter from mainwindow.cs

        CommonFileFunc fileFunc = new CommonFileFunc();
        string flashCommentHeader = "=== Following initial codes will be sent at beginning ===";
        /// <summary>
        /// Reset always rereads this path, even after another script was chosen with the initialasc
        /// action.
        /// </summary>
        const string defaultAscPath = @".\Asc\Flash.asc";
        /// <summary>
        /// Holds the last script picked in the dialog; it is used only for that one read.
        /// </summary>
        string ascPath = @".\Asc\Flash.asc";
        List<string>[] ascStringList = null; // 0 : index / 1 : value
        /// <summary>
        /// Null leaves a new FlashParam's initialCommands at null.
        /// </summary>
        byte[][] initialCommandBytes = null; // initial commands to send after pre-defined commands / Matrix(command, align)
        /// <summary>
        /// Set by the erase and download actions, used right after the switch in FlashOperation and
        /// cleared at its end, so it is non-null only during a single call.
        /// </summary>
        FlashParam param = null;
        FlashMiscParam miscparam = null;
        /// <summary>
        /// Only one of the two controls is created per job, chosen by ChipTypeHIDI2C;
        /// TerminalUIUpdate clears both.
        /// </summary>
        ModelControl control = null;
        ModelControl_HIDI2C control_hidi2c = null;
        /// <summary>
        /// Log lines go to tmp\&lt;timestamp&gt;.txt. The timestamp is renewed when an erase or
        /// download starts, so each run writes its own file, and messages outside a run go to the
        /// last file.
        /// </summary>
        string saveLogPath = @".\tmp";
        string saveLogTimestamp = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");
        /// <summary>
        /// The select actions use only the first entry of this list, while pageerase uses every
        /// entry.
        /// </summary>
        public List<int> selectList = new List<int>();  //list for page erase
            
        int chipType = 0;
        DeviceHelper deviceHelper = null;
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public PageFlashViewModel(uint hwid, int i2cSpiIn, uint slaveIdIn, int speedIn, string vid, string pid)
        {
            // defulat to realchip

            FlashOperation("realchip");
            // The realchip call above runs with param still null, so it only sets the chip flags.
            // Interface values above 1 select the HID-I2C control; lower values leave the flag
            // false.
            if (i2cSpiIn > 1) ChipTypeHIDI2C = true;

            // get flash miscparameters
            miscparam = new FlashMiscParam();
            miscparam._hwID = hwid;
            miscparam._speed = speedIn;
            miscparam._vid = vid;
            miscparam._pid = pid;
            miscparam._slaveid = slaveIdIn;
            miscparam._is_spi = i2cSpiIn;

            // Every button passes its action name as the command parameter, and CommandParam runs
            // FlashOperation only for a string parameter.
            BindFlashOP = new CommandParam<string>(FlashOperation);

            // init all ui informations
            // init FW/FE pages
            var pages = new ObservableCollection<PageItem>();
            // Creates one item per page, numbered 0 to 8191, the same range the select actions
            // accept.
            for (var i = 0; i < 8192; ++i)
            {
                PageItem pageItem = new PageItem { pageNum = i };
                pages.Add(pageItem);
            }

            PageItems = pages;

            // PageItems must be assigned before this, because ResetUISettings walks it. The
            // TerminalUIUpdate call that follows sets BindProcessing to "0", which startdownload
            // requires.
            ResetUIInitialCommands();
            ResetUISettings();

            // init output message
            TerminalUIUpdate();
        }

        /// <summary>
        /// Does the same as the abortthread action: it stops whichever control exists and returns
        /// the view to idle.
        /// </summary>
        public void Abort()
        {
            FlashOperation("abortthread");
        }

        /// <summary>
        /// Replaces the connection settings without touching a running control; the next job built
        /// by FlashOperation uses the new settings. Unlike the constructor, this also clears
        /// ChipTypeHIDI2C when the interface value is 1 or less.
        /// </summary>
        public void ViewModelReinit(uint hwid, int i2cSpiIn, uint slaveIdIn, int speedIn, string vid, string pid)
        {
            // get flash miscparameters
            miscparam = new FlashMiscParam();
            miscparam._hwID = hwid;
            miscparam._speed = speedIn;
            miscparam._vid = vid;
            miscparam._pid = pid;
            miscparam._slaveid = slaveIdIn;
            miscparam._is_spi = i2cSpiIn;
            ChipTypeHIDI2C = (i2cSpiIn > 1);
        }
        #region PropertyBinding

        private ObservableCollection<PageItem> _PageItems;
        public ObservableCollection<PageItem> PageItems
        {
            get => _PageItems;
            set => RaisePropertyChanged(ref _PageItems, value);
        }

        private string _Virtualizing;
        public string Virtualizing
        {
            get => _Virtualizing;
            set => RaisePropertyChanged(ref _Virtualizing, value);
        }

        /// <summary>
        /// -1 means no firmware start page is chosen; valid pages are 0 to 8191.
        /// </summary>
        private int _BindFwStartPage;
        public int BindFwStartPage
        {
            get => _BindFwStartPage;
            set => RaisePropertyChanged(ref _BindFwStartPage, value);
        }
        private int _BindFeStartPage;
        public int BindFeStartPage
        {
            get => _BindFeStartPage;
            set => RaisePropertyChanged(ref _BindFeStartPage, value);
        }

        private string _BindPageMessage;
        public string BindPageMessage
        {
            get => _BindPageMessage;
            set => RaisePropertyChanged(ref _BindPageMessage, value);
        }

        // message binding
        private string _BindFwPath;
        public string BindFwPath
        {
            get => _BindFwPath;
            set => RaisePropertyChanged(ref _BindFwPath, value);
        }
        private string _BindFePath;
        public string BindFePath
        {
            get => _BindFePath;
            set => RaisePropertyChanged(ref _BindFePath, value);
        }

        /// <summary>
        /// Holds the text "1" while a job runs and "0" when idle. startdownload starts only from
        /// "0", and forcestop acts only on "1".
        /// </summary>
        private string _BindProcessing;
        public string BindProcessing
        {
            get => _BindProcessing;
            set => RaisePropertyChanged(ref _BindProcessing, value);
        }
        private string _BindFlashMessage;
        public string BindFlashMessage
        {
            get => _BindFlashMessage;
            set => RaisePropertyChanged(ref _BindFlashMessage, value);
        }

        private string _BindStartButtonText;
        public string BindStartButtonText
        {
            get => _BindStartButtonText;
            set => RaisePropertyChanged(ref _BindStartButtonText, value);
        }

        /// <summary>
        /// The realchip and fpga actions set the two chip flags as a pair; a job reads only
        /// ChipTypeRealChip.
        /// </summary>
        private bool _ChipTypeRealChip;
        public bool ChipTypeRealChip
        {
            get => _ChipTypeRealChip;
            set => RaisePropertyChanged(ref _ChipTypeRealChip, value);
        }
        private bool _ChipTypeFPGA;
        public bool ChipTypeFPGA
        {
            get => _ChipTypeFPGA;
            set => RaisePropertyChanged(ref _ChipTypeFPGA, value);
        }
        // for hid-i2c
        private bool _ChipTypeHIDI2C;
        /// <summary>
        /// Picks the control class used for each new job.
        /// </summary>
        public bool ChipTypeHIDI2C
        {
            get => _ChipTypeHIDI2C;
            set => RaisePropertyChanged(ref _ChipTypeHIDI2C, value);
        }

        #endregion PropertyBinding

        // parsing asc related functions

        #region parsing asc reltaed functions

        public void ResetUIInitialCommands()
        {
            byte[][] parsedCommand = null;
            List<string>[] tmpAscStringList = null;


            // On success both the text list and the bytes are replaced. On failure the previous
            // ones stay and only the message is cleared.
            if (ConstructDefaultInitialCommands(defaultAscPath, ref tmpAscStringList, ref parsedCommand))
            {
                ascStringList = tmpAscStringList;
                initialCommandBytes = parsedCommand;
                BindFlashMessage = string.Format("{0}\n{1}", flashCommentHeader, initialCommandStringListToString(ascStringList));
            }
            else
            {
                PublicWarning("Initial asc in \"\\Asc\\Flash.asc\" parsed failed, use default initial commands");
                BindFlashMessage = string.Format($"");
            }
        }

        public void ResetUISettings()
        {
            BindPageMessage = "Select page(s) to erase/flash!";
            for (int i = 0; i < PageItems.Count(); i++)
            {
                PageItems[i].IsSelected = false;
            }

            PageItems = PageItems; // trigger the update by change the list itself
            BindFwPath = "";
            BindFePath = "";
            // -1 marks both start pages as unset; startdownload needs at least one of them set
            // again.
            BindFwStartPage = -1;
            BindFeStartPage = -1;
            Virtualizing = "Extended";
        }

        /// <summary>
        /// change initial asc string list into a string for display
        /// </summary>
        public string initialCommandStringListToString(List<string>[] initialCommandStringIn)
        {
            // Each entry adds a newline followed by "command data", so the text starts with a
            // newline and sits under the header line. Masks are not shown, and null input gives an
            // empty string.
            string result = "";
            if (initialCommandStringIn == null) return result;
            for (int i = 0; i < initialCommandStringIn[0].Count; i++)
            {
                result = string.Format("{0}\n{1} {2}", result, initialCommandStringIn[0][i], initialCommandStringIn[1][i]);
            }
            return result;
        }

        /// <summary>
        /// change list format into what the flash function can used
        /// </summary>
        /// <param name="ascStringListIn">each element is assumed to be string w/ size 16</param>
        public int AscStringListToFlashFunc(List<string>[] ascStringListIn, ref byte[][] parsedAscIn)
        {
            // Returns 1 without touching parsedAscIn when the input is null; otherwise it fills
            // one three-byte entry per command and returns 0. A token that is not valid hex makes
            // Convert throw, and both callers catch that.
            int result = 1;
            int totalCommand = 0;
            if (ascStringListIn == null) return result;

            totalCommand = ascStringListIn[0].Count;
            parsedAscIn = new byte[totalCommand][];
            for (int i = 0; i < ascStringListIn[0].Count; i++)
            {
                parsedAscIn[i] = new byte[3];
                // A dl command packs a 16-bit value: "dl 1234" gives d = 0x1234 and the bytes
                // 0x34, 0x12, 0x01. Bits above 16 are dropped.
                if (ascStringListIn[0][i].ToLower() == "dl")
                {
                    UInt32 d = Convert.ToUInt32(ascStringListIn[1][i], 16);
                    parsedAscIn[i][0] = (byte)(d & 0x000000FF);
                    parsedAscIn[i][1] = (byte)((d >> 8) & 0x000000FF);
                    parsedAscIn[i][2] = 0x01;
                }
                else
                {
                    // Other commands keep only the low byte of each token, with flag 0: "A0 12"
                    // gives 0xA0, 0x12, 0x00, and "1A0 12" would also give 0xA0 as the first byte.
                    parsedAscIn[i][0] = (byte)(Convert.ToUInt32(ascStringListIn[0][i], 16) & 0x000000FF);
                    parsedAscIn[i][1] = (byte)(Convert.ToUInt32(ascStringListIn[1][i], 16) & 0x000000FF);
                    parsedAscIn[i][2] = 0x00;
                }
            }
            result = 0;
            return result;
        }
        #endregion parsins asc related functions

        // function registered to buttom

        #region button funcion

        public void FlashOperation(string _action)
        {
            string userMessage = "";
            byte[][] tmpInitial = null;

            // Actions are matched lowercased, and unknown names do nothing. Only pageerase,
            // masserase and startdownload set param, so only they start a job in the block after
            // the switch; every other action just updates the view.
            switch (_action.ToLower())
            {
                case "realchip":
                    ChipTypeRealChip = true;
                    ChipTypeFPGA = false;
                    break;

                case "fpga":
                    ChipTypeRealChip = false;
                    ChipTypeFPGA = true;
                    break;

                case "abortthread":
                    if (control != null)
                    {
                        control.AbortThread();
                        TerminalUIUpdate();
                    }
                    if (control_hidi2c != null)
                    {
                        control_hidi2c.AbortThread();
                        TerminalUIUpdate();
                    }
                    break;

                case "forcestop":
                    // Unlike abortthread, this stops a control only while a job is marked running.
                    if (BindProcessing == "1")
                    {
                        if (control != null)
                        {
                            control.AbortThread();
                            TerminalUIUpdate();
                        }
                        if (control_hidi2c != null)
                        {
                            control_hidi2c.AbortThread();
                            TerminalUIUpdate();
                        }
                    }
                    break;

                case "pageerase":
                    // user confirmation
                    saveLogTimestamp = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");
                    // The box blocks until Ok is pressed, so the target reset happens before the
                    // job is built.
                    PublicWarning("Now, please reset the target first.\nThen, press Ok to continue ...");
                    BindFlashMessage = "";
                    BindPageMessage = "";
                    HandleMessage(1, _action, "", 0);

                    param = new FlashParam();
                    // Each selected page becomes one entry of startPageList.
                    foreach (int i in selectList)
                    {
                        param.AddErasePages(i);
                    }
                    param.toDo = FlashParam.TO_DO_ERASE_SINGLE;
                    // Only a script that parsed replaces the job's initial commands.
                    if (initialCommandBytes != null) param.ReplaceInitialCommands(initialCommandBytes);
                    break;

                case "masserase":
                    // user confirmation
                    saveLogTimestamp = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");
                    PublicWarning("Now, please reset the target first.\nThen, press Ok to continue ...");
                    BindFlashMessage = "";
                    BindPageMessage = "";
                    HandleMessage(1, _action, "", 0);

                    param = new FlashParam();
                    param.toDo = FlashParam.TO_DO_ERASE_MASS;
                    if (initialCommandBytes != null) param.ReplaceInitialCommands(initialCommandBytes);
                    break;

                case "selectfirmware":
                    // Only the first selected page is taken. An empty selection keeps the previous
                    // start page, which is then range checked.
                    foreach (int i in selectList)
                    {
                        System.Diagnostics.Trace.TraceInformation(string.Format($"{i}"));
                        BindFwStartPage = i;
                        break; // only select 1 now
                    }

                    // open file dlg
                    if ((BindFwStartPage < 0) || (BindFwStartPage > 8191))
                    {
                        BindFwPath = "";
                        BindFwStartPage = -1;
                        BindPageMessage = "Need select a start page";
                    }
                    else
                    {
                        // An empty path from the dialog counts as no file chosen and unsets the
                        // start page.
                        BindFwPath = fileFunc.OpenFileBinaryDialog();
                        if (BindFwPath == "")
                        {
                            BindFwStartPage = -1;
                            BindPageMessage = "Need select a binary";
                        }
                        else
                            BindPageMessage = "";
                    }

                    break;

                case "selectfeature":
                    // Runs the same steps as selectfirmware, for the feature binary.
                    foreach (int i in selectList)
                    {
                        System.Diagnostics.Trace.TraceInformation(string.Format($"{i}"));
                        BindFeStartPage = i;
                        break; // only select 1 now
                    }

                    // open file dlg
                    if ((BindFeStartPage < 0) || (BindFeStartPage > 8191))
                    {
                        BindFePath = "";
                        BindFeStartPage = -1;
                        BindPageMessage = "Need select a start page";
                    }
                    else
                    {
                        BindFePath = fileFunc.OpenFileBinaryDialog();
                        if (BindFePath == "")
                        {
                            BindFeStartPage = -1;
                            BindPageMessage = "Need select a binary";
                        }
                        else
                            BindPageMessage = "";
                    }
                    break;

                case "startdownload":
                    saveLogTimestamp = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");
                    if (BindProcessing == "0")
                    {
                        // Runs when either start page is set. A path that is not an existing file
                        // is left out, so the job may carry one binary or none; firmware is added
                        // before feature.
                        if ((BindFwStartPage != -1) || (BindFeStartPage != -1))
                        {
                            // user confirmation
                            PublicWarning("Now, please reset the target first.\nThen, press Ok to continue ...");
                            BindFlashMessage = "";
                            BindPageMessage = "";
                            HandleMessage(1, _action, "", 0);

                            // temporary
                            if (BindFwStartPage != -1) userMessage += $"{BindFwPath}: from page {BindFwStartPage}\n";
                            if (BindFeStartPage != -1) userMessage += $"{BindFePath}: from page {BindFeStartPage}\n";

                            HandleMessage(1, userMessage, "", 0);
                            param = new FlashParam();
                            if (File.Exists(BindFwPath))  // add firmware if exist
                            {
                                param.AddBinary(BindFwStartPage, BindFwPath);
                            }
                            if (File.Exists(BindFePath))  // add feature if exist
                            {
                                param.AddBinary(BindFeStartPage, BindFePath);
                            }
                            param.toDo = FlashParam.TO_DO_PROGRAM;
                            if (initialCommandBytes != null) param.ReplaceInitialCommands(initialCommandBytes);
                        }
                        else
                        {
                            BindPageMessage = "Please select a page and binary";
                        }
                    }
                    break;

                case "initialasc":
                    tmpInitial = null;
                    // An empty result means the dialog was cancelled.
                    ascPath = fileFunc.OpenFileDialog("binary files (*.asc)|*.asc");
                    if (ascPath != "")
                    {
                        AscReader ar = new AscReader();
                        bool parseOk = false;
                        List<string>[] tmpAscStringList = null;
                        // parseOk is not checked here: the lists are converted whatever the reader
                        // reported. A conversion that throws is swallowed, leaving the previous
                        // initial commands in place.
                        tmpAscStringList = ar.LoadString(ascPath, ref parseOk);
                        try
                        {
                            if (AscStringListToFlashFunc(tmpAscStringList, ref tmpInitial) == 0)
                            {
                                // Only the bytes and the message change here; ascStringList keeps
                                // the default script's text.
                                initialCommandBytes = tmpInitial;
                                BindFlashMessage = string.Format("{0}\n{1}", flashCommentHeader, initialCommandStringListToString(tmpAscStringList));    // display in message box
                            }
                        }
                        catch { }
                    }
                    break;
                case "resetsettings":
                    // Rereads the default script and clears the page and file choices.
                    ResetUIInitialCommands();
                    ResetUISettings();
                    break;
            }

            if (param != null)
            {
                // _is_RealChip is 0 for a real chip and 1 for FPGA. The message handler is
                // subscribed before EventSet(1) is called, so the control's messages reach
                // HandleMessage from the start.
                miscparam._is_RealChip = (ChipTypeRealChip) ? 0 : 1;
                if (!ChipTypeHIDI2C)
                {
                    control = new ModelControl(param, miscparam);
                    control.flashMessageHandler += new ModelControl.messageHandler(this.HandleMessage);

                    BindProcessing = "1";
                    control.EventSet(1);
                }
                else
                {
                    control_hidi2c = new ModelControl_HIDI2C(param, miscparam);
                    control_hidi2c.flashMessageHandler += new ModelControl_HIDI2C.messageHandler(this.HandleMessage);

                    BindProcessing = "1";
                    control_hidi2c.EventSet(1);
                }
            }

            // Cleared so that a later view-only action cannot start the same job again.
            param = null;
        }
        #endregion button funcion

        #region flashing related function

        // callback for thread flash function
        private void HandleMessage(int type, string s, string errMsg, uint errCodeIn)
        {
            // errMsg is appended on its own line only when it is not empty: s "Erase" with errMsg
            // "timeout" gives "Erase\ntimeout".
            string s_to_file = $"{s}{((errMsg == "") ? errMsg : ("\n" + errMsg))}";
            try
            {
                // Each message is appended to the run's log file with a time stamp down to
                // ten-thousandths of a second. Any file error is ignored, so logging never keeps
                // the message from reaching the view.
                if (Directory.Exists(saveLogPath) == false) Directory.CreateDirectory(saveLogPath);
                File.AppendAllText(Path.Combine(saveLogPath, saveLogTimestamp + ".txt"), DateTime.Now.ToString("yyyyMMdd-HH-mm-ss.ffff") + " " + s_to_file + "\n");
            }
            catch { }
            BindFlashMessage = $"{BindFlashMessage}\n{s_to_file}";
            // Type 0 ends the job: connection errors selected through CONTROL_MASK show a hint,
            // then the view returns to idle. Type 2 warns only when the no-initial-file bit is
            // set. Types 1 and 3 are only logged and shown.
            switch (type)
            {
                case 0:
                    if (((errCodeIn & ErrorFlag.CONTROL_MASK) == ErrorFlag.CONTROL_CHECK_HWID) || ((errCodeIn & ErrorFlag.CONTROL_MASK) == ErrorFlag.CONTROL_OPENPORT))
                        PublicWarning("Please check connection or I2C/SPI selection");
                    else if ((errCodeIn & ErrorFlag.CONTROL_MASK) == ErrorFlag.CONTROL_BCD_USB)
                        PublicWarning("Please ensure the usb port is emulated as USB 3.0!\nConnect usb 3.0 cable to usb 3.0 usb port directly (without usb hub)!");
                    TerminalUIUpdate();
                    break;
                case 1:
                    break;
                case 2:
                    if ((errCodeIn & ErrorFlag.CONTROL_NO_INITIAL_FILE) == ErrorFlag.CONTROL_NO_INITIAL_FILE)
                        PublicWarning("No initial asc, use default initial commands");
                    break;
                case 3:
                    break;
            }
        }

        /// <summary>
        /// Returns the view to idle and drops the ModelControl and ModelControl_HIDI2C references.
        /// </summary>
        private void TerminalUIUpdate()
        {
            BindProcessing = "0";
            BindStartButtonText = "Start Download";
            control = null;
            control_hidi2c = null;
            param = null;
        }

        // Initial asc reading
        private bool ConstructDefaultInitialCommands(string ascPathIn, ref List<string>[] ascStringListIn, ref byte[][] initialCommandsIn)
        {
            // Returns false at once when the file is missing. Otherwise the result is the reader's
            // parseOk, forced to true when the conversion returns 0. An exception during reading
            // or conversion leaves the flag as it was and initialCommandsIn unchanged.
            bool parseOk = false;

            if (!File.Exists(ascPathIn)) return false;

            try
            {
                AscReader ar = new AscReader();
                ascStringListIn = ar.LoadString(ascPathIn, ref parseOk);
                byte[][] parsedCommand = null;
                if (AscStringListToFlashFunc(ascStringListIn, ref parsedCommand) == 0)
                {
                    initialCommandsIn = parsedCommand;
                    parseOk = true;
                }
            }
            catch { }

            return parseOk;
        }

        #endregion flashing related function

        #region parts utilities

        // user confirmation
        private void PublicWarning(string str)
        {
            // Shows a box with only an Ok button and waits; the result is not used, so the box
            // acts as a pause rather than a choice.
            MessageBoxResult dr = MessageBox.Show(str, "Confirmation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }


        /// <summary>
        /// Holds the page number and selection flag for one row of the page list; ResetUISettings
        /// clears every flag.
        /// </summary>
        public class PageItem : BaseViewModel
        {
            private int _pageNum;
            public int pageNum
            {
                get => _pageNum;
                set => RaisePropertyChanged(ref _pageNum, value);
            }

            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    RaisePropertyChanged(ref _isSelected, value);
                }
            }
        }
        #endregion parts utilities
    }
}
