/*
 * Acts as the view model behind the verification page. It wraps one Iodriver instance and exposes
 * the driver's register, sensor, image, GPIO and HID calls to bound commands and to other callers
 * through the Share* methods. The constructor reads ConfigParser settings to preset the menu
 * selections, the image type and which sub-functions are visible. It also hands the test-script
 * API delegates that route register reads and writes through the same driver. PowerOnFlow toggles
 * between powering on and off; on power-on it reads the firmware version and part ID, then either
 * opens a ROM update window or calls OpenPortAfterROM, which matches the sensor ID read from the
 * device against the configured sensor list. Register sequences take the driver's monitor lock,
 * select a bank and release the lock when done, and results reach the view through the
 * _viewmodel_message_handler event keyed by an integer kind.
 */
using CommunityToolkit.Mvvm;
using lanberen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using TheRFramework.Utilities;
using Verification.Model;
using Verification.Common;
using Verification.Model.TestScript;
using Verification.View;
using Verification.Message;
using CommunityToolkit.Mvvm.Messaging;


namespace Verification.ViewModels
{
    /// <summary>
    /// Property setters in this class do not assign their backing fields themselves; each passes
    /// the field by ref to BaseViewModel's RaisePropertyChanged together with the new value.
    /// </summary>
    public class PageViewModels : BaseViewModel
    {
        #region Variables
        //Share input.output calls
        Verification.Model.Iodriver iodriver;
        //Init parser
        public Verification.Common.ConfigParser _configparser;
        //Load Asc file
        Verification.Model.AscReader _ascreader;
        public DeviceWrapperLib.DeviceWrapper dev;
        /// <summary>
        /// The two values FuncDisplay switches between: PowerOnFlow runs its power-on branch only
        /// while FuncDisplay equals MCUFuncOn, and runs the power-off branch for any other value.
        /// </summary>
        private const string MCUFuncDisplayOn = "MCUFuncOn";
        private const string MCUMCUFuncDisplayOFF = "MCUFuncOFF";
        /// <summary>
        /// Non-null only while a ROM update window is open; PowerOnFlow's power-off branch and
        /// vm_message case 31 close the window and set this back to null.
        /// </summary>
        private ROMUpdateView romUpdateView = null;
        /// <summary>
        /// Replaced each time an UpdatePrivilegeMessage arrives through the messenger registration
        /// made in the constructor.
        /// </summary>
        public Privilege privilege = default;

        //Image Information
        public uint _sensor_hsize = 0;
        public uint _sensor_vsize = 0;
        /// <summary>
        /// Index into _configparser._sensorInfo of the sensor matched by OpenPortAfterROM, or -1
        /// when none matched. OpenPort indexes the list with it directly, so a match must exist
        /// before OpenPort is called.
        /// </summary>
        private int _sensor_config_id = -1;

        /// <summary>
        /// Indices into _imagetype_show. set_image_information checks yuv422 first, then bayer, and
        /// treats every other state as Y-only.
        /// </summary>
        private const int _ImageTypeShow_yonly = 2;
        private const int _ImageTypeShow_yuv422 = 0;
        private const int _ImageTypeShow_bayer = 1;

        //Title name
        public string titlename = "TP3";
        public string backuptitle = "TP3";

        /// <summary>
        /// Cleared by StopDriverRun.
        /// </summary>
        public string _ascfilename = "";
        //Setting
        private bool _is_sensor_addr_8bit = true;
        private bool[] _imagetype_show = new bool[3];
        /// <summary>
        /// One Visibility per sub-function, indexed by the _SUBFUNCTION_OPTION_ constants below.
        /// All start collapsed, and the constructor makes visible only the ones enabled in config.
        /// </summary>
        private Visibility[] _subfunction_option = new Visibility[4] { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed };
        private const int _SUBFUNCTION_OPTION_messagebox = 0;
        private const int _SUBFUNCTION_OPTION_flash = 1;
        private const int _SUBFUNCTION_OPTION_regtable = 2;
        private const int _SUBFUNCTION_OPTION_test = 3;

        /// <summary>
        /// Only indices 0 and 1 have named constants; index 2 starts visible and no code here
        /// changes it.
        /// </summary>
        private Visibility[] _menu_option = new Visibility[3] { Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible };
        /// <summary>
        /// Six flags in three pairs, indexed by the _menu_select_ constants: i2c/spi,
        /// polling/interrupt and dvp/mipi output. menu_select keeps each pair exclusive. The
        /// defaults select i2c and dvp output, with neither polling nor interrupt set.
        /// </summary>
        private bool[] _menu_select = new bool[6] { true, false, false, false, true, false };
        private const int _MENU_OPTION_interface = 0;
        private const int _MENU_OPTION_devpolling = 1;
        public const int _menu_select_i2c = 0;
        public const int _menu_select_spi = 1;
        public const int _menu_select_polling = 2;
        public const int _menu_select_interrupt = 3;
        public const int _menu_select_dvpoutput = 4;
        public const int _menu_select_mipioutput = 5;


        //Register Operation
        private uint _register_addr = 0;
        private uint _register_data = 0;
        private uint _register_bank = 0;
        //Sensor Operation
        private uint _register_sensor_bank = 0;
        private uint _register_sensor_addr = 0;
        private uint _register_sensor_data = 0;
        //Sensor2 Operation
        private uint _register_sensor2_slaveid = 0x80;
        private uint _register_sensor2_bank = 0;
        private uint _register_sensor2_addr = 0;
        private uint _register_sensor2_data = 0;
        //Interface Speed
        private uint _i2cspeed = 400;
        private uint _spispeed = 10;

        //Thickness
        private double _thickness = 2;
        //Persentage
        private double _imagescalingresult = 1;
        private string _originalsize = "";
        private string _modifysize = "";
        //User Defined setting
        private bool _userdefinedisaply = false;
        private int _userwidthoutput = 320;
        private int _userheightoutput = 240;
        private int _userwidthinput = 320;
        private int _userheightinput = 240;

        //Function Display
        private string _FuncDisplay = MCUFuncDisplayOn;
        /// <summary>
        /// Kept as opposites by the FuncDisplayEn setter.
        /// </summary>
        private bool _FuncDisplayEn = false;
        private bool _FuncDisplayNotEn = true;

