/*
 * Drives the device-initialisation page. Four buttons open or close an FX3, SensorFX3 (fx3feed),
 * HID or QSPI connection through the shared PageViewModels, and a fifth button reads the part ID.
 * deviceInitAPI works as a toggle for each interface, keyed on whether the matching state string
 * is "Open" or "Opened". The FX3Open, HIDOpen and QSPIOpen setters disable the other two of those
 * three buttons while one is open. Opening FX3, HID or QSPI also locks the interface menu and
 * enables the MCU buttons, and closing it reverses both. The constructor takes button labels and
 * visibility from the config parser.
 */
using System;
using System.Timers;
using System.Windows;
using TheRFramework.Utilities;
using Verification.Common;
using Verification.Model;
using Verification.View;

namespace Verification.ViewModels
{
    class PageDeviceInitViewModel : BaseViewModel
    {
        public delegate void _message_handler(int type, byte[] val, string str);

        #region commands
        public CommandParam<string> GetFileFolder { get; set; }
        public Command CheckPartID { get; set; }
        public CommandParam<string> InterFaceSelect { get; set; }
        public CommandParam<string> DeviceInitAPI { get; set; }
        #endregion
        PageViewModels _pageshare;
        #region 介面選擇參數

        /// <summary>
        /// Shared selection flags for the interface menu. The constructor replaces this array with
        /// the one held by PageViewModels, and PageViewModels._menu_select_spi indexes into it.
        /// </summary>
        private Boolean[] _menu_select = { true, false };
        private Visibility _menu_visibility = Visibility.Collapsed;
        
        #endregion

        #region init
        private string _FX3Open = "Open";
        private string _SensorFX3 = "Open";
        private string _HIDOpen = "Open";
        private string _QSPIOpen = "Open";
        private bool _MenuSelectEnable = true;
        /// <summary>
        /// One enable flag per button, indexed by the _LIST_* constants. The open-state setters
        /// change entries in place, then pass the array back through Buttons_Enabled to notify the
        /// view.
        /// </summary>
        private bool[] _Buttons_Enabled = { true, true, true, true, true };
        private string _Process_Status_Str = "";//設備初始化時，訊息顯示
        /// <summary>
        /// Default labels, overwritten from config in the constructor. They use the same index
        /// order as the _LIST_* constants.
        /// </summary>
        private string[] _button_str = { "FX3", "SensorFX3", "HID", "ReadPartID", "QSPI" };
        /// <summary>
        /// Entries start as the enum default, Visibility.Visible. The constructor only ever changes
        /// them to Collapsed.
        /// </summary>
        private Visibility[] _button_visibility = new Visibility[5];
        #endregion

        /// <summary>
        /// Position of each button in _button_str, _Buttons_Enabled and _button_visibility.
        /// </summary>
        private const int _LIST_FX3 = 0;
        private const int _LIST_SENSORFX3 = 1;
        private const int _LIST_HID = 2;
        private const int _LIST_READPARTID = 3;
        private const int _LIST_QSPI = 4;

        public PageDeviceInitViewModel(PageViewModels pageshare, DeviceInitView initView)
        {
            _pageshare = pageshare;
            DeviceInitAPI = new CommandParam<string>(deviceInitAPI);
            CheckPartID = new Command(checkpartid);
            InterFaceSelect = new CommandParam<string>(interfaceselect);

            // Takes the array reference held by PageViewModels rather than a copy, so menu
            // selections made there are seen here.
            MENU_SELECT = pageshare.MENU_SELECT;
            _menu_visibility = pageshare.MENU_OPTION[0];
            _button_str[0] = pageshare._configparser._miscsetting._init_FX3_str;
            _button_str[1] = pageshare._configparser._miscsetting._init_SensorFX3_str;
            _button_str[2] = pageshare._configparser._miscsetting._init_HID_str;
            _button_str[3] = pageshare._configparser._miscsetting._init_ReadPartID_str;
            _button_str[4] = pageshare._configparser._miscsetting._init_QSPI_str;
            // Passes the filled array back through its own setter so the bound labels refresh, the
            // same pattern the open-state setters use for Buttons_Enabled.
            BUTTON_STR = BUTTON_STR;

            // Only the exact lowercase string "y" keeps a button visible. "Y", an empty value or
            // anything else collapses it.
            if (pageshare._configparser._miscsetting._init_FX3_show != "y")
                _button_visibility[_LIST_FX3] = Visibility.Collapsed;
            if (pageshare._configparser._miscsetting._init_SensorFX3_show != "y")
                _button_visibility[_LIST_SENSORFX3] = Visibility.Collapsed;
            if (pageshare._configparser._miscsetting._init_HID_show != "y")
                _button_visibility[_LIST_HID] = Visibility.Collapsed;
            if (pageshare._configparser._miscsetting._init_ReadPartID_show != "y")
                _button_visibility[_LIST_READPARTID] = Visibility.Collapsed;
            if (pageshare._configparser._miscsetting._init_QSPI_show != "y")
                _button_visibility[_LIST_QSPI] = Visibility.Collapsed;
            BUTTON_VISIBILITY = BUTTON_VISIBILITY;
        }

