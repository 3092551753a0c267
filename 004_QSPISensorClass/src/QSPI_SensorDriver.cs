/*
 * Drives a sensor over QSPI through the inherited USB bridge calls. Open or QSPI_DeviceOpen has to
 * succeed first, because it records the image width, height, bits per pixel and header size that
 * later reads and pixel combining depend on. Writes and reads are sent as bulk-out packets: a
 * 12-byte header followed by command and data bytes, each split into one byte per bus-width group
 * of bits. Replies arrive through ReadImage and are merged back into pixels. For streaming,
 * sensor_spi_image_input_enable configures the device and starts a worker thread that reads frames
 * into a shared queue, which callers drain with sensor_spi_read_image or
 * sensor_spi_read_image_info. Debug text goes to the console, an optional caller queue and an
 * optional log file written by its own thread.
 */
using System;
using System.Collections.Generic;
using lanberen;
using TYEXLUSB;
using System.Threading;
using System.Collections.Concurrent;
using System.IO;

namespace QSPI_SensorClass
{
    /// <summary>
    /// Holds one frame taken from the image thread's queue.
    /// </summary>
    public class QSPI_ImageInfoData
    {
        /// <summary>
        /// Holds the image's byte length on a size match, or ERR_STATUS_DATA_LEN when the received
        /// length differs; the readers return ERR_STATUS_NO_IMAGE when the queue is empty.
        /// </summary>
        public int error_status;
        public static int ERR_STATUS_NO_IMAGE = 0;
        public static int ERR_STATUS_DATA_LEN = -1;

        /// <summary>
        /// Left null on a length mismatch when the ImageData length check in QSPI_ImageProc fails.
        /// </summary>
        public byte[] image_data_array;
    }


    public class QSPI_SensorDriver : CPciMCppBridge
    {
        /// <summary>
        /// Set to true only by a successful Open or QSPI_DeviceOpen, and to false by a successful
        /// Close.
        /// </summary>
        public bool IsOpened;

        private CPciMCppBridge pxiPciWrapper;
        /// <summary>
        /// Replaced by CPxiGuid.GUID_OF_LIBUSB in both constructors and passed to every
        /// PCI_LibUSB_Open call.
        /// </summary>
        Guid platformGuid = new Guid();

        // for debug msg
        private ConcurrentQueue<string> m_MsgQueue = null;
        /// <summary>
        /// Created in LogFileInit and drained by log_file_process on the log thread.
        /// </summary>
        private ConcurrentQueue<string> m_LogQueue = null;
        /// <summary>
        /// Stopped with Abort in Dispose.
        /// </summary>
        private Thread m_LogFile_Thread = null;

        /// <summary>
        /// Every bulk-out packet is built at the start of this buffer, and BulkOut sends the whole
        /// array rather than only the bytes filled in. It must hold 12 header bytes plus the
        /// expanded command and data, or Buffer.BlockCopy throws.
        /// </summary>
        byte[] bulk_out_buffer = new byte[1024];
        /// <summary>
        /// Reallocated by each QSPI_read to header_size plus the expanded data length, then trimmed
        /// to the byte count actually read.
        /// </summary>
        byte[] bulk_in_buffer;
        /// <summary>
        /// Defaults to 28. The Open overload with usb_header_size and both QSPI_DeviceOpen
        /// overloads overwrite it. ReadImage treats a read shorter than this as a failure, and
        /// payload lengths are computed by subtracting it.
        /// </summary>
        private UInt32 header_size = 28;

        /// <summary>
        /// Set from the constructors or debugInit; LogFileInit clears it if the log file cannot be
        /// created, so later messages skip the file.
        /// </summary>
        private bool record_log_file = false;
        private TextWriter LogFile_textWriter = null;

        /// <summary>
        /// Returns the folder of the running executable and a Year_Month_Day_Hour_Minute_Second
        /// stamp with no zero padding (9 o'clock gives "_9_"), plus the two joined with a
        /// backslash.
        /// </summary>
        private void GetTimeFileString(ref string Current_Path, ref string Times, ref string TotalPath)
        {
            Current_Path = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            DateTime _nowTime = DateTime.Now;
            Times = _nowTime.Year.ToString() + "_" + _nowTime.Month.ToString() + "_" + _nowTime.Day.ToString() + "_" +
                _nowTime.Hour.ToString() + "_" + _nowTime.Minute.ToString() + "_" + _nowTime.Second.ToString();

            TotalPath = Current_Path + "\\" + Times;
        }

        /// <summary>
        /// Called lazily from debugMsg_send on the first message after logging is enabled. It opens
        /// the timestamped file next to the executable and starts the writer thread.
        /// </summary>
        public void LogFileInit()
        {
            string path = "";
            string Times = "";
            string Total_Path = "";
            string Log_File_Path = "";

            // Created before the file is opened, so the Enqueue that follows in debugMsg_send has
            // a queue even when creating the StreamWriter throws.
            m_LogQueue = new ConcurrentQueue<string>();

            GetTimeFileString(ref path, ref Times, ref Total_Path);
            // The result looks like <exe folder>\QSPI_SensorClass_Log_<stamp>.txt.
            Log_File_Path = path + "\\" + "QSPI_SensorClass_Log_" + Times + ".txt";

            try
            {
                LogFile_textWriter = new StreamWriter(Log_File_Path);
                // The thread writes with LogFile_textWriter, so the writer has to exist before the
                // thread starts.
                m_LogFile_Thread = new Thread(log_file_process);
                m_LogFile_Thread.Start();
            }
            catch (System.Exception)
            {
                record_log_file = false;
            }
        } 