        //WOI
        private bool[] _cp_tab_woi_enable = new bool[2];
        /// <summary>
        /// Change_WOI writes elements 0 and 1 for the isp target and elements 2 and 3 for the
        /// sensor target, each split into a low and a high byte.
        /// </summary>
        private uint[] _cp_tab_woi_value = new uint[4];

        #endregion


        #region Funtions Call

        #endregion
        /// <summary>
        /// Callbacks to the view carry an integer kind, an optional string and an integer; this
        /// class raises kinds 1, 3, 4 and 5. The event is invoked without a null check, so the view
        /// must subscribe before PowerOnFlow, OpenPortAfterROM or DisplayCurrentNotifyMethod run.
        /// </summary>
        public delegate void _message_handler(int objtype, string type, int val);
        public event _message_handler _viewmodel_message_handler;

        public Command DevicePowerOn { get; set; }
        /// <summary>
        /// ImageScaling has no setter, so it can only be assigned here in the constructor.
        /// </summary>
        public CommandParam<string> ImageScaling { get; }
        public CommandParam<string> RegisterOP { get; set; }
        public CommandParam<string> RegisterSensorOP { get; set; }
        public CommandParam<string> RegisterSensor2OP { get; set; }
        public CommandParam<string> MENUSelect { get; set; }
        public CommandParam<string> ChangeInterFaceSpeed { get; set; }
        public CommandParam<string> ChangeWOI { get; set; }

        /// <summary>
        /// Order matters here. iodriver must exist before API.Init hands out delegates that call it
        /// and before SetDevPIDVID. ConfigParser must be loaded before any menu, image-type or
        /// visibility flags are applied from it.
        /// </summary>
        public PageViewModels()
        {
            //Button operation for command binding type

            DevicePowerOn = new Command(PowerOnFlow);
            MENUSelect = new CommandParam<string>(menu_select);
            RegisterOP = new CommandParam<string>(Register_Operation);
            RegisterSensorOP = new CommandParam<string>(Register_Sensor_Operation);
            RegisterSensor2OP = new CommandParam<string>(Register_Sensor2_Operation);
            ImageScaling = new CommandParam<string>(SetScaling);

            iodriver = new Iodriver();
            // Wraps Register_Read as a byte-to-byte function for the test-script API. Unlike
            // ShareRegisterRead, the driver's return code is not checked, and the value is cut to
            // its low byte.
            Func<byte, byte> share_register_read = delegate (byte address)
            {
                uint result = 0;
                iodriver.Register_Read(address, ref result);
                return (byte)result;
            };
            Action<byte, byte> share_register_write = delegate (byte address, byte data)
            {
                iodriver.Register_Write(address, data);
            };
            // The script API locks with getMonitorlock(0), while ShareGetLock passes 1; both
            // release through releaseMonitorLock.
            Action share_getlcok = delegate ()
            {
                iodriver.getMonitorlock(0);
            };
            Action share_releaselock = delegate ()
            {
                iodriver.releaseMonitorLock();
            };
            Verification.Model.TestScript.API.Init(share_register_read, share_register_write, share_getlcok, share_releaselock);
            _configparser = new ConfigParser();
            titlename = _configparser.titlename;
            iodriver.SetDevPIDVID(_configparser._miscsetting._hidi2c_vid, _configparser._miscsetting._hidi2c_pid);
            // menu_select is applied twice: the configured interface string sets the i2c/spi pair
            // and the polling string sets the polling/interrupt pair. A string matching no case
            // leaves the defaults in place.
            menu_select(_configparser._miscsetting.devinterface);
            menu_select(_configparser._miscsetting.devpolling);
            UserDefineDisplay = _configparser._miscsetting._usersetting_enable;
            UserWidthOutput = _configparser._miscsetting._usersetting_output_width;
            UserHeightOutput = _configparser._miscsetting._usersetting_output_height;
            UserWidthInput = _configparser._miscsetting._usersetting_input_width;
            UserHeightInput = _configparser._miscsetting._usersetting_input_height;
            // Exactly one image-type flag is set here, and the array starts all false. Any value
            // other than y_only or yuv422 selects bayer; for example, "YUV422" lowercases to
            // yuv422 and sets index 0.
            if (_configparser._miscsetting.displayinterpret.ToLower() == "y_only")
                ImageTypeShow[_ImageTypeShow_yonly] = true;
            else if (_configparser._miscsetting.displayinterpret.ToLower() == "yuv422")
                ImageTypeShow[_ImageTypeShow_yuv422] = true;
            else
                ImageTypeShow[_ImageTypeShow_bayer] = true;


            // Only the value "y" (in any case) shows an optional menu or sub-function; any other
            // config value keeps it collapsed.
            if (_configparser._miscsetting._menu_interfaceshow.ToLower() == "y")
                MENU_OPTION[_MENU_OPTION_interface] = Visibility.Visible;
            if (_configparser._miscsetting._menu_devpollingshow.ToLower() == "y")
                MENU_OPTION[_MENU_OPTION_devpolling] = Visibility.Visible;
            // Reassigning the same array runs the property setter, which is how element changes
            // made above are passed to RaisePropertyChanged. The same pattern is used for
            // SUBFUNCTION_OPTION, ImageTypeShow and MENU_SELECT.
            MENU_OPTION = MENU_OPTION;

            if (_configparser._miscsetting._func_messagebox.ToLower() == "y")
                SUBFUNCTION_OPTION[_SUBFUNCTION_OPTION_messagebox] = Visibility.Visible;
            if (_configparser._miscsetting._func_flashwindow.ToLower() == "y")
                SUBFUNCTION_OPTION[_SUBFUNCTION_OPTION_flash] = Visibility.Visible;
            if (_configparser._miscsetting._func_regtable.ToLower() == "y")
                SUBFUNCTION_OPTION[_SUBFUNCTION_OPTION_regtable] = Visibility.Visible;
            // The test sub-function is collapsed regardless of config.
            SUBFUNCTION_OPTION[_SUBFUNCTION_OPTION_test] = Visibility.Collapsed;
            SUBFUNCTION_OPTION = SUBFUNCTION_OPTION;

            _ascreader = new AscReader();
            ChangeInterFaceSpeed = new CommandParam<string>(Change_Interface_Speed);
            ChangeWOI = new CommandParam<string>(Change_WOI);
            // The handler is registered before the request is sent, so an UpdatePrivilegeMessage
            // sent back while Send runs still updates privilege. WeakReferenceMessenger keeps only
            // a weak reference to this recipient.
            WeakReferenceMessenger.Default.Register<UpdatePrivilegeMessage>(this, (r, m) =>
            {
                privilege = m.Value;
            });
            //load privilege
            WeakReferenceMessenger.Default.Send(new RequestUpdatePrivilegeMessage(0));



        }