        /// <summary>
        /// Reads the part ID while holding the shared lock and shows it with at least four hex
        /// digits; for example, 418 becomes "PartID = 0x01A2". Without a PageViewModels instance it
        /// reports failure instead.
        /// </summary>
        private void checkpartid()
        {
            UInt32 partid = 0;
            Process_Status_Str = "";
            if (_pageshare != null)
            {
                _pageshare.ShareGetLock();
                partid = _pageshare.GetDevicePartID();
                _pageshare.ShareReleaseLock();
                Process_Status_Str = "PartID = 0x" + partid.ToString("X4");
            }
            else
            {
                Process_Status_Str = "Read PartID failed !!";
            }
        }
        /// <summary>
        /// Each case is a toggle. If the interface is already "Opened", it is closed and the method
        /// returns early; otherwise OpenDevice is called, and a return of 0 counts as success. The
        /// type is matched in lowercase, but OpenDevice and CloseDevice receive the caller's
        /// original string. An unknown type only clears the status text, and a null type throws on
        /// ToLower.
        /// </summary>
        private void deviceInitAPI(string type)
        {
            Process_Status_Str = "";
            int ret = -1;
            switch (type.ToLower())
            {
                case "fx3":
                    {
                        if (FX3Open == "Opened")
                        {
                            _pageshare.CloseDevice(type);
                            FX3Open = "Open";
                            Process_Status_Str = "FX3 Device Closed...";
                            _pageshare.enableMCUbutton(false);
                            MenuSelectEnable = true;
                            return;
                        }
                        // On success the menu is locked and ResetTG runs under the shared lock,
                        // before any part ID read.
                        ret = _pageshare.OpenDevice(type, 1, 1, 8);
                        if (ret == 0)
                        {
                            FX3Open = "Opened";
                            _pageshare.enableMCUbutton(true);

                            MenuSelectEnable = false;
                            _pageshare.ShareGetLock();
                            _pageshare.ResetTG();
                            _pageshare.ShareReleaseLock();
                            // For the LazyMan privilege the part ID is compared with the fixed hex
                            // string "7685". On a mismatch the device is closed, the current SPI
                            // or I2C selection is re-applied, the device is reopened and the check
                            // runs once more. FX3Open stays "Opened" whichever way the check ends.
                            if (_pageshare.privilege == Privilege.LazyMan)
                            {
                                if (_pageshare.GetDevicePartID().ToString("X4") == "7685")
                                {
                                    Process_Status_Str = "Lazyman check part id correct";
                                }
                                else
                                {
                                    _pageshare.CloseDevice(type);
                                    interfaceselect(MENU_SELECT[PageViewModels._menu_select_spi]?"spi":"i2c"); //selection not change
                                    _pageshare.OpenDevice(type, 1, 1, 8);
                                    if (_pageshare.GetDevicePartID().ToString("X4") == "7685")
                                    {
                                        Process_Status_Str = "Lazyman check part id correct";
                                    }
                                    else
                                    {
                                        Process_Status_Str = "Lazyman check part id fail";
                                    }
                                }
                            }
                            else
                            {
                                Process_Status_Str = "Device Init with FX3 interface success...";
                            }
                        }
                        else
                            Process_Status_Str = "Device Init with FX3 interface fail...";
                    }
                    break;
                case "qspi":
                    {
                        if (QSPIOpen == "Opened")
                        {
                            _pageshare.CloseDevice(type);
                            QSPIOpen = "Open";
                            Process_Status_Str = "QSPI Device Closed...";
                            _pageshare.enableMCUbutton(false);
                            MenuSelectEnable = true;
                            return;
                        }
                        // QSPI always switches the interface menu to I2C before opening, and that
                        // call also refreshes MENU_SELECT.
                        interfaceselect("i2c");
                        ret = _pageshare.OpenDevice(type, 1, 1, 8);
                        if (ret == 0)
                        {
                            QSPIOpen = "Opened";
                            Process_Status_Str = "Device Init with QSPI interface success...";
                            _pageshare.enableMCUbutton(true);
                            MenuSelectEnable = false;
                            _pageshare.ShareGetLock();
                            _pageshare.ResetTG();
                            _pageshare.ShareReleaseLock();
                        }
                        else
                            Process_Status_Str = "Device Init with QSPI interface fail...";
                    }
                    break;
                case "hidi2c":
                    {
                        if (HIDOpen == "Opened")
                        {
                            _pageshare.CloseDevice(type);
                            HIDOpen = "Open";
                            Process_Status_Str = "HID Device Closed...";
                            _pageshare.enableMCUbutton(false);
                            MenuSelectEnable = true;
                            return;
                        }
                        // HID opens without the ResetTG step that FX3 and QSPI run.
                        ret = _pageshare.OpenDevice(type, 1, 1, 8);
                        if (ret == 0)
                        {
                            HIDOpen = "Opened";
                            Process_Status_Str = "Device Init with HID interface success...";
                            _pageshare.enableMCUbutton(true);
                            MenuSelectEnable = false;
                        }
                        else
                            Process_Status_Str = "Device Init with HID interface fail...";
                    }
                    break;
                // SensorFX3 stands apart from the other three interfaces. It touches neither the
                // MCU buttons nor the menu lock, and its setter changes no button's enabled state.
                case "fx3feed":
                    {
                        if (SensorFX3 == "Opened")
                        {
                            _pageshare.CloseDevice(type);
                            SensorFX3 = "Open";
                            Process_Status_Str = "SensorFX3 Device Closed...";
                            return;
                        }

                        ret = _pageshare.OpenDevice(type, 1, 1, 8);
                        if (ret == 0)
                        {
                            SensorFX3 = "Opened";
                            Process_Status_Str = "Device Init with SensorFX3 success...";
                        }
                        else
                        {
                            Process_Status_Str = "Device Init with SensorFX3 fail...";
                        }
                    }
                    break;


            }
            
        }

