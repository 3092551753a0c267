/*
 * Gives one front end over up to four USB device backends, selected by a case-insensitive type
 * string: "fx3", "qspi", "hidi2c" or "fx3feed". DeviceOpen creates the backend for that string and
 * opens it. Later register, speed, GPIO and image calls go to every backend field that is
 * non-null, so when several exist, the last one checked in a method sets the result. Sensor
 * registers are reached through bridge registers: bank, address and value are written, a trigger
 * code is written, and the trigger register is polled until it reads zero. Most int results use 0
 * for success.
 */
using lanberen;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleRa.Model;
using DeviceWrapperLib;
using Verification.Common;

namespace Verification.Model
{
    public class Iodriver
    {
        /// <summary>
        /// Only _addr_bits is read in this class: Register_Sensor_Read and Register_Sensor_Write
        /// treat the value 2 as 16-bit addressing, and any other value as separate bank and address
        /// bytes.
        /// </summary>
        public int _image_bits = 1;//[8bits, 16bits]
        public int _addr_bits = 1;//[8bits, 16bits]

        public int _width = 0;
        public int _height = 0;
        public int _image_interpret = 0;//[DISPLAY_TYPE_YUV422_YUV_Mode, DISPLAY_TYPE_YUV422_UYV_Mode, DISPLAY_TYPE_RAWDATA_Mode, DISPLAY_TYPE_BGR_Mode, DISPLAY_TYPE_RAWDATA_16Bits_Mode]
        /// <summary>
        /// Overwritten by DeviceOpen for the fx3 and qspi paths from the backend's USB speed query;
        /// true gives "USB3.0", false gives "USB2.0".
        /// </summary>
        public string _usbstr = "USB3.0";

        private SensorDriver _sensorDriver;
        private DeviceHelper _deviceHelper;
        private QSPIDriverClass _qspiDriver;

        /// <summary>
        /// Passed with imagePackNum to the QSPI driver's Open; no other path uses either value.
        /// </summary>
        public uint usb_header_size = 28;// = sizeof(usb_header);
        public uint imagePackNum = 1;
        /// <summary>
        /// Set to 1 only after a successful fx3, qspi or hidi2c open, and cleared only when
        /// DeviceClose releases one of those three backends.
        /// </summary>
        public uint _IsOpened = 0;
        public string _vid = "093A";
        public string _pid = "7358";

        /// <summary>
        /// Read from the sensor driver after a successful fx3 open and reset to 0 when that driver
        /// is closed; _is_CX3_Connected and Read_FX3_Interrupt compare it with DEVICE_IS_CX3.
        /// </summary>
        public byte _devicePartNo = 0x0;//0x0 for fx3, 0x1B for cx3

        /// <summary>
        /// Replaced with a fresh object on each successful open; getMonitorlock enters it and
        /// releaseMonitorLock exits it only when the calling thread holds it.
        /// </summary>
        private object _monitor_lock;
        private DeviceWrapperLib.DeviceWrapper _deviceWrapper;

        /// <summary>
        /// Register address that RegisterBankSwitch writes the bank number to; LoadAscSetting sends
        /// rows with this address to RegisterBankSwitch instead of writing them directly.
        /// </summary>
        const byte BankSwitch = 0x7F;
        /// <summary>
        /// Length argument sent with the I2C and SPI speed commands, and the default returned by
        /// _GetMaxLens when no backend overrides it.
        /// </summary>
        const uint _MAXLEN = 128;

        public const byte DEVICE_IS_FX3 = 0x00;
        public const byte DEVICE_IS_CX3 = 0x1B;

        public const byte QSPI_Bytes = 2;

        Cx3Reader _cx3Reader;