        /****************************************************
                            HIGH LEVEL FUNCTION CALL                   
         *      
         *      
         ****************************************************/
        public int OpenDevice(string type, int width, int height, int bpp)
        {
            int res = -1;
            uint _ioport = (uint)GetCurrentInterface();
            uint _i2c_slave_id = _configparser._miscsetting.slaveid;
            res = iodriver.DeviceOpen(type, width, height, bpp, _ioport, _i2c_slave_id);

            return res;

        }
        public int ResetTG()
        {
            // Acts only when a CX3 is connected: it calls _run_CX3_GPIOConfig with last argument
            // 0, then with 1, waiting 20 ms after each call. It returns 0 either way.
            if (iodriver._is_CX3_Connected() == 1)
            {
                iodriver._run_CX3_GPIOConfig(20, 0, 0);
                System.Threading.Thread.Sleep(20);
                iodriver._run_CX3_GPIOConfig(20, 0, 1);
                System.Threading.Thread.Sleep(20);
            }
            return 0;
        }

        public uint CX3_MIPIConfig()
        {
            // Returns 0 whatever the driver call does.
            iodriver._run_CX3_MIPIConfig();
            return 0;
        }

        public int CheckifCX3_Connected()
        {
            if (iodriver._is_CX3_Connected() == 1) return 1;
            return 0;
        }
        public void setNewLock()
        {
            iodriver.set_new_lock();
        }
        public void CloseDevice(string type)
        {
            iodriver.DeviceClose(type);
        }
        public int CheckDriverValid(string type)
        {
            return iodriver.IsDriverValid(type);
        }
        /// <summary>
        /// qspi is checked last, so it wins when both drivers report valid. When neither is valid
        /// the result is still "fx3".
        /// </summary>
        public string GetCurrentValidDriver()
        {
            string ret = "fx3";


            if (iodriver.IsDriverValid("fx3") == 1)
                ret = "fx3";
            if (iodriver.IsDriverValid("qspi") == 1)
                ret = "qspi";
            return ret;
        }
        /// <summary>
        /// Combines register 0x00 as the low byte with register 0x01 as the high byte: 0x45 and
        /// 0x76 give 0x7645, which also sets _is_tp3 to 1. Another ID leaves _is_tp3 as it was
        /// rather than clearing it. Two failed reads give 238 + (238 &lt;&lt; 8) = 0xEEEE. Callers
        /// hold the lock around this call, as PowerOnFlow does.
        /// </summary>
        public uint GetDevicePartID()
        {
            uint _ret = 0;
            uint reg1 = 0;
            uint reg2 = 0;
            reg1 = ShareRegisterRead(0x00);
            reg2 = ShareRegisterRead(0x01);
            _ret = reg1 + (reg2 << 8);
            if (_ret == 0x7645)
                _configparser._is_tp3 = 1;
            return _ret;
        }
        public void OpenPortAfterROM()
        {
            uint id = 0;
            uint mode = 0;
            ShareGetLock();
            // Register 0x03 is read under the lock. If either bit 7 or bit 6 is set (mask 0xC0),
            // the mode value is reported to the view as kind 4 and no sensor probe follows.
            mode = ShareRegisterRead(0x03);
            if ((mode & 0xC0) != 0)
            {
                // On this branch the lock taken above is released before the handler call.
                ShareReleaseLock();
                _viewmodel_message_handler(4, null, (int)mode);
            }
            else
            {
                // When the HID-I2C driver is active, bit 6 of register 0x7D on bank 0 is set
                // before the sensor ID is read.
                if (iodriver.IsDriverValid("hidi2c") == 1)
                    _HIDinterface_for_AP();
                // The ID read from register 0x75 is compared against each configured sensorid in
                // list order, and the loop stops at the first match.
                id = ShareRegisterRead(0x75);
                _sensor_config_id = -1;
                for (int a = 0; a < _configparser._sensorInfo.Count(); a++)
                {
                    if (_configparser._sensorInfo[a].sensorid == id)
                    {
                        _sensor_config_id = a;
                        break;
                    }
                }
                ShareReleaseLock();
                // _sensor_config_id starts at -1 and is only set on a match. It is set back to -1
                // before each probe, so a match from an earlier power-on does not stay in effect
                // when a later probe finds nothing.
                if (_sensor_config_id == -1)
                {
                    // Kind 3 with value 0 tells the view that no configured sensor matched the ID.
                    _viewmodel_message_handler(3, null, 0);
                }
                else // OK  
                {
                    // The chosen image type is pushed into the driver before the sensor's sizes
                    // and address width are copied. A sensoraddressbytes of 2 means 16-bit
                    // addressing; any other value is treated as 8-bit. Kind 1 then carries the
                    // sensor's mode string with value 1.
                    set_image_information();
                    if (_configparser._sensorInfo[_sensor_config_id].sensoraddressbytes == 2)
                        IsSensorAddr8Bit = false;
                    else
                        IsSensorAddr8Bit = true;
                    _sensor_hsize = (uint)_configparser._sensorInfo[_sensor_config_id].sensorwidth;
                    _sensor_vsize = (uint)_configparser._sensorInfo[_sensor_config_id].sensorheight;
                    iodriver._addr_bits = _configparser._sensorInfo[_sensor_config_id].sensoraddressbytes;
                    _viewmodel_message_handler(1, (_configparser._sensorInfo[_sensor_config_id].sensormode), 1);
                }
            }
        }
        /// <summary>
        /// Read-modify-write on register 0x7D: the other bits are kept and 0x40 is ORed in. It
        /// switches to bank 0 and neither switches back nor takes the lock itself; OpenPortAfterROM
        /// calls it while holding the lock.
        /// </summary>
        private void _HIDinterface_for_AP()