        /// <summary>
        /// Loops forever, polling the queue and writing each message as one line. StreamWriter
        /// buffers output, so lines reach the disk when it flushes or when Dispose closes it.
        /// </summary>
        private void log_file_process()
        {
            while (true)
            {
                while (m_LogQueue.Count != 0)
                {
                    string message;

                    // Get log data
                    if (!m_LogQueue.TryDequeue(out message))
                    {
                        // Pauses only when TryDequeue fails on a queue that reported items; an
                        // empty queue is polled again at once.
                        Thread.Sleep(1);
                        continue;
                    }

                    // Write to the file
                    LogFile_textWriter.WriteLine(message);

                }
            }
        }

        // send info to caller using queue
        public void debugMsg_send(string msg)
        {
            // if there is no listener on the concurrentqueue, simply discard the debug msg
            if (m_MsgQueue != null)
            {
                // The caller's queue receives a copy of every message, whether or not logging to
                // file is on.
                m_MsgQueue.Enqueue(msg);
            }

            // The null check on the writer makes LogFileInit run only once. After a failed init,
            // record_log_file is false and this block is skipped.
            if (record_log_file)
            {
                if (LogFile_textWriter == null)
                {
                    LogFileInit();
                }

                m_LogQueue.Enqueue(msg);
            }

            // Print to Console 
            Console.WriteLine(msg);

        }

        /// <summary>
        /// Without a message queue, messages go only to the console and the optional file until
        /// debugInit supplies one.
        /// </summary>
        public QSPI_SensorDriver(bool LogFile)
        {
            pxiPciWrapper = new CPciMCppBridge();
            platformGuid = CPxiGuid.GUID_OF_LIBUSB;

            record_log_file = LogFile;
        }

        public QSPI_SensorDriver(ConcurrentQueue<string> msgQ, bool LogFile)
        {
            pxiPciWrapper = new CPciMCppBridge();
            platformGuid = CPxiGuid.GUID_OF_LIBUSB;
            m_MsgQueue = msgQ;

            record_log_file = LogFile;
        }

        /// <summary>
        /// Replaces the packet buffer with a zeroed one; the size must cover 12 header bytes plus
        /// the largest expanded command and data.
        /// </summary>
        public void set_bulk_out_buffer_size(int buffer_size)
        {
            bulk_out_buffer = new byte[buffer_size];
        }

        // Overload for the case previous constructor was called without message queue parameter
        public void debugInit(ConcurrentQueue<string> msgQ, bool LogFile)
        {
            // Attaches a caller queue after construction; it overrides the queue passed to the
            // other constructor.
            m_MsgQueue = msgQ;

            record_log_file = LogFile;
        }

        /// <summary>
        /// Runs the same cleanup as Dispose(), because Dispose(bool) does not consult its flag.
        /// </summary>
        ~QSPI_SensorDriver()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does any work only if a log file was opened: it aborts the writer thread, then closes
        /// the file. _disposed turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (LogFile_textWriter != null)
            {
                m_LogFile_Thread.Abort();
                try
                {
                    LogFile_textWriter.Close();
                }
                catch (ObjectDisposedException e)
                {
                    Console.WriteLine("Caught: {0}", e.Message);
                }
            }
            _disposed = true;
        }

        private bool _disposed = false;