        /// <summary>
        /// Creates the backend object for the type only when its field is still null, so repeated
        /// opens reuse the existing object. An unrecognised string creates nothing, and a null
        /// string throws on ToLower.
        /// </summary>
        private void interfaceinit(string str)
        {

            switch (str.ToLower()) {
                case "fx3":
                    if (_sensorDriver == null)
                        _sensorDriver = new SensorDriver();
                    break;
                case "qspi":
                    if (_qspiDriver == null)
                        _qspiDriver = new QSPIDriverClass(false);
                    break;
                case "hidi2c":
                    if (_deviceHelper == null)
                        _deviceHelper = DeviceHelper.Instance;
                    break;
                case "fx3feed":
                    if (_deviceWrapper == null)
                    {
                        _deviceWrapper = new DeviceWrapper(4, null);
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns 0 on success and 3 on failure, including an unrecognised type, whose switch case
        /// never matches. _width and _height are stored before the open, so they keep the new size
        /// even when the open fails.
        /// </summary>
        public int DeviceOpen(string type, int width, int height, int bpp, uint __is_i2c, uint slaveid)
        {
            int retVal = 3;
            int success = 1;//1 for success

            interfaceinit(type);
            _width = width;
            _height = height;
            switch (type.ToLower())
            {
                case "fx3":
                    bool result = _sensorDriver.Open(width, height, bpp, __is_i2c);
                    if (result) { 
                        _sensorDriver.SetSlaveID(slaveid);
                        // The speed is queried only after Open succeeds and the slave ID is set; a
                        // true reply means a USB 3.0 link.
                        if (_sensorDriver.SendControlVenderCommand_USB_Speed())
                            _usbstr = "USB3.0";
                        else
                            _usbstr = "USB2.0";
                        retVal = 0;

                        // The part number is read only on a successful open; 0x1B marks a CX3,
                        // which changes the GPIO used by Read_FX3_Interrupt.
                        _devicePartNo = _sensorDriver.SendControlVenderCommand_Get_FX3_PartNo();
                    }
                    break;
                case "qspi":
                    byte _qspi_opened = _qspiDriver.Open(width, height, bpp, usb_header_size, imagePackNum, __is_i2c);
                    // The QSPI driver reports success as a status byte, and only the SLAVE_READY
                    // value counts as opened.
                    if (_qspi_opened == QSPI_SensorClass.QSPI_SensorDriver.QSPI_DEVICE_STATUS_SLAVE_READY)
                    {
                        _qspiDriver.SetSlaveID(slaveid);

                        if (_qspiDriver.SendControlVenderCommand_USB_Speed())
                            _usbstr = "USB3.0";
                        else
                            _usbstr = "USB2.0";
                        retVal = 0;
                    }
                    break;
                case "hidi2c":
                    if (_deviceHelper.HidOpen(_vid, _pid))
                        retVal = 0;
                    break;
                case "fx3feed":
                    if (_deviceWrapper.Open((uint)width, (uint)height, (uint)bpp))
                        retVal = 0;
                    // Clearing success means that the fx3feed path never creates the monitor lock
                    // or sets _IsOpened, even when its Open returns true and retVal becomes 0.
                    success = 0;
                    break;
            }
            // Both conditions must hold, so only the fx3, qspi and hidi2c opens reach this block;
            // the new lock object replaces any previous one.
            if (retVal == 0 && success == 1)
            {
                //create new monitor
                _monitor_lock = new object();
                _width = width;
                _height = height;
                _IsOpened = 1;
            }
            return retVal;
        }
        /// <summary>
        /// The values are read only by the hidi2c case of DeviceOpen, so they must be set before
        /// that open to take effect.
        /// </summary>
        public void SetDevPIDVID(string vid, string pid) {
            _vid = vid;
            _pid = pid;
        }
        /// <summary>
        /// Releases the monitor lock first, but only if the calling thread holds it. It then stops
        /// and closes the named backend and sets its field to null, so the next DeviceOpen builds a
        /// new object. retVal becomes 5 only when an fx3, qspi or hidi2c backend existed, and only
        /// then is _IsOpened cleared; the fx3feed path leaves _IsOpened unchanged.
        /// </summary>
        public void DeviceClose(string type)
        {
            int retVal = 4;
            releaseMonitorLock();
            switch (type.ToLower())
            {
                case "fx3":
                    if (_sensorDriver != null)
                    {
                        // Stop and Close are skipped for a driver that never opened, but the field
                        // is still cleared.
                        if (_sensorDriver.IsOpened)
                        {
                            _sensorDriver.Stop();
                            _sensorDriver.Close();
                        }
                        _sensorDriver = null;
                        _devicePartNo = 0x0;
                        retVal = 5;
                    }
                    break;
                case "qspi":
                    if (_qspiDriver != null)
                    {
                        if (_qspiDriver.IsOpened)
                        {
                            _qspiDriver.Stop();
                            _qspiDriver.Close();
                        }
                        // Dispose runs whether or not the QSPI driver was opened.
                        _qspiDriver.Dispose();
                        _qspiDriver = null;
                        retVal = 5;
                    }
                    break;
                case "hidi2c":
                    if (_deviceHelper != null)
                    {
                        _deviceHelper.HidClose();
                        _deviceHelper = null;
                        retVal = 5;
                    }
                    break;
                case "fx3feed":
                    if (_deviceWrapper != null)
                    {
                        _deviceWrapper.Close();
                        _deviceWrapper = null;
                    }
                    break;
            }
            if (retVal == 5)
                _IsOpened = 0;
        }
        /// <summary>
        /// Returns 1 when the backend object for the type exists, even if it was never opened. It
        /// returns 0 when that object is null or the type is unrecognised.
        /// </summary>
        public int IsDriverValid(string type) {
            int driverOutput = 0; //0 for success
            switch (type.ToLower()) {
                case "fx3":
                    if (_sensorDriver != null)
                    {
                        driverOutput = 1;
                    }
                    break;
                case "qspi":
                    if (_qspiDriver != null)
                    {
                        driverOutput = 1;
                    }
                    break;
                case "hidi2c":
                    if (_deviceHelper != null)
                    {
                        driverOutput = 1;
                    }
                    break;
                case "fx3feed":
                    if (_deviceWrapper != null)
                    {
                        driverOutput = 1;
                    }
                    break;
            }
            return driverOutput;
        }
        /// <summary>
        /// Releases the lock, then returns at once whenever the HID helper exists, so the sensor
        /// and QSPI drivers are not stopped in that case. Otherwise it stops only the drivers that
        /// report IsOpened.
        /// </summary>
        public void StopDriverRun()
        {
            releaseMonitorLock();
            if (_deviceHelper != null) return;
            if (_sensorDriver != null)
            {
                if (_sensorDriver.IsOpened)
                {
                    _sensorDriver.Stop();
                }
            }
            if (_qspiDriver != null)
            {
                if (_qspiDriver.IsOpened)
                {
                    _qspiDriver.Stop();
                }
            }
        }
        /// <summary>
        /// Chooses the CX3 configuration file from _width: 1920 and 320 get their own files, and
        /// any other width, for example 640 or 0, gets the 640 file.
        /// </summary>
        public string CX3FileSelect() {
            string strfile = "MIPI_YUV422_640_2LANE_700M.cx3";
            switch (_width) {
                case 1920:
                    strfile = "MIPI_YUV422_1920_2LANE_700M.cx3";
                    break;
                case 320:
                    strfile = "MIPI_YUV422_320_2LANE_700M.cx3";
                    break;
                default:
                    break;
            }
            return strfile;
        }
        /// <summary>
        /// Does nothing while the HID helper exists. Otherwise it calls Run on each existing driver
        /// without checking IsOpened, and the QSPI driver is given the fixed value 2.
        /// </summary>
        public void StartDriverRun()
        {
            
            byte trackBarValue = 0x2;
            if (_deviceHelper != null) return;

            if (_sensorDriver != null)
            {
                _sensorDriver.Run();
            }
            if (_qspiDriver != null)
            {
                _qspiDriver.Run(trackBarValue);
            }
        }
        /// <summary>
        /// Any Monitor held on the previous object is not exited here, and releaseMonitorLock
        /// afterwards checks only the new object.
        /// </summary>
        public void set_new_lock() {
            _monitor_lock = null;
            _monitor_lock = new object();
        }
        /// <summary>
        /// Returns 1 only when the part number read at fx3 open equals 0x1B, and 0 before any fx3
        /// open or after its close.
        /// </summary>
        public uint _is_CX3_Connected() {
            if (_devicePartNo == DEVICE_IS_CX3) return 1;
            return 0;
        }
        //for GPIO control
        public uint _run_CX3_MIPIConfig() {
            _cx3Reader = new Cx3Reader();
            string strfile = CX3FileSelect();
            byte[] data = _cx3Reader.Load(strfile);
            System.Threading.Thread.Sleep(20);
            if (data != null) {
                if (_sensorDriver != null) {
                    _sensorDriver.SendControlVenderCommand_MIPI_configuration(data);
                    System.Threading.Thread.Sleep(200);
                }
            }
            return 0;
        }
        /// <summary>
        /// Requires the sensor driver to exist; with _sensorDriver null the call throws a
        /// NullReferenceException. The result is 0 whatever the command does.
        /// </summary>
        public uint _run_CX3_GPIOConfig(byte gpionum, byte direction, byte highlow)
        {
            _sensorDriver.SendControlVenderCommand_GPIO_Config(gpionum, direction, highlow);
            return 0;
        }
        /// <summary>
        /// Blocks until the calling thread holds _monitor_lock, and must be paired with
        /// releaseMonitorLock on the same thread. Monitor.Enter throws ArgumentNullException while
        /// the lock is null, for example before the first successful open. The parameter i is not
        /// read.
        /// </summary>
        public void getMonitorlock(int i) {
            System.Threading.Monitor.Enter(_monitor_lock);
        }
        /// <summary>
        /// Exits the monitor once per call, so a thread that entered it several times needs as many
        /// calls. Exceptions from Exit are swallowed.
        /// </summary>
        public void releaseMonitorLock()
        {
            if (_monitor_lock == null) return;
            if (System.Threading.Monitor.IsEntered(_monitor_lock)) {
                try
                {
                    System.Threading.Monitor.Exit(_monitor_lock);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Forwards to the fx3feed wrapper, so the call throws unless an fx3feed backend has been
        /// created and not closed.
        /// </summary>
        public bool SendVendorRequestViaControlPipe(SVendorRequestParameters_cs sVendorRequestParameters_Cs)
        {
            return _deviceWrapper.SendVendorRequestViaControlPipe(sVendorRequestParameters_Cs);
        }

        public bool BulkDataOut(byte[] data)
        {
            return _deviceWrapper.BulkOut(data);
        }
        /// <summary>
        /// Returns 0 on success and 1 on failure. It also returns 1 when only the HID helper or no
        /// backend exists, because return_val stays false. When both drivers exist, the QSPI result
        /// replaces the sensor result.
        /// </summary>
        public int Register_BurstRead(ref uint[] data, uint address, uint len)
        {
            bool return_val = false;
            int success = 1; //suceess is 0;
            if (_sensorDriver != null)
            {
                return_val = _sensorDriver.ReadRegistersByLenBurst(ref data, address, len);
            }
            if (_qspiDriver != null)
            {
                return_val = _qspiDriver.ReadRegistersByLenBurst(ref data, address, len);
            }

            if (return_val) success = 0;
            return success;
        }
        public int Register_BurstWrite(byte[] data, uint address, uint len)
        {
            bool return_val = false;
            int success = 1; //suceess is 0;
            if (_sensorDriver != null)
            {
                return_val = _sensorDriver.WriteRegistersByLenBurst(data, address, len);
            }
            if (_qspiDriver != null)
            {
                return_val = _qspiDriver.WriteRegistersByLenBurst(data, address, len);
            }

            if (return_val) success = 0;
            return success;
        }
        /// <summary>
        /// The bank most recently passed to RegisterBankSwitch; it is sent with every HID register
        /// read and write instead of being written to a bank register.
        /// </summary>
        short hid_bank_value = 0;
        /// <summary>
        /// The result is 0 whatever happens, and the write results from the drivers are ignored.
        /// </summary>
        public int RegisterBankSwitch(byte bank)
        {
            int success = 0; //success is 0;
            if (_sensorDriver != null)
                _sensorDriver.WriteRegister(BankSwitch, bank); //0x7F = bank switch register
            if (_qspiDriver != null)
                _qspiDriver.WriteRegister(BankSwitch, bank); //0x7F = bank switch register
            if (_deviceHelper != null)
                hid_bank_value = bank;
            return success;
        }
        /// <summary>
        /// Writes to every existing backend in turn. A HID write is counted as success without
        /// checking, so with the HID helper present the result is 0.
        /// </summary>
        public int Register_Write(byte address, uint data)
        {
            bool return_val = false;
            int success = 1; //suceess is 0;
            if (_sensorDriver != null)
            {
                return_val = _sensorDriver.WriteRegister(address, data);
            }
            if (_qspiDriver != null)
            {
                return_val = _qspiDriver.WriteRegister(address, data);
            }
            if (_deviceHelper != null)
            {
                _deviceHelper.HidWriteReg(hid_bank_value, address, data);
                return_val = true;
            }
            if (return_val) success = 0;
            return success;
        }

        /// <summary>
        /// Each existing backend writes into data in turn, so the last one present decides both the
        /// value and the result.
        /// </summary>
        public int Register_Read(byte address, ref uint data)
        {
            bool return_val = false;
            int success = 1; //suceess is 0;
            if (_sensorDriver != null)
            {
                return_val = _sensorDriver.ReadRegister(address, ref data);
            }
            if (_qspiDriver != null)
            {
                return_val = _qspiDriver.ReadRegister(address, ref data);
            }
            if (_deviceHelper != null)
            {
                _deviceHelper.HidReadReg(hid_bank_value, address, ref data);
                return_val = true;
            }
            if (return_val) success = 0;
            return success;
        }

        /// <summary>
        /// Only the QSPI and sensor drivers are asked for an image, QSPI first, so the sensor
        /// driver's result wins when both exist. With neither present the result is 1.
        /// </summary>
        public int Register_ReadImage(byte[] image, uint len)
        {
            bool return_val = false;
            int success = 1; //suceess is 0;
            if (_qspiDriver != null) return_val = _qspiDriver.ReadImage(image, len);
            if (_sensorDriver != null) return_val = _sensorDriver.ReadImage(image, len);
            if (return_val) success = 0;
            return success;
        }

        /// <summary>
        /// Bridge registers used to reach an external sensor. In 16-bit mode the bank and address
        /// registers, 0x23 and 0x24, carry the low and high address bytes instead of the bank and
        /// address.
        /// </summary>
        private const byte SENSOR_TRIGGER_REG = 32;//0x20
        private const byte SENSOR_BANK_REG = 35;//0x23
        private const byte SENSOR_ADDR_REG = 36;//0x24

        private const byte SENSOR_WRITE_VALUE_REG = 37;//0x25
        private const byte SENSOR_READ_VALUE_REG = 38;//0x26
        private const byte SENSOR_ADDR_LSB_REG_16_BIT = 35; //0x23
        private const byte SENSOR_ADDR_MSB_REG_16_BIT = 36; //0x24
        private const byte SENSOR_TRIGGER_REG_VAL_READ = 0x0D;
        private const byte SENSOR_TRIGGER_REG_VAL_WRITE = 0x0E;
        private const byte SENSOR_TRIGGER_REG_VAL_WRITE_WOBANK = 0x0F;

        private const byte SENSOR2_TRIGGER_REG_VAL_READ = 0x11;
        private const byte SENSOR2_TRIGGER_REG_VAL_WRITE = 0x12;
        private const byte SENSOR2_TRIGGER_REG_VAL_WRITE_WOBANK = 0x13;

        /// <summary>
        /// Returns 0 once the trigger register reads back 0 and the value has been fetched. It
        /// returns 1 after 1000 polls spaced by 1 ms sleeps, and -1 when no backend exists. Through
        /// the HID helper it returns the HID call's own result.
        /// </summary>
        public int Register_Sensor_Read(uint bank, uint address, ref uint dataVal)
        {
            int outval = -1;//return -1: not sure
            uint trigger_val = 0;
            int count = 0;
            int success = 1; //suceess is 0;

            if (_sensorDriver != null || _qspiDriver != null)
            {
                // For example, a 16-bit address 0x1234 sends 0x34 to register 0x23 and 0x12 to
                // register 0x24; the bank argument is not used on this path.
                if (this._addr_bits == 2)
                {
                    Register_Write(SENSOR_BANK_REG, address & 0xff);
                    Register_Write(SENSOR_ADDR_REG, (address >> 8) & 0xff);
                }
                else
                {
                    Register_Write(SENSOR_BANK_REG, bank);
                    Register_Write(SENSOR_ADDR_REG, address);
                }
                // Writing the read code 0x0D starts the transfer, and completion is detected when
                // the register reads back 0.
                Register_Write(SENSOR_TRIGGER_REG, SENSOR_TRIGGER_REG_VAL_READ); //read =>13
                while (true)
                {
                    success = 1;
                    uint c = 1;
                    success = Register_Read(SENSOR_TRIGGER_REG, ref c);
                    // Both a successful read and a zero value are needed; a failed read leaves c
                    // at 1 and counts as still busy.
                    if (success == 0 && c == 0)
                    {
                        // The result of this read is not checked, so dataVal takes whatever the
                        // backend left in trigger_val.
                        Register_Read(SENSOR_READ_VALUE_REG, ref trigger_val);
                        dataVal = trigger_val;
                        outval = 0;
                        break;
                    }
                    count++;
                    if (count >= 1000)
                    {
                        outval = 1;
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
                
            }
            else {
                if (_deviceHelper != null) { 
                    if (_addr_bits ==2)
                    {
                        outval = _deviceHelper.HidReadExtUrSensorReg16bit((ushort)bank, (ushort)address);//return 16 bit
                    }
                    else
                    {
                        outval = _deviceHelper.HidReadExtUrSensorReg8bit((byte)bank, (byte)address);//return 8 bit
                    }
                    // The HID result is copied into dataVal even when negative; for example -1
                    // becomes 0xFFFFFFFF.
                    dataVal = (uint)outval;
                }
            }

            return outval;
        }
        /// <summary>
        /// Uses the same sequence and results as Register_Sensor_Read, with the write code 0x0E;
        /// the HID path narrows the arguments to 16 or 8 bits by cast.
        /// </summary>
        public int Register_Sensor_Write(uint bank, uint address, uint dataVal)
        {
            int outval = -1;
            int count = 0;
            int success = 1;
            if (_sensorDriver != null || _qspiDriver != null)
            {
                if (_addr_bits == 2)
                {
                    Register_Write(SENSOR_BANK_REG, address & 0xff);
                    Register_Write(SENSOR_ADDR_REG, (address >> 8) & 0xff);
                }
                else
                {
                    Register_Write(SENSOR_BANK_REG, bank);
                    Register_Write(SENSOR_ADDR_REG, address);
                }

                // The value must be in register 0x25 before the trigger write starts the transfer.
                Register_Write(SENSOR_WRITE_VALUE_REG, dataVal);

                Register_Write(SENSOR_TRIGGER_REG, SENSOR_TRIGGER_REG_VAL_WRITE);
                while (true)
                {
                    success = 1;
                    uint c = 1;
                    success = Register_Read(SENSOR_TRIGGER_REG, ref c);
                    if (success == 0 && c == 0)
                    {
                        outval = 0;
                        break;
                    }
                    count++;
                    if (count >= 1000)
                    {
                        outval = 1;
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }
            else {
                if (_deviceHelper != null)
                {
                    if (_addr_bits == 2)
                    {
                        outval = _deviceHelper.HidWriteExtUrSensorReg16bit((ushort)bank, (ushort)address, (ushort)dataVal);//return 16 bit
                    }
                    else
                    {
                        outval = _deviceHelper.HidWriteExtUrSensorReg8bit((byte)bank, (byte)address, (byte)dataVal);//return 8 bit
                    }
                }
            }

            return outval;
        }
        /// <summary>
        /// Second-sensor read using trigger code 0x11. It always writes the bank and address as
        /// separate bytes, whatever _addr_bits holds, and has no HID path, so it returns -1 without
        /// the sensor or QSPI driver.
        /// </summary>
        public int Register_Sensor2_Read(uint bank, uint address, ref uint dataVal)
        {
            int outval = -1;//return -1: not sure
            uint trigger_val = 0;
            int count = 0;
            int success = 1; //suceess is 0;

            if (_sensorDriver != null || _qspiDriver != null)
            {

                Register_Write(SENSOR_BANK_REG, bank);
                Register_Write(SENSOR_ADDR_REG, address);

                Register_Write(SENSOR_TRIGGER_REG, SENSOR2_TRIGGER_REG_VAL_READ); 
                while (true)
                {
                    success = 1;
                    uint c = 1;
                    success = Register_Read(SENSOR_TRIGGER_REG, ref c);
                    if (success == 0 && c == 0)
                    {
                        Register_Read(SENSOR_READ_VALUE_REG, ref trigger_val);
                        dataVal = trigger_val;

                        outval = 0;
                        break;
                    }
                    count++;
                    if (count >= 1000)
                    {
                        outval = 1;
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }

            }
            return outval;
        }
        /// <summary>
        /// Second-sensor write using trigger code 0x12, with the same polling limit and results as
        /// Register_Sensor2_Read.
        /// </summary>
        public int Register_Sensor2_Write(uint bank, uint address, uint dataVal)
        {
            int outval = -1;
            int count = 0;
            int success = 1;
            if (_sensorDriver != null || _qspiDriver != null)
            {
                Register_Write(SENSOR_BANK_REG, bank);
                Register_Write(SENSOR_ADDR_REG, address);

                Register_Write(SENSOR_WRITE_VALUE_REG, dataVal);

                Register_Write(SENSOR_TRIGGER_REG, SENSOR2_TRIGGER_REG_VAL_WRITE);
                while (true)
                {
                    success = 1;
                    uint c = 1;
                    success = Register_Read(SENSOR_TRIGGER_REG, ref c);
                    if (success == 0 && c == 0)
                    {
                        outval = 0;
                        break;
                    }
                    count++;
                    if (count >= 1000)
                    {
                        outval = 1;
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }
            }

            return outval;
        }
        /// <summary>
        /// Sends the new I2C speed with _MAXLEN, 128, to each existing driver; the HID helper is
        /// not affected.
        /// </summary>
        public void Speed_i2c_change(uint speed)
        {
            if (_sensorDriver != null)
                _sensorDriver.SendControlVenderCommand_I2C_Speed(_MAXLEN, speed);
            if (_qspiDriver != null)
                _qspiDriver.SendControlVenderCommand_I2C_Speed(_MAXLEN, speed);

        }
        public void Speed_spi_change(uint speed)
        {
            if (_sensorDriver != null)
                _sensorDriver.SendControlVenderCommand_SPI_Speed(_MAXLEN, speed);
            if (_qspiDriver != null)
                _qspiDriver.SendControlVenderCommand_SPI_Speed(_MAXLEN, speed);
        }

        /// <summary>
        /// Reads GPIO 42, or GPIO 19 when the part number marks a CX3, into highlow. It returns -1
        /// when neither driver exists, and the QSPI result wins when both do.
        /// </summary>
        public int Read_FX3_Interrupt(ref byte highlow) {
            int outval = -1;
            uint _io = 42;
            if (_devicePartNo == DEVICE_IS_CX3) _io = 19;

            if (_sensorDriver != null)
                outval = _sensorDriver.SendControlVenderCommand_GetGPIOState(_io, ref highlow);
            if (_qspiDriver != null)
                outval = _qspiDriver.SendControlVenderCommand_GetGPIOState(_io, ref highlow);
            return outval;
        }
        /// <summary>
        /// The three lists are parallel columns: hex register addresses, hex values and hex bit
        /// masks. A "DL" row in the address column sleeps for its value in decimal milliseconds.
        /// Convert.ToInt32 throws on text that does not parse, and list[1] and list[2] must have at
        /// least as many entries as list[0]. The bank is switched back to 0 at the end, and the
        /// result is 0 when the method completes.
        /// </summary>
        public int LoadAscSetting(List<string>[] list)
        {
            int success = 0; 
            byte bank_val = 0;
            //parse & load
            for (int i = 0; i < list[0].Count; i++)
            {
                if (list[0][i] != "DL")
                {
                    // A non-empty mask means read-modify-write. For example, a current value of
                    // 0xA5 with mask 0x0F and value 0x03 gives 0xA0 | 0x03 = 0xA3.
                    if (list[2][i] != "")//bit mask for setting
                    {
                        uint getdata = 0;
                        Register_Read((byte)Convert.ToInt32(list[0][i], 16), ref getdata);
                        byte mask = (byte)(~(byte)Convert.ToInt32(list[2][i], 16) & 0xFF);
                        getdata = getdata & mask;
                        // The value is not masked, so any of its bits outside the mask are still
                        // ORed in; for example, the value 0x13 with mask 0x0F sets bit 4 as well.
                        getdata |= (byte)Convert.ToInt32(list[1][i], 16);
                        Register_Write((byte)Convert.ToInt32(list[0][i], 16), getdata);
                    }
                    else
                    {
                        // Register 0x10 goes to the HID mode switch when the HID helper exists,
                        // and is written as a normal register otherwise.
                        if ((byte)Convert.ToInt32(list[0][i], 16) == 0x10)
                        {
                            if (_deviceHelper != null)
                                _deviceHelper.HidModeSwitch((byte)Convert.ToInt32(list[1][i], 16));
                            else
                                Register_Write((byte)Convert.ToInt32(list[0][i], 16), (byte)Convert.ToInt32(list[1][i], 16));
                        }
                        else if ((byte)Convert.ToInt32(list[0][i], 16) == BankSwitch) {
                            // Sent through RegisterBankSwitch so that the HID path also records
                            // the bank for later register accesses.
                            bank_val = (byte)Convert.ToInt32(list[1][i], 16);
                            RegisterBankSwitch(bank_val);
                        }
                        else
                            Register_Write((byte)Convert.ToInt32(list[0][i], 16), (byte)Convert.ToInt32(list[1][i], 16));
                    }
                }
                else
                    System.Threading.Thread.Sleep(Convert.ToInt32(list[1][i], 10));
            }
            //for back to page 0
            RegisterBankSwitch(0);
            return success;
        }
        /// <summary>
        /// While the HID helper returns -1, the read is retried with 10 ms sleeps, up to 1001
        /// attempts. The last result is returned, and -1 is returned when isrtype is 0 or no HID
        /// helper exists.
        /// </summary>
        public int HIDGetVendorReport(ref byte[] buf, uint offset, byte isrtype)
        {
            int success = -1;
            int count = 0;
            if (_deviceHelper != null)
            {
                if (isrtype != 0)
                {
                    while (true) {
                        success = _deviceHelper.HidReadExtUrOutputSRAM(buf, isrtype, offset);
                        if (success == -1) {
                            count++;
                            if (count > 1000)
                                break;
                            System.Threading.Thread.Sleep(10);
                        }
                        else
                            break;
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Retries like HIDGetVendorReport, then takes the length from buf[4] and buf[5] in
        /// little-endian order. For example, 0x10 and 0x02 give 0x0210, which is 528. buf must hold
        /// at least six bytes.
        /// </summary>
        public int _getreportlength(ref byte[] buf, byte isrtype)
        {
            int success = -1;
            int lens = 0;
            int count = 0;
            if (_deviceHelper != null)
            {
                if (isrtype != 0)
                {
                    while (true) {
                        lens = _deviceHelper.HidReadExtUrOutputLength(buf, isrtype);
                        if (lens != -1)
                        {
                            success = buf[4] + (buf[5]<<8);
                            break;
                        }
                        else {
                            count++;
                            if (count > 1000)
                                break;
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Writes function code 0x5 through the HID helper; the result is true even when there is
        /// no helper.
        /// </summary>
        public bool HIDReboot()
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWriteUrFunc(0x5);
            return true;
        }
        /// <summary>
        /// This wrapper and the HID wrappers after it do nothing without the HID helper and still
        /// return true, so their result does not show whether anything was sent.
        /// </summary>
        public bool HIDWriteUrType(byte t)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWriteUrType(t);
            return true;
        }
        public bool HIDWriteUrFunc(byte f)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWriteUrFunc(f);
            return true;
        }
        public bool HIDWriteUrLength(uint l)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWriteUrLength(l);
            return true;
        }
        public bool HIDWriteUrParam(ushort p)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWriteUrParam(p);
            return true;
        }
        /// <summary>
        /// Returns 0 when no HID helper exists, which cannot be told apart from a checksum of 0.
        /// </summary>
        public ushort HIDReadUrCheckSum()
        {
            ushort success = 0;
            if (_deviceHelper != null)
                success = _deviceHelper.HidReadUrChecksum();
            return success;
        }
        public bool HIDWrite256Bytes(byte[] data, uint size, uint offset)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidWrite256bData(data, size, offset);
            return true;
        }
        public bool HIDModeSwitch(byte val)
        {
            if (_deviceHelper != null)
                _deviceHelper.HidModeSwitch(val);
            return true;
        }
        /// <summary>
        /// Starts at 128, which is replaced by the sensor driver's value, then the QSPI driver's,
        /// then 256 when the HID helper exists, so the last backend present decides.
        /// </summary>
        public uint _GetMaxLens() {
            uint lens = _MAXLEN;
            if (_sensorDriver != null) lens = _sensorDriver.getMaxLensPerLine();
            if (_qspiDriver != null) lens = _qspiDriver.getMaxLensPerLine();
            if (_deviceHelper != null) lens = 256;
            return lens;
        }
    }
}