        {
            uint d = 0;
            iodriver.RegisterBankSwitch(0);
            iodriver.Register_Read(0x7D, ref d);
            iodriver.Register_Write(0x7D, d | 0x40); //switch here

        }
        /// <summary>
        /// Acts as a toggle keyed on FuncDisplay. In the MCUFuncOn state it powers on and moves to
        /// MCUFuncOFF. Otherwise it reports kind 1 with value 0, closes any ROM window and returns
        /// to MCUFuncOn. The power-on branch does nothing while the driver is not open.
        /// </summary>
        public void PowerOnFlow()
        {
            bool FileExist = false;
            byte _fw_main = 0;
            byte _fw_sub = 0;



            if (FuncDisplay == MCUFuncDisplayOn)
            {

                if (iodriver._IsOpened != 0)
                {
                    if (iodriver.IsDriverValid("hidi2c") != 1)
                    {
                        // Without HID-I2C, the asc file under Asc\ must exist relative to the
                        // working directory. If it is missing, the user is told and FuncDisplay
                        // stays unchanged, so the next call tries power-on again.
                        if (System.IO.File.Exists(@"Asc\0_CpuOn.asc") == false)
                        {
                            MessageBox.Show("0_CpuOn.asc missing!!");
                            return;
                        }
                        List<string>[] list = _ascreader.LoadString(@"Asc\0_CpuOn.asc", ref FileExist);
                        // The asc setting is loaded under the lock. Then the speed matching the
                        // current i2c/spi selection is applied outside the lock.
                        ShareGetLock();
                        iodriver.LoadAscSetting(list);
                        ShareReleaseLock();
                        int inter_c = GetCurrentInterface();
                        if (inter_c == _menu_select_i2c)
                            iodriver.Speed_i2c_change(I2CSpeed);
                        else if (inter_c == _menu_select_spi)
                            iodriver.Speed_spi_change(SpiSpeed);
                    }
                    else
                    {
                        // With HID-I2C, no asc file is loaded and the notify method is forced to
                        // polling.
                        menu_select("polling");
                    }
                    // Firmware version and part ID are read under one lock hold; GetDevicePartID
                    // may set _is_tp3, which is tested just below.
                    ShareGetLock();
                    string version = ShareGetFirmwareVersion(ref _fw_main, ref _fw_sub);
                    uint partidchk = GetDevicePartID();
                    ShareReleaseLock();
                    // Only the exact lowercase "y" appends the firmware version; a version of
                    // 03.07 gives the title followed by " ,FW current = [03.07] (" plus the
                    // driver's USB string and ")".
                    if (_configparser._miscsetting._need_append_FWversion == "y")
                        backuptitle = _configparser.titlename + " ,FW current = [" + version + "] (" + iodriver._usbstr + ")";
                    else
                        backuptitle = _configparser.titlename + " (" + iodriver._usbstr + ")";

                    if (_configparser._is_tp3 == 1)
                    {
                        // When _is_tp3 is set and the main and sub version registers read 255 and
                        // 0, the ROM update window opens instead of OpenPortAfterROM. The window
                        // later calls vm_message, whose case 31 finishes the open.
                        if (version == "255.00")
                        {
                            romUpdateView = new ROMUpdateView(this);
                            romUpdateView.Show();
                            romUpdateView._vm_message_handler += vm_message;
                        }
                        else
                            OpenPortAfterROM();

                    }
                    else
                    {
                        OpenPortAfterROM();
                    }

                    // The state flips to MCUFuncOFF even when no sensor matched or the ROM window
                    // opened, so the next call runs the power-off branch.
                    FuncDisplay = MCUMCUFuncDisplayOFF;
                    FuncDisplayEn = true;
                }
            }
            else
            {
                // Kind 1 with a null string and value 0 is sent on power-off.
                _viewmodel_message_handler(1, null, 0);
                if (romUpdateView != null)
                {
                    // newClose is called before Close, the same pair vm_message uses, and the
                    // field is cleared so a later power-off skips this block.
                    romUpdateView.newClose();
                    romUpdateView.Close();
                    romUpdateView = null;
                }
                FuncDisplay = MCUFuncDisplayOn;
            }
        }
        /// <summary>
        /// Passing false also runs PowerOnFlow. That powers off when the state is MCUFuncOFF, and
        /// attempts a power-on when the state is MCUFuncOn.
        /// </summary>
        public void enableMCUbutton(bool flag)
        {
            FuncDisplayEn = flag;
            if (flag == false)
            {
                PowerOnFlow();
            }
        }
        #region Image Information Operating
        public void vm_message(int type, byte[] val, string str)
        {

            // Only type 31 is handled, and val and str are not read. The method waits 1 s after
            // closing the ROM window before calling OpenPortAfterROM, and does nothing when no
            // window is open.
            switch (type)
            {
                case 31: //close romUI
                    {
                        if (romUpdateView != null)
                        {
                            romUpdateView.newClose();
                            romUpdateView.Close();
                            romUpdateView = null;
                            System.Threading.Thread.Sleep(1000);
                            OpenPortAfterROM();
                        }



                        break;
                    }

            }





        }