        /// <summary>
        /// Forwards the choice ("spi" or "i2c") to PageViewModels, then reassigns MENU_SELECT so
        /// the menu binding is notified.
        /// </summary>
        public void interfaceselect(String _if)
        {
            _pageshare.menu_select(_if);
            MENU_SELECT = _pageshare.MENU_SELECT;
        }

        #region getter and setter
        public Boolean[] MENU_SELECT { get => _menu_select; set => RaisePropertyChanged(ref _menu_select, value); }
        public Visibility MENU_VISIBILITY { get => _menu_visibility; set => RaisePropertyChanged(ref _menu_visibility, value); }
        /// <summary>
        /// Setting "Opened" disables the HID and QSPI buttons. Any other value, including "Open",
        /// re-enables both.
        /// </summary>
        public string FX3Open
        {
            get { return _FX3Open; }
            set { RaisePropertyChanged(ref _FX3Open, value); 
                  if (FX3Open == "Opened") 
                  {
                    Buttons_Enabled[_LIST_HID] = false;
                    Buttons_Enabled[_LIST_QSPI] = false;
                    Buttons_Enabled = Buttons_Enabled;
                  }
                  else 
                  {
                    Buttons_Enabled[_LIST_HID] = true;
                    Buttons_Enabled[_LIST_QSPI] = true;
                    Buttons_Enabled = Buttons_Enabled;
                  }
            }
        }
        public string SensorFX3
        {
            get { return _SensorFX3; }
            set { RaisePropertyChanged(ref _SensorFX3, value); }
        }
        /// <summary>
        /// Mirrors FX3Open: while HID is "Opened" the FX3 and QSPI buttons are disabled, and any
        /// other value re-enables them.
        /// </summary>
        public string HIDOpen
        {
            get { return _HIDOpen; }
            set { RaisePropertyChanged(ref _HIDOpen, value); 
                  if (HIDOpen == "Opened")
                  {
                    Buttons_Enabled[_LIST_FX3] = false;
                    Buttons_Enabled[_LIST_QSPI] = false;
                    Buttons_Enabled = Buttons_Enabled;
                  }
                  else
                  {
                    Buttons_Enabled[_LIST_FX3] = true;
                    Buttons_Enabled[_LIST_QSPI] = true;
                    Buttons_Enabled = Buttons_Enabled;
                  }
            }
        }
        /// <summary>
        /// While QSPI is "Opened" the FX3 and HID buttons are disabled, and any other value
        /// re-enables them.
        /// </summary>
        public string QSPIOpen
        {
            get { return _QSPIOpen; }
            set { RaisePropertyChanged(ref _QSPIOpen, value); 
                if (QSPIOpen == "Opened")
                  {
                    Buttons_Enabled[_LIST_FX3] = false;
                    Buttons_Enabled[_LIST_HID] = false;
                    Buttons_Enabled = Buttons_Enabled;
                  }
                  else
                  {
                    Buttons_Enabled[_LIST_FX3] = true;
                    Buttons_Enabled[_LIST_HID] = true;
                    Buttons_Enabled = Buttons_Enabled;
                  }
            }
        }
        /// <summary>
        /// Bound to the interface menu. It is false while FX3, HID or QSPI is open, which holds the
        /// SPI/I2C choice fixed under an open device.
        /// </summary>
        public bool MenuSelectEnable 
        {
            get { return _MenuSelectEnable; }
            set { RaisePropertyChanged(ref _MenuSelectEnable, value); }
        }
        public bool[] Buttons_Enabled
        {
            get { return _Buttons_Enabled; }
            set { RaisePropertyChanged(ref _Buttons_Enabled, value); }
        }

        public string Process_Status_Str
        {
            get { return _Process_Status_Str; }
            set { RaisePropertyChanged(ref _Process_Status_Str, value); }
        }

        public String[] BUTTON_STR { get => _button_str; set => RaisePropertyChanged(ref _button_str, value); }
        public Visibility[] BUTTON_VISIBILITY { get => _button_visibility; set => RaisePropertyChanged(ref _button_visibility, value); }
        #endregion
    }
}
