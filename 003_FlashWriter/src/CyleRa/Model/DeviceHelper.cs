/*
 * Keeps one process-wide HID connection through PXILib and forwards register, flash and command
 * calls to it. Opening runs hid_init, hid_open_usage and SetI2cIoHandle in that order, and each
 * wrapper checks IsHidOpened first, doing nothing while closed. IsHidOpened is the shared state,
 * and every assignment to it raises HidStateChanged. Each successful open moves its VID/PID pair
 * to the top of DeviceIDs.txt, and HidOpenWithFile tries the seeded and remembered pairs in list
 * order until one opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PXILib = CyleRa.Model.EVRAVIOLib;

namespace CyleRa.Model
{
    public class DeviceHelper
    {
        /// <summary>
        /// Sets the backing field rather than IsHidOpened, so construction raises no event. TP_VID
        /// and TP_PID are already initialized here because field initializers run first. X4
        /// formatting gives four uppercase hex digits, and DeviceIdInit seeds the ID list with that
        /// pair.
        /// </summary>
        private DeviceHelper()
        {
            _isHidOpened = false;
            VidString = TP_VID.ToString("X4");
            PidString = TP_PID.ToString("X4");
            DeviceIdInit();
        }
        public event Action HidStateChanged;

        public string VidString
        {
            get { return _vidString; }
            set { _vidString = value; }
        }
        public string PidString
        {
            get { return _pidString; }
            set { _pidString = value; }
        }
        /// <summary>
        /// The setter raises HidStateChanged on every assignment, even when the value is unchanged.
        /// Reopening an open device therefore notifies listeners more than once on its way through
        /// false.
        /// </summary>
        public Boolean IsHidOpened
        {
            get { return _isHidOpened; }
            set
            { _isHidOpened = value;
                OnHidStateChanged();
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access to Instance, and only once even
        /// under concurrent access; the constructor is private.
        /// </summary>
        private static readonly Lazy<DeviceHelper> lazy = new Lazy<DeviceHelper>(() => new DeviceHelper());
        public static DeviceHelper Instance { get { return lazy.Value; } }
        /// <summary>
        /// Native handle from hid_open_usage. It stays IntPtr.Zero until an open succeeds, and
        /// HidClose doesn't reset it.
        /// </summary>
        IntPtr _pxi_dev = IntPtr.Zero;
        /// <summary>
        /// Rows of VID, PID and a third field, all as strings. Each ReadDeviceIdFromFile call
        /// replaces the whole array, and its current rows become the leading entries of the next
        /// call.
        /// </summary>
        private string[,] _device_vid_pid_list = null;
        private string _device_id_file_name = "DeviceIDs.txt";
        private readonly ushort TP_VID = 0x093A;
        private readonly ushort TP_PID = 0x7685;
        private string _vidString;
        private string _pidString;
        private bool _isHidOpened;

        public bool HidOpen()
        {
            uint vid = Convert.ToUInt32(_vidString, 16);
            uint pid = Convert.ToUInt32(_pidString, 16);
            return HidOpen(vid, pid);
        }
        public bool HidOpen(string str_vid, string str_pid)
        {
            uint vid = Convert.ToUInt32(str_vid, 16);
            uint pid = Convert.ToUInt32(str_pid, 16);
            
            return HidOpen(vid, pid);
        }
        /// <summary>
        /// Closes any open device first, so only one handle is live. On success the pair is stored
        /// as four-digit uppercase hex (vid 0x93A becomes "093A") and written to DeviceIDs.txt with
        /// third field "1". The return value is IsHidOpened after the attempt.
        /// </summary>
        public bool HidOpen(uint vid, uint pid)
        {
            Boolean ret = false;
            if (IsHidOpened)
            {
                HidClose();
                IsHidOpened = false;
            }
            HidCreate();
            HidOpen(vid, pid, ref ret);
            if (ret)
            {
                _vidString = vid.ToString("X4");
                _pidString = pid.ToString("X4");
                IsHidOpened = true;
                WriteDevId2File(vid.ToString("X4"), pid.ToString("X4"), "1");
                Trace.TraceInformation("Hid Opened!");
            }
            else
            {
                IsHidOpened = false;
                Trace.TraceInformation("Hid Open Failed!");
            }
            return IsHidOpened;
        }
        /// <summary>
        /// Reloads the ID list and tries each row in order, stopping at the first pair that opens.
        /// Rows emptied by malformed lines are skipped. A non-hex VID or PID makes Convert.ToUInt32
        /// throw out of this method.
        /// </summary>
        public bool HidOpenWithFile()
        {
            // Must be non-null, because ReadDeviceIdFromFile assigns OutArray only when it isn't
            // null.
            string[,] id_varray = new string[0, 0];
            ReadDeviceIdFromFile(ref id_varray);
            for (int i = 0; i < id_varray.GetLength(0); i++)
            {
                string vid = id_varray[i, 0];
                string pid = id_varray[i, 1];
                if (string.IsNullOrEmpty(vid))
                    continue;
                if (string.IsNullOrEmpty(pid))
                    continue;
                if (HidOpen(vid, pid))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Does nothing when closed. The flag is cleared, and listeners notified, before hid_close
        /// runs; hid_exit then ends the library session started by HidCreate.
        /// </summary>
        public void HidClose()
        {
            if (IsHidOpened)
            {
                IsHidOpened = false;
                PXILib.hid_close(_pxi_dev);
                PXILib.hid_exit();
                Trace.TraceInformation("USB Closed!");
            }
        }
        public void HidCreate()
        {
            int res;
            res = PXILib.hid_init();
            if (res != 0) { }

        }
        /// <summary>
        /// Opens by VID and PID, both cast to ushort so only their low 16 bits count, with the
        /// fixed arguments 0xFF00 and 0x01. The PXILib register and flash calls used below take no
        /// device argument, and SetI2cIoHandle is where this handle reaches the library. On
        /// failure, hid_exit undoes the hid_init done by HidCreate.
        /// </summary>
        public void HidOpen(uint vid, uint pid, ref Boolean ret)
        {
            _pxi_dev = PXILib.hid_open_usage((ushort)vid, (ushort)pid, 0xff00, 0x01);
            if (_pxi_dev == IntPtr.Zero)
            {
                Console.WriteLine("unable to open device\n");
                PXILib.hid_exit();
                ret = false;
            }
            else
            {
                PXILib.SetI2cIoHandle(_pxi_dev);
                ret = true;
            }
        }

        /// <summary>
        /// Leaves value as passed when no device is open. Bank and address are truncated to bytes,
        /// so address 0x1FF is passed as 0xFF.
        /// </summary>
        public void HidReadReg(Int16 bank, uint address, ref uint value)
        {
            if (IsHidOpened)
            {
                byte data = PXILib.ReadRegister((byte)bank, (byte)address);
                value = data;
            }
        }

        public void HidWriteReg(Int16 bank, uint address, uint value)
        {
            if (IsHidOpened)
            {
                PXILib.WriteRegister((byte)bank, (byte)address, (byte)value);

            }
        }

        public void HidReadUserReg(Int16 bank, uint address, ref uint value)
        {
            if (IsHidOpened)
            {
                byte data = PXILib.ReadUserRegister((byte)bank, (byte)address);
                value = data;
            }
        }

        public void HidWriteUserReg(Int16 bank, uint address, uint value)
        {
            if (IsHidOpened)
            {
                PXILib.WriteUserRegister((byte)bank, (byte)address, (byte)value);
            }
        }

        public UInt16 HidReadFormatVersion()
        {
            UInt16 ret = 0;
            if (IsHidOpened)
            {
                ret = PXILib.ReadFormatVersion();
            }
            return ret;
        }

        public void HidEraseFlash(UInt16 page,uint size)
        {
            if (IsHidOpened)
            {
                PXILib.EraseFlashFrom(page,size);
            }
        }

        public void HidResetDevice()
        {
            if (IsHidOpened)
            {
                PXILib.Reset();
            }
        }

        public void HidModeSwitch(Byte val)
        {
            if (IsHidOpened)
            {
                PXILib.WriteExtUrFuncSwitch(val);
            }
        }

        /// <summary>
        /// These Ext/Ur wrappers return the library status, or 0 without any call while closed.
        /// </summary>
        public int HidReadExtUrOutputSRAM(byte[] buf,byte isrtype,uint offset)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.ReadExtUrOutputSRAM(buf, isrtype ,offset);
            }
            return status;
        }

        public int HidReadExtUrOutputLength(byte[] buf, byte isrtype)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.ReadExtUrOutputLength(buf, isrtype);
            }
            return status;
        }

        public int HidWriteExtUrSensorReg16bit(UInt16 bank,UInt16 address, UInt16 val)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.WriteExtUrSensorReg16bit(bank, address, val);
            }
            return status;
        }

        public int HidReadExtUrSensorReg16bit(UInt16 bank, UInt16 address)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.ReadExtUrSensorReg16bit(bank, address);
            }
            return status;
        }

        [Obsolete("Use Extended command")]
        public int HidWriteExtUrSensorReg8bit(Byte bank, Byte address, Byte val)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.WriteExtUrSensorReg8bit(bank, address, val);
            }
            return status;
        }

        [Obsolete("Use Extended command")]
        public int HidReadExtUrSensorReg8bit(Byte bank, Byte address)
        {
            int status = 0;
            if (IsHidOpened)
            {
                status = PXILib.ReadExtUrSensorReg8bit(bank, address);
            }
            return status;
        }

        public void HidWriteUrFunc(Byte f)
        {
            if (IsHidOpened)
            {
                PXILib.WriteUrFunc(f);
            }
        }

        public void HidWriteUrType(Byte t)
        {
            if (IsHidOpened)
            {
                PXILib.WriteUrType(t);
            }
        }

        public void HidWriteUrLength(uint l)
        {
            if (IsHidOpened)
            {
                PXILib.WriteUrLength(l);
            }
        }

        public void HidWriteUrParam(UInt16 p)
        {
            if (IsHidOpened)
            {
                PXILib.WriteUrParam(p);
            }
        }

        public UInt16 HidReadUrParam()
        {
            UInt16 ret = 0;
            if (IsHidOpened)
            {
                ret = PXILib.ReadUrParam();
            }
            return ret;
        }

        public UInt16 HidReadUrChecksum()
        {
            UInt16 ret = 0;
            if (IsHidOpened)
            {
                ret = PXILib.ReadUrChecksum();
            }
            return ret;
        }

        public UInt16 HidReadUrFunc()
        {
            UInt16 ret = 0;
            if (IsHidOpened)
            {
                ret = PXILib.ReadUrFunc();
            }
            return ret;
        }

        public void HidWrite256bData(byte[] data, UInt32 datasize, UInt32 offset)
        {
            if (IsHidOpened)
            {
                PXILib.Write256bData(data, datasize, offset);
            }
        }

        /// <summary>
        /// Seeds the list with the single current VID/PID pair, and leaves the list unchanged if
        /// either string is null.
        /// </summary>
        public void DeviceIdInit()
        {
            if (VidString == null || PidString == null)
                return;
            _device_vid_pid_list = new string[,] { { VidString, PidString } };
        }
        
        /// <summary>
        /// Builds the list from the current rows, each rewritten as "VID,PID,1" so their stored
        /// third field becomes 1, followed by every non-empty line of DeviceIDs.txt. A missing file
        /// leaves just the current rows. Other I/O exceptions propagate, but only after the finally
        /// block has rebuilt the list. The result replaces the field and, when OutArray isn't null,
        /// the caller's array.
        /// </summary>
        public void ReadDeviceIdFromFile(ref string[,] OutArray)
        {
            List<string> vidpids = new List<string>();

            if (_device_vid_pid_list == null)
            {
                DeviceIdInit();
            }

            try
            {
                for (int i = 0; i < _device_vid_pid_list.GetLength(0); i++)
                {
                    vidpids.Add(string.Format("{0},{1},1\n",
                        _device_vid_pid_list[i, 0], _device_vid_pid_list[i, 1]));
                }


                using (StreamReader reader = new StreamReader(_device_id_file_name))
                {
                    string linestr;
                    while ((linestr = reader.ReadLine()) != null)
                    {
                        if (linestr.Length == 0) continue;
                        vidpids.Add(linestr);
                    }
                    reader.Close();
                }
            }
            catch (FileNotFoundException e)
            {
                
            }

            finally
            {
                // Trimming CR, LF and spaces lets the seeded "...,1\n" entries match file lines,
                // and Distinct keeps first occurrences. For example, the seed "093A,7685,1" plus
                // file lines "1234,ABCD,1" and "093A,7685,1" gives two rows, seed first.
                List<string> vidpids_list = vidpids.Select(s => s.TrimEnd('\r', '\n', ' ')).Distinct().ToList();
                _device_vid_pid_list = new string[vidpids_list.Count, 3];
                for (int i = 0; i < _device_vid_pid_list.GetLength(0); i++)
                {
                    // A line without exactly three fields leaves its row null. The next call
                    // reformats such a row as ",,1", which splits into an empty VID and PID, so
                    // HidOpenWithFile's empty checks skip both forms.
                    string[] str_array = vidpids_list[i].Split(',');
                    if (str_array.GetLength(0) != 3)
                    {
                        continue;
                    }
                    _device_vid_pid_list[i, 0] = str_array[0];
                    _device_vid_pid_list[i, 1] = str_array[1];
                    _device_vid_pid_list[i, 2] = str_array[2];
                }
            }


            if (OutArray != null)
            {
                OutArray = _device_vid_pid_list;
            }
        }

        /// <summary>
        /// Rewrites DeviceIDs.txt with the new line first and the existing lines after it, all
        /// uppercased, trimmed and deduplicated, so the latest device moves to the top. With
        /// "093A,7685,1" and "1234,ABCD,1" on file, writing 1234/abcd/1 gives "1234,ABCD,1" then
        /// "093A,7685,1". Any exception is swallowed.
        /// </summary>
        public void WriteDevId2File(string vid, string pid,string mi)
        {
            List<string> vidpids = new List<string>();

            if (vid == null || pid == null || mi == null)
                return;
            try
            {
                string str_line = string.Format("{0},{1},{2}", vid, pid, mi);
                vidpids.Add(str_line.ToUpper());

                if (File.Exists(_device_id_file_name))
                {
                    using (StreamReader reader = new StreamReader(_device_id_file_name))
                    {
                        while ((str_line = reader.ReadLine()) != null)
                        {
                            vidpids.Add(str_line.ToUpper());
                        }
                        reader.Close();
                    }
                }
                List<string> d = vidpids.Select(s => s.TrimEnd('\r', '\n', ' ')).Distinct().ToList();


                // CreateText truncates the file, so the full merged list is written back. A blank
                // file line survives as one empty line, which ReadDeviceIdFromFile skips.
                using (StreamWriter w = File.CreateText(_device_id_file_name))
                {
                    foreach (string line in d)
                    {
                        w.WriteLine(line);
                    }
                    w.Close();
                }
            }
            catch (Exception e)
            {

            }
        }

        public void HidStateChangedEventAdd(Action a)
        {
            HidStateChanged += a;
        }
        public void HidStateChangedEventDel(Action a)
        {
            HidStateChanged -= a;
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when there are no subscribers. Handlers run
        /// synchronously on the thread that set IsHidOpened.
        /// </summary>
        public void OnHidStateChanged()
        {
            HidStateChanged?.Invoke();
        }
    }
}