        /// <summary>
        /// Chooses the output size. A special entry of the matched sensor whose mode equals name
        /// (case-insensitive) overrides the arguments, and the user-defined output size overrides
        /// both. The loop does not break, so the last matching special entry wins.
        /// </summary>
        public void OpenPort(int width, int height, string name)
        {

            int i = 0;
            if (_configparser._sensorInfo[_sensor_config_id].sepcialInfos != null)
            {
                for (i = 0; i < _configparser._sensorInfo[_sensor_config_id].sepcialInfos.Count; i++)
                {
                    if (name.ToLower() == _configparser._sensorInfo[_sensor_config_id].sepcialInfos[i].mode.ToLower())
                    {
                        width = _configparser._sensorInfo[_sensor_config_id].sepcialInfos[i].specialwidth;
                        height = _configparser._sensorInfo[_sensor_config_id].sepcialInfos[i].specialheight;
                    }
                }
            }
            if (UserDefineDisplay == true)
            {
                width = UserWidthOutput;
                height = UserHeightOutput;
            }
            // _oribits is read before set_image_information may change _image_bits, so a change of
            // image type is noticed. _same becomes 1 if width, height or bytes per pixel differ
            // from the driver's, and it is always 1 while qspi is valid.
            int _oribits = iodriver._image_bits;
            set_image_information();
            int _same = 0;
            if (iodriver._width != width) _same = 1;
            if (iodriver._height != height) _same = 1;
            if (iodriver._image_bits != _oribits) _same = 1;
            if (iodriver.IsDriverValid("qspi") == 1) _same = 1;
            if (_same == 1)
            {
                // A reopen closes the current driver, waits 100 ms, opens with 8 * _image_bits
                // bits (16 for yuv422, 8 otherwise) and waits 300 ms. Under HID-I2C the device is
                // not reopened; only the driver's width and height are updated.
                string _driver = GetCurrentValidDriver();
                CloseDevice(_driver);
                System.Threading.Thread.Sleep(100);
                if (iodriver.IsDriverValid("hidi2c") != 1)
                {
                    OpenDevice(_driver, width, height, 8 * iodriver._image_bits);
                    System.Threading.Thread.Sleep(300);
                }
                else
                {
                    iodriver._width = width;
                    iodriver._height = height;
                }
            }

        }
        #endregion
        #region Register Calling
        /// <summary>
        /// Neither this method nor the other Share* register calls take the lock; callers wrap them
        /// in ShareGetLock and ShareReleaseLock.
        /// </summary>
        public int ShareRegisterWrite(byte addr, byte val)
        {
            int ret = 1;
            ret = iodriver.Register_Write(addr, val);
            return ret;
        }

        public uint ShareRegisterRead(byte addr)
        {
            uint val = 0;
            int chk = 0;
            chk = iodriver.Register_Read(addr, ref val);
            // Any nonzero driver code makes the result 238 (0xEE), whatever the driver wrote into
            // val.
            if (chk != 0)
                val = 238;

            return val;
        }
        public int ShareRegisterBrustWrite(byte[] data, uint address, uint len)
        {
            int ret = 1;
            ret = iodriver.Register_BurstWrite(data, address, len);
            return ret;
        }

        public int ShareRegisterBrustRead(uint[] data, uint address, uint len)
        {
            int ret = 0;
            ret = iodriver.Register_BurstRead(ref data, address, len);

            // Any nonzero driver code becomes -1, and 0 passes through.
            if (ret != 0)
                return -1;
            else
                return ret;
        }
        /// <summary>
        /// Each ShareGetLock needs a matching ShareReleaseLock on every path, including early exits
        /// such as the 0xC0 branch in OpenPortAfterROM.
        /// </summary>
        public void ShareGetLock()
        {
            iodriver.getMonitorlock(1);
        }
        public void ShareReleaseLock()
        {
            iodriver.releaseMonitorLock();
        }
        public void ShareRegisterBankSwitch(byte bank)
        {
            iodriver.RegisterBankSwitch(bank);
        }
        #endregion
        #region Image
        public int ShareReadImage(byte[] data, uint len)
        {
            int ret = 0;
            ret = iodriver.Register_ReadImage(data, len);
            return ret;
        }
        #endregion
        #region GPIO
        /// <summary>
        /// highlow receives the level from the driver; the return value is the driver's status
        /// code.
        /// </summary>
        public int ShareReadHostInterruptGPIO(ref byte highlow)
        {
            int chk = 0;
            chk = iodriver.Read_FX3_Interrupt(ref highlow);
            return chk;
        }
        #endregion
        #region SensorCalling

        //Vendor command and bulk out
        public bool FeedSendVendorCommand(lanberen.SVendorRequestParameters_cs sVendorRequestParameters_Cs)
        {
            return iodriver.SendVendorRequestViaControlPipe(sVendorRequestParameters_Cs);
        }
        public bool FeedBulkout(byte[] data)
        {
            return iodriver.BulkDataOut(data);
        }
        #endregion

        #region HID VENDER CMD
        public int HIDGetVendorReportLength(ref byte[] buf, byte isrtype)
        {
            int res = iodriver._getreportlength(ref buf, isrtype);
            return res;
        }
        public int HIDGetVendorReport(ref byte[] buf, uint offset, byte isrtype)
        {
            int res = 0;

            res = iodriver.HIDGetVendorReport(ref buf, offset, isrtype);
            return res;
        }
        #endregion

        #region Driver Operating
        public void StartDriverRun()
        {
            iodriver.StartDriverRun();
        }
        /// <summary>
        /// Also clears _ascfilename.
        /// </summary>
        public void StopDriverRun()
        {
            iodriver.StopDriverRun();
            _ascfilename = "";
        }

        /// <summary>
        /// These four report the driver's frame size and pixel setup as last set by OpenPort or
        /// set_image_information.
        /// </summary>
        public int GetDriverWidth()
        {
            return iodriver._width;
        }
        public int GetDriverHeight()
        {
            return iodriver._height;
        }
        public int GetDriverImageBits()
        {
            return iodriver._image_bits;
        }
        public int GetDriverImageInterPret()
        {
            return iodriver._image_interpret;
        }

        public int ShareLoadAscSetting(List<string>[] list)
        {
            return iodriver.LoadAscSetting(list);
        }

        /// <summary>
        /// Reads registers 21 and 23 and formats each as at least two decimal digits: 3 and 7 give
        /// "03.07", and 255 and 0 give "255.00", because D2 pads but never truncates.
        /// </summary>
        public string ShareGetFirmwareVersion(ref byte main, ref byte sub)
        {
            main = (byte)ShareRegisterRead(21);
            sub = (byte)ShareRegisterRead(23);
            string ret = main.ToString("D2") + "." + sub.ToString("D2");
            return ret;
        }
        #endregion
        #region HID POWER