        /// <summary>
        /// Copies the packet into a BulkOutParameters_cs sized to the full array and sends it.
        /// Success depends only on SendBulkOutPacket returning 0.
        /// </summary>
        public bool BulkOut(byte[] data)
        {
            UInt32 bytesWritten = 0;
            BulkOutParameters_cs sendData = new BulkOutParameters_cs();
            sendData.dataLength = (uint)data.Length;

            sendData.dataBuffer = new byte[data.Length];
            Array.Copy(data, sendData.dataBuffer, data.Length);

            if (SendBulkOutPacket(ref sendData, ref bytesWritten) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Frames flow here from QSPI_ImageProc to the two read methods. The queue is created in
        /// sensor_spi_image_input_enable, which must run before either reader.
        /// </summary>
        ConcurrentQueue<QSPI_ImageInfoData> QSPI_ImageInfoData_Queue;
        Thread QSPI_Image_Process_Thread;
        UInt32 Image_Width;
        UInt32 Image_Height;
        UInt32 Image_Bpp;
        byte[] ImageData;
        /// <summary>
        /// Set by sensor_spi_image_input_disable. Both the image loop and the retry loop in
        /// ReadImage check it, so a stop request also cuts a pending wait short.
        /// </summary>
        bool QSPI_Image_Process_Stop;

        /// <summary>
        /// Polls the two-argument ReadImage up to 8000 times until a call returns a nonzero count,
        /// or until a stop is requested. It succeeds only if at least header_size bytes arrived;
        /// with a header of 28, a 20-byte read returns false even though data came.
        /// </summary>
        public bool ReadImage(byte[] image, UInt32 length, ref UInt32 bytesRead)
        {
            UInt32 read_no_cnt = 0;
            do
            {
                ReadImage(image, ref bytesRead);
                if (bytesRead != 0)
                    break;
                read_no_cnt++;
            } while (read_no_cnt != 8000 && QSPI_Image_Process_Stop == false); //break when timeout is triggered

            return (bytesRead >= header_size);
        }

        /// <summary>
        /// Opens in FX3 mode with the given height and a pack count of 1, and keeps the current
        /// header_size.
        /// </summary>
        public bool Open(UInt32 width, UInt32 height, UInt32 bpp)
        {
            if (PCI_LibUSB_Open(platformGuid, width, height, bpp, OPEN_FX3, 8, 0, 1) != 0)
                return false;

            Image_Width = width;
            Image_Height = height;
            Image_Bpp = bpp;

            IsOpened = true;
             
            return true; 
        }

        /// <summary>
        /// Same as the three-argument Open, but also replaces header_size.
        /// </summary>
        public bool Open(UInt32 width, UInt32 height, UInt32 bpp, UInt32 usb_header_size)
        {
            if (PCI_LibUSB_Open(platformGuid, width, height, bpp, OPEN_FX3, 8, 0, 1) != 0)
                return false;

            Image_Width = width;
            Image_Height = height;
            Image_Bpp = bpp;
            header_size = usb_header_size;

            IsOpened = true;
            return true;
        }

        /// <summary>
        /// Sets how far the data lanes are shifted within each expanded byte, for both
        /// QSPI_bit_split and QSPI_bit_combine. The field is public static, so a change affects
        /// every instance.
        /// </summary>
        public static int GPIF_DATA_BUS_SHIFT_BITS = 0;
        public static UInt32 OPEN_FX2 = 0;
        public static UInt32 OPEN_FX3 = 1;
        /// <summary>
        /// Status values returned by SendControlVenderCommand_Get_QSPI_Status; only MASTER_READY
        /// and SLAVE_READY count as a successful open.
        /// </summary>
        public static byte QSPI_DEVICE_STATUS_NOT_READY = 0;
        public static byte QSPI_DEVICE_STATUS_MASTER_READY = 1;
        public static byte QSPI_DEVICE_STATUS_SLAVE_READY = 2;

        /// <summary>
        /// Passes height * 8 to the library (a height of 480 becomes 3840) but stores the unscaled
        /// height. It then asks the device for its QSPI status and returns that status byte, so the
        /// caller learns which ready state was reported. It returns NOT_READY if the open fails or
        /// the status is any other value.
        /// </summary>
        public byte QSPI_DeviceOpen(UInt32 width, UInt32 height, UInt32 bpp, UInt32 usb_header_size, UInt32 pack_num)
        {
            if (PCI_LibUSB_Open(platformGuid, width, height * 8, bpp, OPEN_FX3, 8, 0, pack_num) != 0)
                return QSPI_DEVICE_STATUS_NOT_READY;

            byte device_status = SendControlVenderCommand_Get_QSPI_Status();

            if ((device_status != QSPI_DEVICE_STATUS_MASTER_READY) && (device_status != QSPI_DEVICE_STATUS_SLAVE_READY))
                return QSPI_DEVICE_STATUS_NOT_READY;

            Image_Width = width;
            Image_Height = height;
            Image_Bpp = bpp;
            header_size = usb_header_size;

            IsOpened = true;
            return device_status;
        }

        /// <summary>
        /// Forwards spi_mode as the seventh open argument; otherwise it follows the pack_num
        /// overload.
        /// </summary>
        public byte QSPI_DeviceOpen(UInt32 width, UInt32 height, UInt32 bpp, UInt32 usb_header_size, UInt32 pack_num, UInt32 spi_mode)
        {
            if (PCI_LibUSB_Open(platformGuid, width, height * 8, bpp, OPEN_FX3, 8, spi_mode) != 0)
                return QSPI_DEVICE_STATUS_NOT_READY;

            byte device_status = SendControlVenderCommand_Get_QSPI_Status();

            if ((device_status != QSPI_DEVICE_STATUS_MASTER_READY) && (device_status != QSPI_DEVICE_STATUS_SLAVE_READY))
                return QSPI_DEVICE_STATUS_NOT_READY;

            Image_Width = width;
            Image_Height = height;
            Image_Bpp = bpp;
            header_size = usb_header_size;

            IsOpened = true;
            return device_status;
        }

        /// <summary>
        /// IsOpened stays true if PCI_Close reports an error.
        /// </summary>
        public bool Close()
        {
            if (PCI_Close() != 0)
                return false;

            IsOpened = false;
            return true;
        }

        /// <summary>
        /// Forwards the flag to SetReadImageWithHeader; the return value is always true.
        /// </summary>
        public bool GetFrameHeader(bool en)
        {
            SetReadImageWithHeader(en);
            return true;
        }

        #region Sensor register write/read
        /// <summary>
        /// Succeeds only if the I2C call returns 0 and reports exactly one register written.
        /// </summary>
        public bool sensor_write_register(byte address, UInt32 data)
        {
            UInt32 written = 0;

            if ((WriteRegisterViaI2C(address, ref data, 1, ref written) != 0) || (1 != written))
                return false;

            return true;
        }

        /// <summary>
        /// Same as sensor_write_register, with a 16-bit register address.
        /// </summary>
        public bool sensor_write_addr16_register(UInt16 address, UInt32 data)
        {
            UInt32 written = 0;

            if ((WriteRegisterViaI2C(address, ref data, 1, ref written) != 0) || (1 != written))
                return false;

            return true;
        }

        /// <summary>
        /// Returns false on any nonzero status from SetI2cSlaveID.
        /// </summary>
        public bool SetSlaveID(UInt32 ID)
        {
            if (SetI2cSlaveID(ID, 1) != 0)
                return false;
            return true;
        }

        /// <summary>
        /// registers[0] holds addresses and registers[1] holds values at the same index;
        /// registers[1] needs at least as many entries. An address of -1 means wait registers[1][i]
        /// milliseconds instead. For example, {0x3000,-1,0x3002} with {5,10,7} writes 5, waits 10
        /// ms, then writes 7. Addresses are cut to 16 bits. The first failure returns false, and
        /// writes made before it stay applied.
        /// </summary>
        public bool sensor_write_addr16_registers(ref List<int>[] registers)
        {
            for (int i = 0; i < registers[0].Count; i++)
            {
                if (registers[0][i] == -1)
                {
                    Thread.Sleep(registers[1][i]);
                    continue;
                }

                UInt16 address = (UInt16)(registers[0][i]);
                UInt32 data = (UInt32)registers[1][i];
                UInt32 written = 0;

                if ((WriteRegisterViaI2C(address, ref data, 1, ref written) != 0) || (1 != written))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// data is reset to 0 before the read. Success needs status 0 and exactly one register
        /// read.
        /// </summary>
        public bool sensor_read_register(byte address, ref UInt32 data)
        {
            UInt32 read = 0;
            data = 0;

            if ((ReadRegisterViaI2C(address, ref data, 1, ref read) != 0) || (1 != read))
                return false;

            return true;
        }

        /// <summary>
        /// Same as sensor_read_register, with a 16-bit register address.
        /// </summary>
        public bool sensor_read_addr16_register(UInt16 address, ref UInt32 data)
        {
            UInt32 read = 0;
            data = 0;

            if ((ReadRegisterViaI2C(address, ref data, 1, ref read) != 0) || (1 != read))
                return false;

            return true;
        }

        #endregion

        #region Control command request
        /// <summary>
        /// Returns the first reply byte, which starts as 0; the control transfer's return code is
        /// not consulted.
        /// </summary>
        public byte SendControlVenderCommand_Get_USB_Speed()
        {
            byte[] data = new byte[1];
            UInt32 bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();


            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.DEVICE_TO_HOST;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_QSPI_GET_USB_INFO;
            req.ui32Index = 0;
            req.ui32Value = (UInt32)0x300;
            req.pDataBuffer = data;
            req.ui32DataLength = 1;

            SendRequestThoughControlPipe(ref req, ref bytesReturned);
            return data[0];
        }

        /// <summary>
        /// The reply byte is preset to 0, which equals QSPI_DEVICE_STATUS_NOT_READY if the device
        /// writes nothing back.
        /// </summary>
        public byte SendControlVenderCommand_Get_QSPI_Status()
        {
            byte[] data = new byte[1];
            UInt32 bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();

            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.DEVICE_TO_HOST;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_QSPI_GET_STATUS;
            req.ui32Index = (UInt32)0;
            req.ui32Value = (UInt32)0;
            req.pDataBuffer = data;
            req.ui32DataLength = 1;
            data[0] = (byte)0;

            SendRequestThoughControlPipe(ref req, ref bytesReturned);
            return data[0];
        }

        /// <summary>
        /// Sends lines_per_buf in the request value and a two-byte payload of bus width then bits
        /// per pixel. It returns the control pipe status, with 0 used as success elsewhere in this
        /// class.
        /// </summary>
        public UInt32 SendControlVenderCommand_Set_QSPI_Config(byte bus_width, UInt32 lines_per_buf, byte imgBpp)
        {
            byte[] data = new byte[2];
            UInt32 bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();

            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.HOST_TO_DEVICE;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_QSPI_SET_PARAMETERS;
            req.ui32Index = (UInt32)0;
            req.ui32Value = lines_per_buf;
            req.pDataBuffer = data;
            data[0] = bus_width;
            data[1] = imgBpp;
            req.ui32DataLength = (UInt32)(data.Length);

            return SendRequestThoughControlPipe(ref req, ref bytesReturned);
        }

        /// <summary>
        /// Sends the option as a one-byte payload with value and index set to 0.
        /// </summary>
        public UInt32 SendControlVenderCommand_Set_Soft_Reset(byte option)
        {
            byte[] data = new byte[1];
            UInt32 bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();

            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.HOST_TO_DEVICE;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_SET_RESET_CONFIG;
            req.ui32Index = (UInt32)0;
            req.ui32Value = (UInt32)0;
            req.pDataBuffer = data;
            data[0] = option;
            req.ui32DataLength = 1;

            return SendRequestThoughControlPipe(ref req, ref bytesReturned);
        }

        /// <summary>
        /// Uses the same one-byte layout as the soft reset request, with a different request code.
        /// </summary>
        public UInt32 SendControlVenderCommand_Set_Debug_Info_Req(byte option)
        {
            byte[] data = new byte[1];
            UInt32 bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();

            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.HOST_TO_DEVICE;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_QSPI_INFO_REQ;
            req.ui32Index = (UInt32)0;
            req.ui32Value = (UInt32)0;
            req.pDataBuffer = data;
            data[0] = option;
            req.ui32DataLength = 1;

            return SendRequestThoughControlPipe(ref req, ref bytesReturned);
        }

        /// <summary>
        /// Only the low four bits of phase are used; they land in bits 4 to 7 of a fixed base
        /// value. Phase 5 gives 0x50 and a value of 0xF853, while phase 0x12 keeps only 0x2 and
        /// gives 0xF823. The one-byte payload stays zero.
        /// </summary>
        public UInt32 SendControlVenderCommand_Set_PIBDllCoreClockPhase(UInt32 phase)
        {
            byte[] data = new byte[1];
            UInt32 bytesReturned = 0;
            UInt32 value;

            value = (UInt32)(0xF803 | ((phase << 4) & 0xF0));

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();
            req.ui32TransferDirection = (UInt32)USB_TRANSFER_DIRECTION.HOST_TO_DEVICE;
            req.ui32Request = (UInt32)VEND_REQUEST.VEND_REQUEST_I2C_WRITE;
            req.ui32Index = (UInt32)0;
            req.ui32Value = value;
            req.pDataBuffer = data;
            req.ui32DataLength = 1;

            return SendRequestThoughControlPipe(ref req, ref bytesReturned);
        }
        #endregion

        #region Bulk data funtions

        /// <summary>
        /// Builds the 12-byte packet header. Byte 1 is the access type (this class uses 0 for
        /// writes and 1 for reads). Byte 3 is the command length, truncated to 8 bits. Bytes 4 to 7
        /// hold the data length in little-endian order, so 0x1234 becomes 34 12 00 00. All other
        /// bytes are 0.
        /// </summary>
        private byte[] bulk_out_header_get(byte access_type, int cmd_len, int data_len)
        {
            byte[] bytes = new byte[]
            {
            0,access_type, 0, (byte) ( cmd_len),
            (byte)(data_len & 0xff), (byte)((data_len >> 8) & 0xff), (byte)((data_len >> 16) & 0xff), (byte)((data_len >> 24) & 0xff),
            0,0,0,0
            };

            return bytes;
        }

        /// <summary>
        /// Expands each input byte into 8 / bus_width output bytes, most significant group first.
        /// Each output byte carries bus_width bits on the low lanes, combined with defaultSignals.
        /// The loop runs until bit_data is full, so data must hold at least bit_data.Length /
        /// unit_cnt bytes.
        /// </summary>
        public void QSPI_bit_split(byte[] data, byte[] bit_data, int bus_width)
        {
            int in_cnt = 0, i = 0;
            int out_cnt = 0;
            int unit_cnt = 8 / bus_width; //원본 데이터를 전부 비트 쪼개기 후 들어가는 바이트 갯수 
            byte defaultSignals = (byte)((0xf) << GPIF_DATA_BUS_SHIFT_BITS);

            // clear data bus bits first
            defaultSignals &= (byte)(~((0x1 << (bus_width + GPIF_DATA_BUS_SHIFT_BITS)) - 1));

            while (out_cnt < bit_data.Length)
            {
                int ch = data[in_cnt];
                ch <<= GPIF_DATA_BUS_SHIFT_BITS;
                for (i = 0; i < unit_cnt; i++)
                {
                    // Writes groups from the end of the slot backward. With bus width 4 and input
                    // byte 0xB4, i=0 stores 0xB4 at the second slot and i=1 stores 0x0B at the
                    // first, so the lanes carry B and then 4.
                    bit_data[out_cnt + (unit_cnt - i - 1)] = (byte)((ch >> (i * bus_width)) | defaultSignals);
                }
                in_cnt++;
                out_cnt += unit_cnt;
            }
        }

        /// <summary>
        /// Reverses QSPI_bit_split. Starting at in_buf_index and stopping before the absolute index
        /// in_buf_valid_len, it masks each byte's lane bits and shifts them into a pixel, most
        /// significant first. Every Image_Bpp / bus_width samples make one pixel: bpp 10 on width 2
        /// joins five 2-bit samples. It returns the pixel count, or 0 for an unsupported width.
        /// </summary>
        public UInt32 QSPI_bit_combine(byte[] in_buf, UInt32 in_buf_index, byte[] out_buf, int bus_width, UInt32 in_buf_valid_len)
        {
            UInt32 i;
            UInt32 cnt = 0, out_buf_len = 0;
            UInt32 unit_cnt = (UInt32)Image_Bpp / (UInt32)bus_width;  //원본 데이터를 전부 비트 합치기 한 후 데이터 갯수
            UInt16 temp16 = 0;
            byte rem_pos, clear_mask;
            // Above 8 bpp each pixel takes two bytes, so out_buf holds Length / 2 pixels; with an
            // odd length, the last byte is not written.
            ushort[] temp16_buf = new ushort[(out_buf.Length >> 1)];

            switch (bus_width)
            {
                case 1:
                    // With a shift of 0, flag value 1 reads bit 1 and flag value 0 reads bit 0.
                    rem_pos = (byte)((spi_spec_miso_mosi) + GPIF_DATA_BUS_SHIFT_BITS); // remainder add position (who gets miso/mosi from data[4-7])
                    clear_mask = (byte)(1 << rem_pos); // left extra bits cleaner
                    break;
                case 2:
                    rem_pos = (byte)(GPIF_DATA_BUS_SHIFT_BITS);
                    clear_mask = (byte)((3) << rem_pos);
                    break;
                case 4:
                    rem_pos = (byte)(GPIF_DATA_BUS_SHIFT_BITS);
                    clear_mask = (byte)((0xf) << rem_pos);
                    break;
                default:
                    return 0;
            }

            for (i = in_buf_index; i < in_buf_valid_len; i++)
            {
                temp16 <<= bus_width;
                temp16 = (UInt16)(temp16 | ((in_buf[i] & clear_mask) >> rem_pos));

                cnt++;
                if (cnt == unit_cnt)
                {
                    // Combining stops as soon as the output is full, even if more input remains.
                    if (Image_Bpp > 8)
                    {
                        temp16_buf[out_buf_len++] = temp16;
                        if (out_buf_len == temp16_buf.Length)
                            break;
                    }
                    else
                    {
                        out_buf[out_buf_len++] = (byte)temp16;
                        if (out_buf_len == out_buf.Length)
                            break;
                    }
                    cnt = 0;
                    temp16 = 0;
                }
            }

            if (Image_Bpp > 8)
            {
                // Copies the 16-bit pixels in host memory order, which is little-endian on common
                // PCs. The whole temporary array is copied, so unfilled pixels become zeros.
                Buffer.BlockCopy(temp16_buf, 0, out_buf, 0, temp16_buf.Length << 1);
            }

            return out_buf_len;
        }

        /// <summary>
        /// A null command yields null; otherwise the result is Length * 8 / bus_width bytes, so a
        /// 3-byte command on width 1 becomes 24 bytes.
        /// </summary>
        private byte[] qspi_command_get(byte[] cmd, int bus_width)
        {
            if (cmd == null)
                return null;

            byte[] new_bytes = new byte[cmd.Length * (8 / bus_width)];

            QSPI_bit_split(cmd, new_bytes, bus_width);

            return new_bytes;
        }

        /// <summary>
        /// Same expansion as qspi_command_get, applied to the data part.
        /// </summary>
        private byte[] qspi_data_get(byte[] data, int bus_width)
        {
            if (data == null)
                return null;

            byte[] new_bytes = new byte[data.Length * (8 / bus_width)];

            QSPI_bit_split(data, new_bytes, bus_width);

            return new_bytes;
        }

        /// <summary>
        /// Sends only the first valid_len source bytes as data, with no command. For example,
        /// valid_len 100 on width 4 expands to 200 bytes plus the 12-byte header.
        /// </summary>
        public bool QSPI_image_send(byte[] org_data, int valid_len, int bus_width)
        {
            int bytes_len = 0;
            byte[] new_data1 = new byte[valid_len * (8 / bus_width)];

            QSPI_bit_split(org_data, new_data1, bus_width);

            byte[] header_bytes = bulk_out_header_get(0, 0, new_data1.Length);
            Buffer.BlockCopy(header_bytes, 0, bulk_out_buffer, bytes_len, header_bytes.Length);
            bytes_len += header_bytes.Length;

            Buffer.BlockCopy(new_data1, 0, bulk_out_buffer, bytes_len, new_data1.Length);
            bytes_len += new_data1.Length;

            if (BulkOut(bulk_out_buffer) == false)
            {
                debugMsg_send("QSPI_image_send:bulk out FAIL");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The command and data can use different widths, and either can be null; each part's
        /// expanded length goes into the header, followed by the bytes back to back.
        /// </summary>
        public bool QSPI_write(byte[] org_cmd, byte[] org_data, int bus_width, int cmd_bus_width)
        {
            int bytes_len = 0;
            byte[] new_cmd = null, new_data;

            new_cmd = qspi_command_get(org_cmd, cmd_bus_width);
            new_data = qspi_data_get(org_data, bus_width);

            int new_cmd_len = (new_cmd == null) ? 0 : (new_cmd.Length);
            int new_data_len = (new_data == null) ? 0 : (new_data.Length);

            byte[] header_bytes = bulk_out_header_get(0, new_cmd_len, new_data_len);
            Buffer.BlockCopy(header_bytes, 0, bulk_out_buffer, bytes_len, header_bytes.Length);
            bytes_len += header_bytes.Length;

            if (new_cmd != null)
            {
                Buffer.BlockCopy(new_cmd, 0, bulk_out_buffer, bytes_len, new_cmd.Length);
                bytes_len += (new_cmd.Length);
            }
            if (new_data != null)
            {
                Buffer.BlockCopy(new_data, 0, bulk_out_buffer, bytes_len, new_data.Length);
                bytes_len += new_data.Length;
            }
            if (BulkOut(bulk_out_buffer) == false)
            {
                debugMsg_send("QSPI_write:bulk out FAIL");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a read header holding the command and the expected expanded reply length, then
        /// waits through ReadImage for header_size plus that length. data_len 4 on width 1 expects
        /// 32 bytes, so the buffer is 28 + 32 = 60 with the default header. org_cmd must not be
        /// null here. With comb_en false, it returns the raw trimmed reply; otherwise it returns
        /// data_len bytes combined using Image_Bpp from Open.
        /// </summary>
        public byte[] QSPI_read(byte[] org_cmd, int data_len, int bus_width, int cmd_bus_width, bool comb_en)
        {
            UInt32 bytes_read = 0;
            int bytes_len = 0;
            int new_data_len = data_len * (8 / bus_width);
            string strDebug_msgs = "Read data = ";

            byte[] new_bytes = qspi_command_get(org_cmd, cmd_bus_width);

            byte[] header_bytes = bulk_out_header_get(1, new_bytes.Length, new_data_len);
            Buffer.BlockCopy(header_bytes, 0, bulk_out_buffer, bytes_len, header_bytes.Length);
            bytes_len += header_bytes.Length;

            Buffer.BlockCopy(new_bytes, 0, bulk_out_buffer, bytes_len, new_bytes.Length);
            bytes_len += (new_bytes.Length);

            if (BulkOut(bulk_out_buffer) == false)
            {
                debugMsg_send("QSPI_read:bulk out FAIL");
                return null;
            }

            bulk_in_buffer = new byte[header_size + new_data_len];

            if (ReadImage(bulk_in_buffer, (uint)(bulk_in_buffer.Length), ref bytes_read) == false)
            {
                debugMsg_send("ReadBulkData timeout");
                return null;
            }

            // ReadImage succeeded, so bytes_read is at least header_size and the subtraction below
            // cannot wrap.
            if (bulk_in_buffer.Length != bytes_read)
                Array.Resize(ref bulk_in_buffer, (int)bytes_read);
            Console.WriteLine("Read count = " + bytes_read);
            if (comb_en == false)
            {
                return bulk_in_buffer;
            }
            else
            {
                byte[] r_data = new byte[(data_len)];

                QSPI_bit_combine(bulk_in_buffer, 0, r_data, bus_width, bytes_read - header_size);

                // Prints the combined values only for results under 10 bytes.
                if (r_data.Length < 10)
                {
                    for (int i = 0; i < r_data.Length; i++)
                    {
                        strDebug_msgs += r_data[i];
                        strDebug_msgs += ", ";
                    }

                    Console.WriteLine(strDebug_msgs);
                }
                return r_data;
            }
        }

        #endregion

        #region Generic

        /// <summary>
        /// Fills the first 12 bytes of the packet buffer. Byte 1 is 0x10, since the second term
        /// adds nothing. The frequency in kHz goes little-endian into bytes 8 to 11, so 10000
        /// becomes 10 27 00 00. A failure is only logged.
        /// </summary>
        public void sensor_spi_clock_init(int spi_freq_khz)
        {
            Array.Clear(bulk_out_buffer, 0, 12);
            bulk_out_buffer[1] = (byte)((1 << 4) | (0 << (4 + 2)));
            bulk_out_buffer[8] = (byte)(spi_freq_khz & 0xff);
            bulk_out_buffer[9] = (byte)((spi_freq_khz >> 8) & 0xff);
            bulk_out_buffer[10] = (byte)((spi_freq_khz >> 16) & 0xff);
            bulk_out_buffer[11] = (byte)((spi_freq_khz >> 24) & 0xff);

            if (BulkOut(bulk_out_buffer) == false)
            {
                debugMsg_send("sensor_spi_clock_init:bulk out FAIL");
                return;
            }
        }

        /// <summary>
        /// Order matters: clock packet first, then header mode on, image reassembly off, and
        /// finally Run.
        /// </summary>
        public void sensor_spi_enable(int spi_freq_khz)
        {
            //Send Control/bulkmodei out packet to enable the SPI clock
            sensor_spi_clock_init(spi_freq_khz);

            GetFrameHeader(true);
            SetImageReassemble(0);
            Run();
        }

        public void sensor_spi_disable()
        {
            // Call PXI function to stop read thread
            Stop();
        }
        #endregion

        #region PXI Image input version

        /// <summary>
        /// Runs on the image thread. Example sizes for 640x480 at 8 bpp on width 4: each pixel is 2
        /// bus samples, the raw frame is 614400 bytes, and the combined frame is 307200 bytes. Each
        /// ReadImage success of exactly the raw size is combined and queued with its length as
        /// status. Any other nonzero size is queued as ERR_STATUS_DATA_LEN with a proportionally
        /// sized partial image. When the stop flag is seen, it clears the thread reference and
        /// calls Stop.
        /// </summary>
        private void QSPI_ImageProc()
        {
            UInt32 wait_no_cnt = 0;
            UInt32 img_size = 0;

            // Rounds up to whole bytes, so bpp 10 gives 2 and bpp 8 gives 1; the line below counts
            // bus samples per pixel, so bpp 10 on width 2 gives 5.
            UInt32 bytes_per_image_pixel = (Image_Bpp + 7) / 8;//극단적인 경우 1bit한장에 몰려있는거 방지하려고 
            UInt32 bytes_per_spi_pixel = Image_Bpp / (UInt32)spi_bus_width;

            UInt32 valid_img_size = Image_Width * Image_Height * bytes_per_spi_pixel;//spi 나온 데이터 전체 길이 

            UInt32 comb_image_size = Image_Width * Image_Height * bytes_per_image_pixel;//비트 합쳐진 후 이미지의 길이 

            ImageData = new byte[valid_img_size + header_size];
            Thread.Sleep(10);

            Run();
            while (true)
            {
                if (QSPI_Image_Process_Stop == true)
                    break;

                if (ReadImage(ImageData, (UInt32)(ImageData.Length), ref img_size) == false)
                {
                    if (img_size == 0)
                    {
                        // The counter is reset on each successful read.
                        wait_no_cnt++;
                    }
                    continue;
                }
                wait_no_cnt = 0;

                // ReadImage has already ensured img_size is at least header_size, so this cannot
                // underflow.
                UInt32 img_data_len = img_size - header_size;

                // A header-only read queues nothing.
                if (img_data_len != 0)
                {
                    if (img_data_len == valid_img_size) //원본 이미지 사이즈와 동일
                    {
                        QSPI_ImageInfoData img_data = new QSPI_ImageInfoData();
                        byte[] image_array = new byte[comb_image_size];

                        QSPI_bit_combine(ImageData, 0, image_array, spi_bus_width, img_data_len);

                        img_data.image_data_array = image_array;
                        img_data.error_status = image_array.Length;

                        QSPI_ImageInfoData_Queue.Enqueue(img_data);
                    }
                    else
                    {
                        QSPI_ImageInfoData img_data = new QSPI_ImageInfoData();
                        UInt32 temp_data_len = img_data_len;
                        img_data.error_status = QSPI_ImageInfoData.ERR_STATUS_DATA_LEN;

                        if (ImageData.Length >= temp_data_len)
                        {
                            // Scales the sample count to pixel bytes: 1000 samples at bpp 8 on
                            // width 4 give 1000 * 1 / 2 = 500 bytes.
                            byte[] image_array = new byte[(img_data_len * bytes_per_image_pixel / bytes_per_spi_pixel)];

                            QSPI_bit_combine(ImageData, 0, image_array, spi_bus_width, temp_data_len);

                            img_data.image_data_array = image_array;
                        }

                        QSPI_ImageInfoData_Queue.Enqueue(img_data);
                    }
                }
            }
            QSPI_Image_Process_Thread = null;

            Stop();
        }

        #region PXI Image input version
        /// <summary>
        /// Written by sensor_spi_image_input_enable before the image thread starts, and read by
        /// that thread.
        /// </summary>
        private int spi_bus_width = 1;
        private int spi_spec_miso_mosi = 1;// 0: miso/mosi at data1/data7, 1: miso/mosi at data0/data4

        /// <summary>
        /// Only affects the width-1 case in QSPI_bit_combine.
        /// </summary>
        public void sensor_spi_use_miso_mosi(bool spec_miso_mosi)
        {
            spi_spec_miso_mosi = (spec_miso_mosi == true) ? 1 : 0;
        }

        /// <summary>
        /// Needs Open first, because it uses the stored width and bpp. It sends the
        /// lines-per-buffer setting and format to the device, enables headers, turns reassembly off
        /// and clears the stop flag. A new queue replaces the old one, dropping any frames still
        /// waiting, and the image thread starts.
        /// </summary>
        public void sensor_spi_image_input_enable(byte bus_width)
        {
            UInt32 lines_per_buff = max_lines_in_FX3_buffer(Image_Width, bus_width, Image_Bpp);
            spi_bus_width = bus_width;
            SendControlVenderCommand_Set_QSPI_Config(bus_width, lines_per_buff, (byte)Image_Bpp);
            GetFrameHeader(true);
            SetImageReassemble(0);

            QSPI_Image_Process_Stop = false;
            QSPI_ImageInfoData_Queue = new ConcurrentQueue<QSPI_ImageInfoData>();
            QSPI_Image_Process_Thread = new Thread(QSPI_ImageProc);
            QSPI_Image_Process_Thread.Start();
        }

        /// <summary>
        /// Only raises the flag; the thread exits after its current ReadImage retry loop sees it.
        /// </summary>
        public void sensor_spi_image_input_disable()
        {
            QSPI_Image_Process_Stop = true;
        }
        /// <summary>
        /// Returns 0 and leaves image unchanged when nothing is queued. Otherwise it returns the
        /// frame's status (its byte length, or -1), and with -1 the image may be null.
        /// </summary>
        public int sensor_spi_read_image(ref byte[] image)
        {
            if (QSPI_ImageInfoData_Queue.Count == 0)
                return QSPI_ImageInfoData.ERR_STATUS_NO_IMAGE;

            //통신 쪽에서 현재 3개가 한번에 왔음. queue push하는 속도가 Dequeue하는 속도보다 빨라서 Queue에 3개가 쌓일 수는 있을 거 같으나 
            //queue isn't full고 하더라도 Qeueue에 item이 없을 때 dequeue를 호출하지 않도록 the count check를 해줘야
            //이것을 추가해야 한다. 클라이언트는 invalid data에도 이 함수를 매번 호출하니깐 성능이 떨어짐

            QSPI_ImageInfoData data;
            if (QSPI_ImageInfoData_Queue.TryDequeue(out data) == false)
            {
                Console.WriteLine("Error happen in QSPI_ImageInfoData_Queue.TryDequeue");
                return QSPI_ImageInfoData.ERR_STATUS_NO_IMAGE;
            }
            image = data.image_data_array;
            return data.error_status;
        }

        /// <summary>
        /// Same as sensor_spi_read_image, but hands back the whole record.
        /// </summary>
        public int sensor_spi_read_image_info(ref QSPI_ImageInfoData info)
        {
            if (QSPI_ImageInfoData_Queue.Count == 0)
                return QSPI_ImageInfoData.ERR_STATUS_NO_IMAGE;

            if (QSPI_ImageInfoData_Queue.TryDequeue(out info) == false)
            {
                Console.WriteLine("Error happen in QSPI_ImageInfoData_Queue.TryDequeue");
                return QSPI_ImageInfoData.ERR_STATUS_NO_IMAGE;
            }

            return info.error_status;
        }

        /// <summary>
        /// Divides a budget of 32736 bytes by the line size (pixels * bpp / bus_width), then drops
        /// lines until the total is a multiple of 16. For 650 pixels at bpp 8 on width 4, a line is
        /// 1300 bytes: 25 lines give 32500, which is not a multiple of 16, so it settles on 24
        /// lines (31200 bytes). Lines larger than the budget give 0.
        /// </summary>
        public static UInt32 max_lines_in_FX3_buffer(UInt32 pixels_per_line, byte bus_width, UInt32 bpp)
        {
            UInt32 lines_per_1024x8 = (1024 * 32 - 32) / ((pixels_per_line * bpp / bus_width));
            UInt32 bytes_per_len = pixels_per_line * bpp / bus_width * lines_per_1024x8;

            //Need to 16byte aligned
            while ((bytes_per_len % 16) != 0)
            {
                lines_per_1024x8--;
                bytes_per_len = pixels_per_line * bpp / bus_width * lines_per_1024x8;
            }

            return lines_per_1024x8;
        }



        #endregion

        #endregion

        #region Low-level functions
        /// <summary>
        /// data must be non-null, because its length sets the transfer size. bytesReturned is
        /// overwritten with data.Length after the call, whatever the transfer reported; the return
        /// value is the control pipe status.
        /// </summary>
        public UInt32 SendControlVenderCommand(UInt32 dir, UInt32 request, UInt32 index, UInt32 value, ref byte[] data, ref UInt32 bytesReturned)
        {
            UInt32 ret;

            bytesReturned = 0;

            SVendorRequestParameters_cs req = new SVendorRequestParameters_cs();

            req.ui32TransferDirection = dir;
            req.ui32Request = request;
            req.ui32Index = index;
            req.ui32Value = value;
            req.pDataBuffer = data;
            req.ui32DataLength = (uint)data.Length;

            ret = SendRequestThoughControlPipe(ref req, ref bytesReturned);
            bytesReturned = (uint)data.Length;
            return ret;
        }
        #endregion
    }
}
