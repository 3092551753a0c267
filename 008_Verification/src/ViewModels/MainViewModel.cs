/*
 * Drives the main window: it tracks the user privilege that shows or hides the debug tools, keeps
 * the list of operating-mode buttons, and swaps the content page when a mode is chosen. PageShare
 * is the shared state handed to every page and sub-window. It reports sensor events back through
 * viewmodel_message, which reveals mode buttons, sets the title or shows errors. Choosing a mode
 * goes through SetPageses, which closes open sub-windows, reopens the device port for that mode,
 * picks the script file name and UI layout, and creates the page. The log, test, flash and
 * register-table windows are kept to one each, and each reference is cleared when its window
 * closes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Forms;

using TheRFramework.Utilities;



using WFMessageBox = System.Windows.Forms.MessageBox;
using WFDialogResult = System.Windows.Forms.DialogResult;
using CommunityToolkit.Mvvm.Messaging;
using Verification.Message;
using System;
using Verification.Model;

namespace Verification.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at the enum default; setting the Privilege property is what updates the
        /// debug-tool flags.
        /// </summary>
        private Privilege privilege = default;
        public  Command OpenLogWindow { get; set; }
        public  Command OpenFlashWindow { get; set; }
        public  Command OpenRegTableWindow { get; set; }
        public  Command OpenTestWindow { get; set; }
        public CommandParam<string> SetPages { get; }
        public PageViewModels PageShare { get; set; }

        public Privilege Privilege
        {
            get { return privilege; }
            // Higher levels fall through to lower ones with goto case. PSWD or LazyMan shows the
            // PSWD tools and jumps to SD, which shows the SD tools and jumps to USER, which stops.
            // USER shows neither. The flags are cleared first, so lowering the privilege hides
            // tools again.
            set
            {
                this.ResetPrivilegeControl();
                this.privilege = value;
                switch (this.privilege)
                {
                    case Privilege.USER:
                        break;
                    case Privilege.SD:
                        this.IsSD_DebugToolVisible = true;
                        goto case Privilege.USER;
                    case Privilege.PSWD:
                    case Privilege.LazyMan:
                        this.IsPSWD_DebugToolVisible = true;
                        goto case Privilege.SD;
                    // An unknown value throws after the flags were cleared and the field stored,
                    // so no update message is sent for it.
                    default:
                        throw new Exception($"unknow privilege: {this.privilege}");
                }
                // Other view models learn the new level through this broadcast.
                WeakReferenceMessenger.Default.Send(new UpdatePrivilegeMessage(this.privilege));
            }
        }

        private void ResetPrivilegeControl()
        {
            this.IsPSWD_DebugToolVisible = false;
            this.IsSD_DebugToolVisible   = false;
        }

        private bool isSD_DebugToolVisible;
        public bool IsSD_DebugToolVisible
        {
            get { return this.isSD_DebugToolVisible; }
            // A private setter: only the Privilege setter and ResetPrivilegeControl change this
            // flag.
            private set { this.RaisePropertyChanged(ref this.isSD_DebugToolVisible, value); }
        }

        private bool isPSWD_DebugToolVisible;
        public bool IsPSWD_DebugToolVisible
        {
            get { return this.isPSWD_DebugToolVisible; }
            private set { this.RaisePropertyChanged(ref this.isPSWD_DebugToolVisible, value); }
        }

        public Command OpenSkelectonPlusFwParamWindowCommand { get; private set; }

        public Command ScriptCommand { get; private set; }

        public Command EncryptConfigCommand { get; private set; }
        public Command DecryptConfigCommand { get; private set; }
        public ControlPanelViewModel ControlPanel { get; set; }

        /// <summary>
        /// Tick count of the last completed page switch; SetPageses uses it to ignore switches that
        /// come too soon after.
        /// </summary>
        long pretick = 0;
        
        public MainViewModel()
        {
            // A window that opens later can ask for the current level and have it sent back, since
            // it may have missed the last broadcast.
            WeakReferenceMessenger.Default.Register<RequestUpdatePrivilegeMessage>(this, (r, m) =>
            {                
                WeakReferenceMessenger.Default.Send(new UpdatePrivilegeMessage(this.Privilege));
            });

            // PageShare is created first because the button list, the control panel and every page
            // read from it.
            PageShare = new PageViewModels();
            //viewmodel_message_handler; message handle function in mainviewmodel
            PageShare._viewmodel_message_handler += new PageViewModels._message_handler(viewmodel_message);

            _Buttonlist = new List<Utilities.ButtonProps>();

            // One button per configured entry, in config order. Each starts collapsed until
            // viewmodel_message names its identifier.
            for (int ii = 0; ii <PageShare._configparser._buttoninfo.Count; ii++)
            {
                Utilities.ButtonProps bp = new Utilities.ButtonProps(PageShare._configparser._buttoninfo[ii].identstr, PageShare._configparser._buttoninfo[ii].showstr);
                _Buttonlist.Add(bp);
            }
            Buttonlist = Buttonlist; //Refresh with updated button content

            SetPages = new CommandParam<string>(SetPageses);
            OpenLogWindow = new Command(LogWindow);
            OpenFlashWindow = new Command(FlashWindow);
            OpenRegTableWindow = new Command(RegTableWindow);

            // The control panel gets the misc settings parsed by PageShare's config parser.
            ControlPanel = new ControlPanelViewModel(PageShare._configparser._miscsetting);

            // The device init window opens at once. Its Closing handler clears the field so
            // CloseAll does not close it a second time.
            _deviceInitView = new View.DeviceInitView(PageShare);
            _deviceInitView.Show();
            _deviceInitView.Closing += new CancelEventHandler(DeviceInitWindowCancel);
            OpenTestWindow = new Command(TestWinodw);
 
            // Every use of this command creates a new parameter window, unlike the single-instance
            // windows below.
            OpenSkelectonPlusFwParamWindowCommand = new Command(() =>
            {
                new View.SkelectonPlusFwParamWindow(this.PageShare).Show();
            });
            ScriptCommand = new Command(this.RunScript);
            EncryptConfigCommand = new Command(this.EncryptConfig);
            DecryptConfigCommand = new Command(this.DecryptConfig);
        }

        private void RunScript()
        {
            // Each run opens another independent script window, and no reference to it is kept.
            var window = new View.TestScriptWindow();
            window.Show();
        }

        #region EncryptConfig
        /// <summary>
        /// Passes the .xml name, then the .set name, to the encoder. DecryptConfig reads the .set
        /// name and writes the resulting XML back to the .xml name, so the two commands convert
        /// between these two files in the working directory.
        /// </summary>
        private void EncryptConfig()
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                new RegTable.Model.EncoderApi().AESEncrypt(
                    PSWD_TOOL_ENCRYPT_FILENAME,
                    PSWD_TOOL_DECRYPT_FILENAME,
                    RegTable.Model.EncoderApi.IVOption.IVOptionNoPadding);
            }
        }
        private void DecryptConfig()
        {
            System.Xml.XmlDocument xmlDoc = null;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // The decoder fills xmlDoc through ref before Save writes it out.
                new RegTable.Model.EncoderApi().AESDecrypt(PSWD_TOOL_DECRYPT_FILENAME, memoryStream, ref xmlDoc, RegTable.Model.EncoderApi.IVOption.IVOptionNoPadding);
                xmlDoc.Save(PSWD_TOOL_ENCRYPT_FILENAME);
            }
        }

        private const string PSWD_TOOL_ENCRYPT_FILENAME = "appconfig.xml";
        private const string PSWD_TOOL_DECRYPT_FILENAME = "appconfig.set";

        #endregion


        /// <summary>
        /// Clearing the field marks the init window as gone, so CloseAll skips closing it.
        /// </summary>
        public void DeviceInitWindowCancel(object sender, EventArgs e)
        {
            _deviceInitView = null;
        }

        /*
         * Start AP-->bootup
               objtype:3 ,str:null                      , int:0             --> indentify i2c sensor
               objtype:1 ,str:eusb2;pgrm;aburst;spi;i2c , int:0             --> sensor indentify ok, updata runmode button
               objtype:4 ,str:bootupfail                , int:bootup val[0]
               objtype:5 ,str:lazymanfirmver            , int:bootup val[1]--> set titlename for bootup firmware
         * page-->etc
               objtype:1 ,str:operation mode string     , int:mod            --> re-display buttons
               default   , str:null                     , int:0              --> idle
         */
        private void viewmodel_message(int objtype, string type, int val)
        {
            // Objtype 1 and any unlisted code take the same path. Codes 3 and 4 show error boxes,
            // and code 5 sets the title.
            switch (objtype)
            {
                case 1:
                default:
                    // type is a comma-separated list of button identifiers. "eusb2,spi" makes the
                    // first button whose identstr equals "eusb2" or "spi", ignoring case, visible.
                    // Buttons not named keep their current visibility.
                    if (type!=null)
                    {
                         string[] searchseq = type.Split(',');
                         for (int ii = 0; ii < searchseq.Length; ii++)
                         {
                             for (int pp = 0; pp < Buttonlist.Count; pp++)
                             {
                                 if (Buttonlist[pp].identstr.ToLower() == searchseq[ii].ToLower())
                                 {
                                      Buttonlist[pp].visibility = System.Windows.Visibility.Visible;
                                      break;
                                 }
                             }
                         }
                   }
                   else
                   {
                        // A null type hides every mode button and switches to the idle page.
                        for (int ii = 0; ii < Buttonlist.Count; ii++)
                        {
                            Buttonlist[ii].visibility = System.Windows.Visibility.Collapsed;
                        }
                        SetPageses("idle");
                   }
                   Buttonlist = Buttonlist; //Refresh with updated button content
                   TitleName = PageShare.titlename; // This statement is needed 
                   break;
                case 3:
                  System.Windows.MessageBox.Show("Indentify Sensor failed, check AP config or ISP status!!");
                  break;
                case 4:
                  string message = "";
                  // Bits 0x40 and 0x80 of val flag checksum and PID errors. For val 0xC3 the box
                  // reads "Firmware bootup fail,checksum error,pid errorvalue = C3!!".
                  if ((val & 0x40) != 0)
                           message += ",checksum error";
                  if ((val & 0x80) != 0)
                           message += ",pid error";
                  message += "value = "+val.ToString("X2");
                  System.Windows.MessageBox.Show("Firmware bootup fail" + message + "!!");
                  break;
                case 5:
                  // For code 5, the type string becomes the window title.
                  TitleName = type;
                  break;
            }

        }

        /// <summary>
        /// Shuts down in this order: the init window, then the sub-windows and current page, then
        /// the four device connections by name. The button list is dropped without a change
        /// notification.
        /// </summary>
        public void CloseAll() //All closed function to this
        {
            if (_deviceInitView != null)
                _deviceInitView.Close();

            Close_SubWindow_ViewModel();
            PageShare.CloseDevice("fx3");
            PageShare.CloseDevice("qspi");
            PageShare.CloseDevice("fx3feed");
            PageShare.CloseDevice("hidi2c");
            _Buttonlist = null;
        }

        /*
         * Try to close all subwindows
         * Clean subwindow viewmodel reference
        */
        public void Close_SubWindow_ViewModel()
        {
            // Each reference is closed and then cleared. The log, flash and register windows'
            // Closing handlers also clear theirs, so the null checks stop a window from being
            // closed twice.
            if (_pageinterface != null)
            {
                _pageinterface.Close(); //Close subwindow in pagexxxx
                _pageinterface = null;
            }
            if (_flash != null)
            {
                _flash.Close();
                _flash = null;
            }

            if (_regwin != null)
            {
                _regwin.Close();
                _regwin = null;
            }

            if (_messageWindow != null)
            {
                _messageWindow.Close();
                _messageWindow = null;
            }
        }

        /*
         * Switch settings: 
         * open port for multithread for specific driver
         * ui for subwindow buttons
         * content frame ui
        */
        /*                 databgcolor     test       runfunc
                        (control layer1       (control layer2    button/totol)
                        flash  logmsg datalog  flash eusb xx spi i2c  rundet runfft  pause/bus/prev/next)
        */
        public void SetPageses(string name)
        {
            // DateTime ticks are 100 ns, so 6,000,000 ticks is 0.6 s. A call within 0.6 s of the
            // last completed switch returns before touching anything.
            long curtick = DateTime.Now.Ticks;
            Common.UIlayerDef uidef = new Common.UIlayerDef();

            // The layout record is built before the debounce check, so a skipped call simply
            // discards it.
            uidef.logname = name.ToLower();

            if (curtick < pretick + 6000000) return;
            // remove other window
            Close_SubWindow_ViewModel();
            // The old page and its sub-windows are closed, and the frame cleared, before the port
            // is reopened.
            ContentFrame = null;

            // Every mode except "idle" reopens the port at the current sensor size, passing the
            // lowercased mode name.
            if (name != "idle")
            {
                PageShare.OpenPort((int)PageShare._sensor_hsize, (int)PageShare._sensor_vsize, name.ToLower());
            } 
            PageShare.setNewLock(); // reset schedule/rotate finger

            // Both WOI tabs are off by default; only the two WOI JPEG modes turn them back on.
            PageShare.cp_Tab_woi_enable[0] = false;
            PageShare.cp_Tab_woi_enable[1] = false;
            // Most modes set PageShare._ascfilename, the script the page uses for the mode. ppg,
            // faceid, hwtest, thermal+detection, classify and addml leave it as the previous mode
            // set it.
            switch (name.ToLower())
            {
                case "ppg":
                    ContentFrame = new View.PagePPG(PageShare, uidef);
                    break;
                case "faceid":
                    ContentFrame = new View.PageFaceID(PageShare);
                    break;
                case "hwtest":
                    uidef.f1_visibility = System.Windows.Visibility.Visible;
                    uidef.f5_visibility = System.Windows.Visibility.Visible;
                    uidef.f3_str = "Reseting";
                    uidef.f4_str = "Running";
                    ContentFrame = new PageHWtest(PageShare, uidef);
                    break;
                case "thermal+detection":
                    ContentFrame = new PageDetectionThermal(PageShare);
                    break;
                case "classify":
                    ContentFrame = new PageClassify(PageShare);
                    break;
                case "ispfeed":
                    PageShare._ascfilename = "1_Enter_FeedImage.asc";
                    uidef.f1_visibility = System.Windows.Visibility.Visible;
                    // Feed mode needs a valid fx3feed driver. If it is not valid, a message is
                    // shown and ContentFrame stays null.
                    if (PageShare.CheckDriverValid("fx3feed") == 1)
                        ContentFrame = new PageSMotionDetection(PageShare, uidef);
                    else
                        System.Windows.MessageBox.Show("FeedFx3 device is Invalid !!");

                    break;
                case "tof":
                case "tof_continue":
                case "tof_objsize":
                    // The ToF variants share one page class and differ only in the script file and
                    // the feature row that is shown.
                    switch (name.ToLower())
                    {
                        case "tof":
                            uidef.f2_visibility = System.Windows.Visibility.Visible;
                            PageShare._ascfilename = "1_Enter_ToF.asc";
                            break;
                        case "tof_continue":
                            uidef.f2_visibility = System.Windows.Visibility.Visible;
                            PageShare._ascfilename = "1_Enter_Detection.asc";
                            break;
                        case "tof_objsize":
                            uidef.f3_visibility = System.Windows.Visibility.Visible;
                            PageShare._ascfilename = "1_Enter_ToF_ObjSize.asc";
                            break;
                    }
                    ContentFrame = new PageToF(PageShare, uidef);
                    break;
                case "addml":
                    ContentFrame = new PageADD_ML(PageShare, uidef);
                    break;
                case "facekeypoint":
                case "handkeypoint":
                    switch (name.ToLower())
                    {
                        case "facekeypoint":
                            PageShare._ascfilename = "1_Enter_FaceKeyPoint.asc";
                            // With a user-defined display 128 wide, the fx3 variant of the script
                            // is chosen.
                            if (PageShare.UserDefineDisplay)
                                if (PageShare.UserWidthInput == 128) PageShare._ascfilename = "1_Enter_FaceKeyPoint_fx3.asc";
                            break;
                        case "handkeypoint":
                            PageShare._ascfilename = "1_Enter_HandKeyPoint.asc";
                            if (PageShare.UserDefineDisplay)
                                if (PageShare.UserWidthInput == 128) PageShare._ascfilename = "1_Enter_HandKeyPoint_fx3.asc";
                            break;
                    }
                    ContentFrame = new PageKeyPoint(PageShare);
                    break;
                case "smotion+jpeg+detection":
                case "smotion+jpeg+detection+vga":
                case "smotion+jpeg+detection+woi":
                case "smotionwoi+jpeg+detection+woi":
                case "jpeg":
                case "jpeg+detection":
                case "smotion+jpeg":
                case "smotion+qvgajpeg":
                case "jpeg+single":
                case "qvgajpeg+single":
                    // All JPEG-related modes share one page. This inner switch only selects the
                    // script and which f4/f5 controls and labels are shown.
                    switch (name.ToLower())
                    {
                        case "smotion+jpeg+detection+woi":
                            PageShare.cp_Tab_woi_enable[0] = true;
                            PageShare._ascfilename = "1_Enter_S-motion+JPEG+Detection+WOI.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component2_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component3_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotionwoi+jpeg+detection+woi":
                            PageShare.cp_Tab_woi_enable[0] = true;
                            PageShare.cp_Tab_woi_enable[1] = true;
                            PageShare._ascfilename = "1_Enter_S-motionWOI+JPEG+Detection.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component2_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component3_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotion+jpeg+detection+vga":
                            PageShare._ascfilename = "1_Enter_S-motion+JPEG+Detection+FULL.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotion+jpeg+detection":
                            PageShare._ascfilename = "1_Enter_S-motion+JPEG+Detection.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component2_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component3_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "jpeg+detection":
                            PageShare._ascfilename = "1_Enter_JPEG+Detection.asc";
                            uidef.f4_component2_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component3_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "jpeg":
                            PageShare._ascfilename = "1_Enter_JPEG.asc";
                            uidef.f4_str = "Save JPEGs";
                            uidef.f4_component_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component2_visibility = System.Windows.Visibility.Visible;
                            uidef.f4_component3_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "jpeg+single":
                            PageShare._ascfilename = "1_Enter_JPEG(Single).asc";
                            uidef.f4_str = "Trigger JPEG";
                            uidef.f4_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotion+jpeg":
                            PageShare._ascfilename = "1_Enter_S-Motion+JPEG.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_str = "JPEG Mode";
                            uidef.f4_str = "Reset Mode";
                            uidef.f4_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "qvgajpeg+single":
                            PageShare._ascfilename = "1_Enter_QVGAJPEG(Single).asc";
                            uidef.f4_str = "Trigger JPEG";
                            uidef.f4_component_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotion+qvgajpeg":
                            PageShare._ascfilename = "1_Enter_QVGAS-Motion+JPEG.asc";
                            uidef.f5_visibility = System.Windows.Visibility.Visible;
                            uidef.f5_str = "JPEG Mode";
                            uidef.f4_str = "Reset Mode";
                            uidef.f4_component_visibility = System.Windows.Visibility.Visible;
                            break;

                        default:
                            break;
                    }
                    ContentFrame = new PageSMotion_Detection_JPEG(PageShare, uidef);
                    break;
                case "segmentation":
                    PageShare._ascfilename = "1_Enter_Segmentation.asc";
                    uidef.f1_visibility = System.Windows.Visibility.Visible;
                    ContentFrame = new PageSegmentation(PageShare, uidef);
                    break;
                case "hpd":
                    PageShare._ascfilename = "1_Enter_HPD.asc";
                    uidef.f1_visibility = System.Windows.Visibility.Visible;
                    uidef.f2_visibility = System.Windows.Visibility.Visible;
                    ContentFrame = new PageSMotionDetectionVertical(PageShare, uidef);
                    break;
                case "detection":
                case "smotion+detection":
                case "idle":
                case "skeleton":
                case "multisensor":
                case "detectionplus":
                case "skeletonplus":
                case "image":
                // Any unlisted name also lands here and gets the S-motion detection page. For such
                // a name the inner switch sets nothing, so the previous script name stays.
                // qqvga_skeletonplus is reached only through this default.
                default:
                    switch (name.ToLower())
                    {
                        case "idle":
                            PageShare._ascfilename = "idle";
                            break;
                        case "image":
                            PageShare._ascfilename = "1_Enter_Image.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "detection":
                            PageShare._ascfilename = "1_Enter_Detection.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "smotion+detection":
                            PageShare._ascfilename = "1_Enter_S-motion+Detection.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            uidef.f2_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "skeleton":
                            PageShare._ascfilename = "1_Enter_Skeleton.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "multisensor":
                            PageShare._ascfilename = "1_Enter_MultiSensor.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "detectionplus":
                            PageShare._ascfilename = "1_Enter_Detection_Plus.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            uidef.f2_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "skeletonplus":
                            PageShare._ascfilename = "1_Enter_Skeleton_Plus.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                        case "qqvga_skeletonplus":
                            PageShare._ascfilename = "1_Enter_QQVGA_Skeleton_Plus.asc";
                            uidef.f1_visibility = System.Windows.Visibility.Visible;
                            break;
                    }

                    ContentFrame = new PageSMotionDetection(PageShare, uidef);
                    break;
            }

            // For master special, if switch modes, sensor should be reset
            PageShare.cp_Tab_woi_enable = PageShare.cp_Tab_woi_enable;

            // The cast requires every page created above to implement PageInterface. A null frame,
            // as with an invalid feed device, gives a null reference.
            _pageinterface = (Utilities.PageInterface)ContentFrame;
            // The debounce window is measured from the end of a completed switch.
            pretick = curtick;
        }
        
        /// <summary>
        /// Single-instance window: the first call creates and shows it, and later calls only bring
        /// it to the front until its Closing handler clears the field. A failure during creation
        /// leaves the field null, so the next call tries again.
        /// </summary>
        public void LogWindow()
        {
            if (_messageWindow == null)
            {
                try
                {
                    _messageWindow = new View.MessageWindow(this);
                    _messageWindow.Closing += new CancelEventHandler(MessageWindowCancel);
                    _messageWindow.Show();
                }
                catch
                {
                    _messageWindow = null;
                }
            }
            else
            {
                _messageWindow.Activate();
            }
        }

        /// <summary>
        /// Uses the same single-instance pattern as LogWindow for the test window.
        /// </summary>
        public void TestWinodw()
        {
            if (_testView == null)
            {
                try
                {
                    _testView = new View.TestView(this);
                    _testView.Closing += new CancelEventHandler(TestWindowCancel);
                    _testView.Show();
                }
                catch
                {
                    _testView = null;
                }
            }
            else
            {
                _testView.Activate();
            }
        }
        public void TestWindowCancel(object sender, EventArgs e)
        {
            _testView = null;
        }

        public void MessageWindowCancel(object sender, EventArgs e)
        {
            _messageWindow = null;
        }

        public void FlashWindow()
        {
            int interface_type = 0;

            // The current interface decides which speed is passed: interface type 1 uses the SPI
            // speed, and any other value uses the I2C speed.
            interface_type = PageShare.GetCurrentInterface();

            if (_flash == null)
            {
                try
                {
                    int speed = (int)PageShare.I2CSpeed;
                    if (interface_type == 1)
                        speed = (int)PageShare.SpiSpeed;

                    // The slave id and the HID VID/PID come from the misc config. pageVm is passed
                    // by reference, so the writer may replace it.
                    _flash = new FlashWriter.FlashWindow(0x7685u, interface_type, PageShare._configparser._miscsetting.slaveid, speed, 
                        PageShare._configparser._miscsetting._hidi2c_vid, PageShare._configparser._miscsetting._hidi2c_pid, ref pageVm);
                   _flash.Closing += new CancelEventHandler(FlashWindowCancel);
                   // ShowDialog is modal and returns only after the window closes, by which time
                   // FlashWindowCancel has reset _flash.
                   _flash.ShowDialog();
                }
                catch
                {
                    _flash = null;
                }
            }
            else
            {
                _flash.Activate();
            }
        }
        private void FlashWindowCancel(object sender, EventArgs e)
        {
            _flash = null;
        }

        /// <summary>
        /// Passed to the register table as before and after callbacks, so device reads hold
        /// PageShare's shared lock. AfterFromDevice has to follow each BeforeFromDevice, or the
        /// lock stays held.
        /// </summary>
        private void BeforeFromDevice()
        {
            Trace.TraceInformation("Before update from device.");
            PageShare.ShareGetLock();
        }

        private void AfterFromDevice()
        {
            Trace.TraceInformation("After update from device.");
            PageShare.ShareReleaseLock();
        }

        public void RegTableWindow()
        {
            string excelpath = Directory.GetCurrentDirectory() + "\\EXCEL\\";
            if (_regwin == null)
            {
                // The device name given to the register table depends on the config's _is_tp3
                // flag: 1 selects "PUP337", and any other value selects "PRP264".
                if (PageShare._configparser._is_tp3 == 1)
                    _regwin = new SimpleDemo.RegTB(PageShare, () => { BeforeFromDevice(); }, () => { AfterFromDevice(); }, "PUP337");
                else
                    _regwin = new SimpleDemo.RegTB(PageShare, () => { BeforeFromDevice(); }, () => { AfterFromDevice(); }, "PRP264");
                _regwin.Closing += new CancelEventHandler(RegWindowCancel);
                _regwin.Show();
            }
            else
            {
                _regwin.Activate();
            }
        }

        private void RegWindowCancel(object sender, EventArgs e)
        {
            _regwin = null;
        }

        /// <summary>
        /// The current page seen through its PageInterface, kept so it can be closed before another
        /// page replaces it.
        /// </summary>
        private Utilities.PageInterface _pageinterface;
        private System.Windows.Controls.Page _contentFrame;
        public System.Windows.Controls.Page ContentFrame
        {
            get { return this._contentFrame; }
            set { this.RaisePropertyChanged(ref this._contentFrame, value); }
        }

        private View.MessageWindow _messageWindow;
        private FlashWriter.FlashWindow _flash;
        private FlashWriter.ViewModels.PageFlashViewModel pageVm;
        private SimpleDemo.RegTB _regwin;
        private View.TestView _testView;

        /// <summary>
        /// Stored in PageShare.titlename, so pages that set that field change the title.
        /// viewmodel_message reassigns it to raise the change notification.
        /// </summary>
        public string TitleName
        {
            get { return PageShare.titlename; }
            set { this.RaisePropertyChanged(ref PageShare.titlename, value); }
        }

        private List<Utilities.ButtonProps> _Buttonlist;
        /// <summary>
        /// Mode buttons in config order. Reassigning the same list is how the code refreshes
        /// bindings after changing items.
        /// </summary>
        public List<Utilities.ButtonProps> Buttonlist
        {
            get { return this._Buttonlist; }
            set { this.RaisePropertyChanged(ref this._Buttonlist, value); }
        }

        private View.DeviceInitView _deviceInitView;
    }
}

namespace Verification.Utilities
{
    /// <summary>
    /// One mode button: identstr is matched against the identifiers in viewmodel_message, name is
    /// the label, and visibility starts Collapsed.
    /// </summary>
    public class ButtonProps : BaseViewModel
    {
        private string _identstr;
        private string _name;
        private System.Windows.Visibility _visibility;
       
        public ButtonProps(string _identstr, string _name)
        {
            this.identstr = _identstr;
            this.name = _name;
            this.visibility = Visibility.Collapsed;
        }

        public string identstr
        {
            get { return _identstr; }
            set { this.RaisePropertyChanged(ref _identstr, value); }
        }

        public string name
        {
            get { return _name; }
            set { this.RaisePropertyChanged(ref _name, value); }
        }

        public System.Windows.Visibility visibility
        {
            get { return _visibility; }
            set { this.RaisePropertyChanged(ref _visibility, value); }
        }
    }
}