        public bool ShareHIDReboot()
        {
            // Returns true whatever HIDReboot does.
            iodriver.HIDReboot();
            return true;
        }

        public bool ShareHIDWriteUrType(byte t)
        {
            bool ret = false;
            ret = iodriver.HIDWriteUrType(t);
            return ret;
        }

        public bool ShareHIDWriteUrFunc(byte f)
        {
            bool ret = false;
            ret = iodriver.HIDWriteUrFunc(f);
            return ret;

        }


        public bool ShareHIDWriteUrLength(uint l)
        {
            bool ret = false;
            ret = iodriver.HIDWriteUrLength(l);
            return ret;
        }

        public bool ShareHIDWriteUrParam(ushort p)
        {
            bool ret = false;
            ret = iodriver.HIDWriteUrParam(p);
            return ret;
        }

        public ushort ShareHIDReadUrCheckSum()
        {
            ushort ret = 0;
            ret = iodriver.HIDReadUrCheckSum();
            return ret;
        }

        public bool ShareHIDWrite256Byte(byte[] data, uint size, uint offset)
        {
            bool ret = false;
            ret = iodriver.HIDWrite256Bytes(data, size, offset);
            return ret;
        }

        /// <summary>
        /// Under HID-I2C, the result of the HID mode switch is returned. Otherwise the byte is
        /// written to register 16 and the method returns false on that path.
        /// </summary>
        public bool ShareModeSwitch(byte data)
        {
            bool ret = false;
            if (CheckDriverValid("hidi2c") != 0)
            {
                ret = iodriver.HIDModeSwitch(data);
            }
            else
            {
                iodriver.Register_Write(16, data);
            }
            return ret;
        }
        #endregion
        #region Setting
        public bool IsSensorAddr8Bit
        {
            get { return _is_sensor_addr_8bit; }
            set
            {
                RaisePropertyChanged(ref _is_sensor_addr_8bit, value);
            }
        }
        public bool[] ImageTypeShow
        {
            get { return _imagetype_show; }
            set
            {
                RaisePropertyChanged(ref _imagetype_show, value);
            }
        }

        /// <summary>
        /// Maps ImageTypeShow to the driver's bytes per pixel and interpret code: yuv422 gives 2
        /// and 2, bayer gives 1 and 0, and any other state gives 1 and 1. yuv422 is checked first,
        /// so it wins if several flags are true.
        /// </summary>
        public void set_image_information()
        {
            if (ImageTypeShow[_ImageTypeShow_yuv422])
            {
                iodriver._image_bits = 2;
                iodriver._image_interpret = 2;
            }
            else if (ImageTypeShow[_ImageTypeShow_bayer])
            {
                iodriver._image_bits = 1;
                iodriver._image_interpret = 0;
            }
            else
            {
                iodriver._image_bits = 1;
                iodriver._image_interpret = 1;
            }
            ImageTypeShow = ImageTypeShow;

        }

        public Visibility[] SUBFUNCTION_OPTION
        {
            get
            {
                return _subfunction_option;
            }
            set
            {

                RaisePropertyChanged(ref _subfunction_option, value);
            }
        }
        public Visibility[] MENU_OPTION
        {
            get
            {
                return _menu_option;
            }
            set
            {

                RaisePropertyChanged(ref _menu_option, value);
            }
        }
        public bool[] MENU_SELECT
        {
            get
            {
                return _menu_select;
            }
            set
            {
                RaisePropertyChanged(ref _menu_select, value);
            }
        }

        /// <summary>
        /// Builds the title suffix from the selections and sends it as kind 5. Returns false in
        /// polling mode and true otherwise. The default interrupt text has a leading space and
        /// "(polling mode)" has none, so polling plus mipi gives backuptitle + "(polling
        /// mode)(mipi)".
        /// </summary>
        public bool DisplayCurrentNotifyMethod()
        {
            bool ret = true;
            string back = " (interrupt mode)";
            string back2 = " (dvp)";
            string back3 = "";

            if (MENU_SELECT[_menu_select_polling] == true)
            {
                back = "(polling mode)";
                ret = false;
            }
                
            if (MENU_SELECT[_menu_select_mipioutput] == true)
                back2 = "(mipi)";

            back3 = backuptitle + back + back2;

            _viewmodel_message_handler(5, back3, 0);
            return ret;
        }

        /// <summary>
        /// Matching is case-insensitive. Each case sets one flag of a pair and clears its partner,
        /// leaving the other pairs alone. The dvp case expects "dvpout", and a string that matches
        /// no case changes nothing but still re-raises MENU_SELECT.
        /// </summary>
        public void menu_select(string _if)
        {
            switch (_if.ToLower())
            {
                case "i2c":
                    MENU_SELECT[_menu_select_i2c] = true;
                    MENU_SELECT[_menu_select_spi] = false;
                    break;
                case "spi":
                    MENU_SELECT[_menu_select_i2c] = false;
                    MENU_SELECT[_menu_select_spi] = true;
                    break;
                case "polling":
                    MENU_SELECT[_menu_select_polling] = true;
                    MENU_SELECT[_menu_select_interrupt] = false;
                    break;
                case "interrupt":
                    MENU_SELECT[_menu_select_polling] = false;
                    MENU_SELECT[_menu_select_interrupt] = true;
                    break;
                case "dvpout":
                    MENU_SELECT[_menu_select_dvpoutput] = true;
                    MENU_SELECT[_menu_select_mipioutput] = false;
                    break;
                case "mipi":
                    MENU_SELECT[_menu_select_dvpoutput] = false;
                    MENU_SELECT[_menu_select_mipioutput] = true;
                    break;

            }
            MENU_SELECT = MENU_SELECT;
        }

        public uint Register_Addr
        {
            get
            {
                return _register_addr;
            }
            set
            {
                RaisePropertyChanged(ref _register_addr, value);
            }
        }
        public uint Register_Data
        {
            get
            {
                return _register_data;
            }
            set
            {
                RaisePropertyChanged(ref _register_data, value);
            }
        }
        public uint Register_Bank
        {
            get
            {
                return _register_bank;
            }
            set
            {
                RaisePropertyChanged(ref _register_bank, value);
            }
        }

        #endregion

        #region Register RW
        /// <summary>
        /// Does nothing unless the driver reports open as exactly 1. Register_Bank, Register_Addr
        /// and Register_Data are cut to bytes, so an address of 0x1FF becomes 0xFF. Bank 0 is
        /// restored before the lock is released, so the next locked caller starts on bank 0.
        /// </summary>
        public void Register_Operation(string _action)
        {
            if (iodriver._IsOpened == 1)
            {
                ShareGetLock();
                ShareRegisterBankSwitch((byte)Register_Bank);
                switch (_action.ToLower())
                {
                    case "write":
                        ShareRegisterWrite((byte)Register_Addr, (byte)Register_Data);
                        break;
                    case "read":
                        // A failed read shows 238 here, because ShareRegisterRead substitutes that
                        // value.
                        Register_Data = ShareRegisterRead((byte)Register_Addr);
                        break;
                }
                ShareRegisterBankSwitch(0);
                ShareReleaseLock();
            }

        }

        public uint Register_Sensor_Bank
        {
            get
            {
                return _register_sensor_bank;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor_bank, value);
            }
        }
        public uint Register_Sensor_Addr
        {
            get
            {
                return _register_sensor_addr;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor_addr, value);
            }
        }
        public uint Register_Sensor_Data
        {
            get
            {
                return _register_sensor_data;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor_data, value);
            }
        }
        /// <summary>
        /// Shows a Windows Forms open dialog filtered to .asc files and returns "" on cancel, which
        /// callers treat as no file chosen. The sensor operations call it while holding the driver
        /// lock, so the lock stays held while the dialog is open.
        /// </summary>
        private string getfilepath()
        {
            string filename = "";
            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                fileDialog.Filter = "asc files (*.asc)|*.asc";
                fileDialog.FilterIndex = 1;
                fileDialog.RestoreDirectory = true;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filename = fileDialog.FileName;

                }
            }
            return filename;

        }
        /// <summary>
        /// Does nothing unless the driver reports open as exactly 1. Bank 0 is selected first, and
        /// the sensor bank, address and data reach the driver as full uint values, without
        /// truncation. The loadasc action loads a user-picked file through ShareLoadAscSetting
        /// within the same lock hold.
        /// </summary>
        public void Register_Sensor_Operation(string _action)
        {
            string filename = "";
            uint _data_r = 0;
            if (iodriver._IsOpened == 1)
            {
                ShareGetLock();
                ShareRegisterBankSwitch(0);
                switch (_action.ToLower())
                {
                    case "sensorwrite":
                        iodriver.Register_Sensor_Write(Register_Sensor_Bank, Register_Sensor_Addr, Register_Sensor_Data);
                        break;
                    case "sensorread":
                        iodriver.Register_Sensor_Read(Register_Sensor_Bank, Register_Sensor_Addr, ref _data_r);
                        Register_Sensor_Data = _data_r;
                        break;
                    case "loadasc":
                        filename = getfilepath();
                        if (filename != "")
                        {
                            AscReader _asctemp = new Verification.Model.AscReader();
                            bool result = false;
                            List<string>[] list = _asctemp.LoadString(filename, ref result);
                            int err = ShareLoadAscSetting(list);
                        }
                        break;
                }
                ShareReleaseLock();
            }
        }
        public uint Register_Sensor2_SlaveId
        {
            get
            {
                return _register_sensor2_slaveid;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor2_slaveid, value);
            }
        }
        public uint Register_Sensor2_Bank
        {
            get
            {
                return _register_sensor2_bank;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor2_bank, value);
            }
        }
        public uint Register_Sensor2_Addr
        {
            get
            {
                return _register_sensor2_addr;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor2_addr, value);
            }
        }
        public uint Register_Sensor2_Data
        {
            get
            {
                return _register_sensor2_data;
            }
            set
            {
                RaisePropertyChanged(ref _register_sensor2_data, value);
            }
        }
        public void Register_Sensor2_Operation(string _action)
        {
            uint _data_r = 0;
            string filename = "";
            if (iodriver._IsOpened == 1)
            {
                ShareGetLock();
                ShareRegisterBankSwitch(0);
                // Register 0x27 receives the low byte of Register_Sensor2_SlaveId before every
                // action, loadasc included.
                ShareRegisterWrite(0x27, (byte)_register_sensor2_slaveid);
                switch (_action.ToLower())
                {
                    case "sensorwrite":
                        iodriver.Register_Sensor2_Write(Register_Sensor2_Bank, Register_Sensor2_Addr, Register_Sensor2_Data);
                        break;
                    case "sensorread":
                        iodriver.Register_Sensor2_Read(Register_Sensor2_Bank, Register_Sensor2_Addr, ref _data_r);
                        Register_Sensor2_Data = _data_r;
                        break;
                    case "loadasc":
                        filename = getfilepath();
                        if (filename != "")
                        {
                            AscReader _asctemp = new Verification.Model.AscReader();
                            bool result = false;
                            List<string>[] list = _asctemp.LoadString(filename, ref result);
                            int err = ShareLoadAscSetting(list);
                        }
                        break;
                }

                ShareReleaseLock();
            }

        }
        #endregion

        #region Setting

        /// <summary>
        /// Applies the bound speed for "i2c" or "spi" without taking the lock; other strings are
        /// ignored.
        /// </summary>
        public void Change_Interface_Speed(string _interface)
        {
            switch (_interface.ToLower())
            {
                case "i2c":
                    iodriver.Speed_i2c_change(I2CSpeed);
                    break;
                case "spi":
                    iodriver.Speed_spi_change(SpiSpeed);
                    break;
            }
        }
        public double Thickness
        {
            get
            {
                return _thickness;
            }
            set
            {
                RaisePropertyChanged(ref _thickness, value);
            }
        }
        public double ImageScalingResult
        {
            get
            {
                return _imagescalingresult;
            }
            set
            {
                RaisePropertyChanged(ref _imagescalingresult, value);
            }
        }
        public void SetScaling(string operation)
        {
            // Steps by 0.5 within 0.5 to 10. "up" adds only while the value is below 10, so 9.5
            // goes to 10 and stops there. "down" subtracts only while the value is above 0.5, so 1
            // goes to 0.5 and further steps do nothing.
            switch (operation.ToLower())
            {
                case "up":
                    if (ImageScalingResult < 10)
                        ImageScalingResult += 0.5;
                    break;
                case "down":
                    if (ImageScalingResult > 0.5)
                        ImageScalingResult -= 0.5;
                    break;
            }
        }

        public int GetCurrentInterface()
        {
            // spi wins if both flags are set, and i2c (0) is the fallback when neither is.
            int ret = _menu_select_i2c;
            if (MENU_SELECT[_menu_select_i2c]) ret = _menu_select_i2c;
            if (MENU_SELECT[_menu_select_spi]) ret = _menu_select_spi;
            return ret;
        }

        public void SetDefaultScaling(int hsize, int vsize, int showhzie, int showvsize)
        {
            // (640, 480, 320, 240) gives OriginalSize "640 x 480", ModifySize "320 x 240" and a
            // scale of 1.
            ImageScalingResult = 1;
            OriginalSize = hsize.ToString() + " x " + vsize.ToString();
            ModifySize = showhzie.ToString() + " x " + showvsize.ToString();

        }
        public string OriginalSize
        {
            get { return _originalsize; }
            set
            {
                RaisePropertyChanged(ref _originalsize, value);
            }
        }
        public string ModifySize
        {
            get { return _modifysize; }
            set
            {
                RaisePropertyChanged(ref _modifysize, value);
            }
        }
        public bool UserDefineDisplay
        {
            get
            {
                return _userdefinedisaply;
            }
            set
            {
                RaisePropertyChanged(ref _userdefinedisaply, value);
                // NotUserDefineDisplay has no backing field of its own; its getter returns the
                // inverse of this property's field.
                NotUserDefineDisplay = !_userdefinedisaply;
            }
        }
        public bool NotUserDefineDisplay
        {
            get
            {
                return !_userdefinedisaply;
            }
            set
            {
                var value2 = !_userdefinedisaply;
                RaisePropertyChanged(ref value2, value);
            }
        }
        public int UserWidthOutput
        {
            get
            {
                return _userwidthoutput;
            }
            set
            {
                RaisePropertyChanged(ref _userwidthoutput, value);
            }
        }
        public int UserHeightOutput
        {
            get
            {
                return _userheightoutput;
            }
            set
            {
                RaisePropertyChanged(ref _userheightoutput, value);
            }
        }
        public int UserWidthInput
        {
            get
            {
                return _userwidthinput;
            }
            set
            {
                RaisePropertyChanged(ref _userwidthinput, value);
            }
        }
        public int UserHeightInput
        {
            get
            {
                return _userheightinput;
            }
            set
            {
                RaisePropertyChanged(ref _userheightinput, value);
            }
        }

        public string FuncDisplay
        {
            get
            {
                return _FuncDisplay;
            }
            set
            {
                RaisePropertyChanged(ref _FuncDisplay, value);
            }
        }
        public bool FuncDisplayEn
        {
            get
            {
                return _FuncDisplayEn;
            }
            set
            {
                RaisePropertyChanged(ref _FuncDisplayEn, value);
                // Keeps FuncDisplayNotEn the opposite of FuncDisplayEn after each assignment.
                FuncDisplayNotEn = !FuncDisplayEn;
            }
        }
        public bool FuncDisplayNotEn
        {
            get
            {
                return _FuncDisplayNotEn;
            }
            set
            {
                RaisePropertyChanged(ref _FuncDisplayNotEn, value);
            }
        }
        public uint I2CSpeed
        {
            get
            {
                return _i2cspeed;
            }
            set
            {
                RaisePropertyChanged(ref _i2cspeed, value);
            }
        }
        public uint SpiSpeed
        {
            get
            {
                return _spispeed;
            }
            set
            {
                RaisePropertyChanged(ref _spispeed, value);
            }
        }
        public bool[] cp_Tab_woi_enable
        {
            get
            {
                return _cp_tab_woi_enable;
            }
            set
            {
                RaisePropertyChanged(ref _cp_tab_woi_enable, value);
            }
        }
        public uint[] cp_Tab_woi_value
        {
            get
            {
                return _cp_tab_woi_value;
            }
            set
            {
                RaisePropertyChanged(ref _cp_tab_woi_value, value);
            }
        }
        public void Change_WOI(string _target)
        {

            // Each value's low byte goes to 0x23 or 0x25 and the next byte to 0x24 or 0x26; then
            // 0x11 (isp) or 0x12 (sensor) goes to register 0x21. For example, 640 (0x0280) writes
            // 0x80 and then 0x02, and only the low 16 bits of each value are used. The 200 ms wait
            // runs inside the lock, also for unknown targets.
            ShareGetLock();
            ShareRegisterBankSwitch(0);
            switch (_target.ToLower())
            {
                case "isp":
                    ShareRegisterWrite(0x23, (byte)((cp_Tab_woi_value[0] & 0xFF)));
                    ShareRegisterWrite(0x24, (byte)(((cp_Tab_woi_value[0] >> 8) & 0xFF)));
                    ShareRegisterWrite(0x25, (byte)((cp_Tab_woi_value[1] & 0xFF)));
                    ShareRegisterWrite(0x26, (byte)(((cp_Tab_woi_value[1] >> 8) & 0xFF)));
                    ShareRegisterWrite(0x21, 0x11);
                    break;
                case "sensor":
                    ShareRegisterWrite(0x23, (byte)((cp_Tab_woi_value[2] & 0xFF)));
                    ShareRegisterWrite(0x24, (byte)(((cp_Tab_woi_value[2] >> 8) & 0xFF)));
                    ShareRegisterWrite(0x25, (byte)((cp_Tab_woi_value[3] & 0xFF)));
                    ShareRegisterWrite(0x26, (byte)(((cp_Tab_woi_value[3] >> 8) & 0xFF)));
                    ShareRegisterWrite(0x21, 0x12);
                    break;

            }
            System.Threading.Thread.Sleep(200);
            ShareReleaseLock();

        }

        #endregion


    }

}
