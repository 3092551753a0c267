using System;
using System.Threading;
using lanberen;

namespace DeviceWrapperLib
{
	/// <summary>
	/// Class <c>DeviceWrapper</c> is a wrapper class for i2c & bulk out/in write/read operation
	/// </summary>
	public class DeviceWrapper
	{
        public const string VERSION = "20190321";

        /* log callback to be used if there is tracing requirement */
        protected Action<string> log;

        //////  Protected Variables  //////

        /** @var  CPciMCppBridge pxiPciWrapper
   @brief This is a C# interface to Platform Driver through Managed C++ Bridge
   */
        protected CPciMCppBridge pxiPciWrapper;
        /** @var  uint imageWidth
        @brief This is the width of the image in pixels
        */
        protected uint imageWidth;
        /** @var  uint imageHeight
         @brief This is the height of the image in pixels
         */
        protected uint imageHeight;

        /* number of memory banks in device, set when constructor is called */
        private int bank_count;

        /* state flag if the run() is called */
        private bool is_running;

        /* state flag if the open() is called */
        private bool is_open;

        /* state flag if the burst read is in progress */
        private bool burst_read_flag = false;

        /* state flag if the burst write is in progress */
        private bool burst_write_flag = false;

        public static void Main(string[] argv)
        {
            // Four banks are assumed for the sensor used in this self-test.
            DeviceWrapper device = new DeviceWrapper(4);
            // Asks for a 30 x 30 image at 8 bpp. ReadImage would then expect 900 bytes per frame.
            if (!device.Open(30, 30, 8))
            {
                Console.WriteLine("Fail to open the device");
            }
            else
            {
                /* open the camera need some delay */
                Thread.Sleep(10);

                Console.Clear();

                uint pid = 0;
                uint pid2 = 0;

                /* read PID by register */
                device.ReadRegister(0, ref pid);
                // The product id is split over registers 0 and 1 and is printed as two hex bytes.
                device.ReadRegister(1, ref pid2);
                Console.WriteLine(String.Format("PID = {0:X2}, {1:X2}",
                    pid, pid2));

                /* bulk out */
                byte[] data = new byte[256];
                // A 0 to 255 ramp makes dropped or reordered bytes easy to spot on the device
                // side.
                for (int i = 0; i < data.Length; ++i)
                {
                    data[i] = (byte)i;
                }

                if (device.BulkOut(data))
                {
                    Console.WriteLine("Test bulk out success");
                }
                else
                {
                    // The previous console colour is restored after printing the error in red.
                    var color = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Test bulk out fail");
                    Console.ForegroundColor = color;
                }

                /* interrupt in */

                byte[] interrupt = new byte[8];

                /* be aware that endpoint number is not 1 */
                if (device.InterruptIn(interrupt, 0x81))
                {
                    Console.WriteLine("Test interrupt in success");
                    for (int i = 0; i < interrupt.Length; ++i)
                    {
                        Console.Write((int)interrupt[i]);
                        Console.Write(" ");
                    }
                    Console.WriteLine();
                }
                else
                {
                    var color = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Test interrupt in fail");
                    Console.ForegroundColor = color;
                }
            }

            Console.WriteLine("End test, press any key to exit");
            Console.ReadKey();
            // The device is closed even if Open failed. When DebugFlag is set, this Close throws.
            device.Close();
        }

        /* If sensor's registers is out of page 0, you can write the bank address in the 
         * device as soon as the bank you want to write is changed.
         */
        protected byte BANK_ADDR = 0x7F;

        /* Device need to change i2c slave id to write the 16bit register or the others */
        protected int RW_DATA_ID = 0x8100;

        /* GPIO need to open two register, one is 0x800F and one is mask informatin.
         * Mask information is different in different platform. 
         */
        protected ushort GPIO_ID = 0x800F;
        /* SPI_RX information */
        protected ushort SET_SPI_RX_DMA_LEN = 0x8000;// Length = n x 1024
        protected ushort START_SPI_BURST_READ = 0x8001;
        protected ushort STOP_SPI_BURST_READ = 0x8002;
        protected ushort SET_SPI_TX_DMA_LEN = 0x9000;// Length = n x 1024
        protected ushort START_SPI_BURST_WRITE = 0x9001;
        protected ushort STOP_SPI_BURST_WRITE = 0x9002;
        protected ushort WRITE_IMG = 0x9003;
        /* debug information register, used with the Cypress demo firmware.
         * 
         * Also, the register may need other parameters to trigger.
         */
        protected ushort DEBUG_COMMAND_0 = 0x8010;
        protected ushort DEBUG_COMMAND_1 = 0x8011;
        protected ushort DEBUG_COMMAND_2 = 0x8012;

        /* if you need to use interrupt transfer, please backup and apply following GUID to libusb.
         * For more information, please visit libusb's web site : http://libusb.org/
         */
        protected Guid platformGuid = lanberen.CPxiGuid.GUID_OF_LIBUSB;

        /* bank_count - amount of memory banks in device*/
        public DeviceWrapper(int bank_count, Action<string> log = null)
        {
            // A device needs at least one bank, because SwitchBank(0) must stay valid.
            if (bank_count < 1)
                throw new ArgumentOutOfRangeException("Bank count can not less than 1");

            this.bank_count = bank_count;
            this.log = log;
            // The bridge is created here but not opened. Open must succeed before any transfer.
            pxiPciWrapper = new CPciMCppBridge();
        }

        /* turn on or off for the assert */
        public bool DebugFlag { private get; set; }

        /// <summary>
        /// Builds a mask of the lowest length bits. Lengths 1 to 8 are the only valid ones, because
        /// the partial register helpers work on one byte.
        /// </summary>
        protected static byte GetMask(int length)
        {
            switch (length)
            {
                case 1: return 0x01;
                case 2: return 0x03;
                case 3: return 0x07;
                case 4: return 0x0F;
                case 5: return 0x1F;
                case 6: return 0x3F;
                case 7: return 0x7F;
                case 8: return 0xFF;

                default:
                    throw new ArgumentOutOfRangeException(String.Format("Invlid length to GetMask : {0}",
                        length));
            }
        }

        /// <summary>
        /// <c>Open</c> will call SDK's Open function to open the marvin device
        /// </summary>
        /// <param width=30 height=30 bpp=8>
        /// <c>param width, height, bpp</c> are the image setting parameters 
        /// while <c>width</c> stands for image width,
        /// <c>height</c> stands for image height,
        /// and <c>bpp</c> stands for byte per pixel
        /// The width and height will be used by the <c>ReadImage</c> function to check the image size.
        /// </param>
        /// <returns>Return True if the Open function is successed.</returns>
        public virtual bool Open(uint width, uint height, uint bpp)
        {
            // A repeated Open is rejected only when DebugFlag is set. Otherwise the bridge is
            // asked to open again.
            if (is_open && DebugFlag)
                throw new InvalidOperationException("Can not open the device twice");

            // A nonzero status from the bridge means failure. On failure, the image size and the
            // open flag stay as they were.
            if (pxiPciWrapper.PCI_Open(platformGuid, width, height, bpp) != 0)
            {
                return false;
            }

            // These sizes are stored only after a successful open, and ReadImage uses them to size
            // each frame.
            imageWidth = width;
            imageHeight = height;

            is_open = true;

            return true;
        }

        /// <summary>
        /// <c>Close</c> will call SDK's Close function to close the marvin device
        /// </summary>
        /// <returns>Return True if the Close function is successed.</returns>
        public virtual bool Close()
        {
            if (!is_open && DebugFlag)
                throw new InvalidOperationException("Can not close without open");

            // If the close fails, is_open stays true, so a later Close is not rejected by the
            // debug check.
            if (pxiPciWrapper.PCI_Close() != 0)
            {
                return false;
            }

            is_open = false;

            return true;
        }

        /// <summary>
        /// <c>Run</c> will call SDK's Run function to get the images sent from the device.
        /// </summary>
        /// <returns>Return True if the Run function is successed.</returns>
        public virtual bool Run()
        {
            if (is_running && DebugFlag)
                throw new InvalidOperationException("Can not run twice");

            // The running flag is set only when the bridge reports success.
            if (pxiPciWrapper.Run() != 0)
            {
                return false;
            }

            is_running = true;

            return true;
        }

        /// <summary>
        /// <c>Stop</c> will call SDK's Stop function to stops getting the images from the device.
        /// </summary>
        /// <returns>Return True if the Stop function is successed.</returns>
        public virtual bool Stop()
        {
            if (!is_running && DebugFlag)
                throw new InvalidOperationException("Can not stop without run");

            // The running flag stays set if the bridge fails to stop.
            if (pxiPciWrapper.Stop() != 0)
            {
                return false;
            }

            is_running = false;

            return true;
        }

        /// <summary>
        /// <c>SwitchBank</c> is used to switch the bank of I2C control. 
        /// In the most of the device's sensors, the bank register is 0x7F. 
        /// The one to switch the bank to 0 is to write 0 to 0x7F.
        /// You must call this function or write 0x7F address before controlling the device
        /// 
        /// However, some sensor will not use bank register to swtich the bank mode.
        /// ex. HV7131 - 
        /// PageSwitch command 0xAA will change from normal capture mode to test mode.
        /// PageMarker command 0x55 will change from test mode to pixel reconstruction mode.
        /// </summary>
        /// <param bank=0>
        /// <c>bank</c> is the bank you want to switch to. For 0x7F address, bank will be 0~3.
        /// </param>
        /// <returns>Return True if the SwitchBank function is successed.</returns>
        public virtual bool SwitchBank(int bank)
        {
            // The valid banks are 0 to bank_count - 1, as fixed in the constructor.
            if (bank < 0 || bank >= bank_count)
                throw new InvalidOperationException("Bank number is out of range");

            // The bank is selected by writing its number to BANK_ADDR, so later register accesses
            // go to that bank until it is switched again.
            return WriteRegister(BANK_ADDR, (uint)bank);
        }

        /// <summary>
        /// <c>ReadRegister</c> will call the PCIReadRegister SDK function, which will read the data in the register address.
        /// </summary>
        /// <param address=0 data=0>
        /// <c>address</c> is the address of the register you want to read.
        /// <c>data</c> is the writing of the register.
        /// </param>
        /// <returns>Return True if the ReadRegister function is successed.</returns>
        public virtual bool ReadRegister(byte address, ref uint data)
        {
            uint length = 0;
            var ret = pxiPciWrapper.ReadRegisterViaI2C(address, ref data, 1, ref length);

            // Success needs both a zero status and exactly one register transferred.
            return ret == 0 && length == 1;
        }

        /// <summary>
        /// <c>WriteRegister</c> will call the PCIWriteRegister SDK function, which will write the data into to the register address.
        /// </summary>
        /// <param address=0 data=0>
        /// <c>address</c> is the address of the register you want to write.
        /// <c>data</c> is the writing of the register.
        /// </param>
        /// <returns>Return True if the WriteRegister function is successed.</returns>
        public virtual bool WriteRegister(byte address, uint data)
        {
            uint length = 0;
            var ret = pxiPciWrapper.WriteRegisterViaI2C(address, ref data, 1, ref length);

            return ret == 0 && length == 1;
        }

        /// <summary>
        /// <c>ReadPartialRegister</c> will call the ReadRegister function, which will read the data for partial register.
        /// </summary>
        /// <param address=0 start=0 end=0>
        /// <c>address</c> is the address of the register you want to read.
        /// <c>start</c> is the start bit of the data you want to read. start includes.
        /// <c>end</c> is the end bit of the data you want to read. end includes.
        /// </param>
        /// <returns>Return True if the ReadPartialRegister function is successed.</returns>
        public virtual bool ReadPartialRegister(byte address, int start, int end, out byte value)
        {
            // Both ends are inclusive bit positions in an 8-bit register, so start <= end <= 7 is
            // required.
            if (start < 0 || start > 7 || end < 0 || end > 7 || start > end)
                throw new ArgumentOutOfRangeException(
                    String.Format("ReadPartialRegister param is out of range : start = {0}, end = {1}",
                    start, end));

            uint data = 0;
            if (ReadRegister(address, ref data))
            {
                byte mask = GetMask(end - start + 1);
                // Shift the register down so bit start lands at bit 0, then keep end - start + 1
                // bits. Example: data 0xB4, start 2, end 4 gives mask 0x07 and (0xB4 >> 2) & 0x07
                // = 0x05.
                value = (byte)((data >> start) & (byte)mask);
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// <c>WritePartialRegister</c> will call the WriteRegister function, which will write the data for partial register.
        /// </summary>
        /// <param address=0 start=0 end=0 value=0>
        /// <c>address</c> is the address of the register you want to write.
        /// <c>start</c> is the start bit of the data you want to write. start includes.
        /// <c>end</c> is the end bit of the data you want to write. end includes.
        /// <c>value</c> is the value you want to set to the writing register.
        /// </param>
        /// <returns>Return True if the WritePartialRegister function is successed.</returns>
        public virtual bool WritePartialRegister(byte address, int start, int end, byte value)
        {
            if (start < 0 || start > 7 || end < 0 || end > 7)
                throw new ArgumentOutOfRangeException(
                    String.Format("WritePartialRegister param is out of range : start = {0}, end = {1}",
                    start, end));

            // There is no start > end check here. A reversed range gives a length of zero or less,
            // and GetMask then throws for it.
            byte mask = GetMask(end - start + 1);

            // Trim the value to the field width first, so extra high bits never reach the
            // register. Example: value 0x0F with a 3-bit field becomes 0x07.
            value &= mask;

            // This is a read-modify-write and takes two I2C transfers. Nothing locks the register
            // between the read and the write, and if the read fails, nothing is written.
            uint data = 0;
            if (ReadRegister(address, ref data))
            {
                // Clear only the target bits and keep every other bit as read. Example: mask 0x07,
                // start 2 clears 0x1C, so 0xFF becomes 0xE3.
                data &= ~(uint)(mask << start);
                // The value was masked above, so it cannot spill past bit end into neighbouring
                // bits.
                data |= (uint)(value << start);
                return WriteRegister(address, data);
            }

            return false;
        }

        /// <summary>
        /// <c>ReadMultiRegisters</c> will use the RegistersViaI2C transfer to read the registers from the device.
        /// </summary>
        /// <param address=0 data[] len=0>
        /// <c>address</c> is the start address of the register you want to read.
        /// <c>data[]</c> is an uint 32 array of the data you need to read from the device.
        /// <c>len</c> is the length of the data you want to read
        /// </param>
        /// <returns>Return True if the ReadMultiRegisters function is successed.</returns>
        public virtual bool ReadMultiRegisters(byte address, uint[] data, uint len)
        {
            uint length = 0;
            var ret = pxiPciWrapper.ReadRegistersViaI2C(address, data, len, ref length);

            // A partial transfer counts as failure, even when the bridge returns 0.
            return ret == 0 && length == len;
        }

        /// <summary>
        /// <c>WriteMultiRegisters</c> will use the RegistersViaI2C transfer to write the registers into the device.
        /// </summary>
        /// <param address=0 data[] len=0>
        /// <c>address</c> is the start address of the register you want to write.
        /// <c>data[]</c> is an uint 32 array of the data you want to write into the device.
        /// <c>len</c> is the length of the data you want to write
        /// </param>
        /// <returns>Return True if the WriteMultiRegisters function is successed.</returns>
        public virtual bool WriteMultiRegisters(byte address, uint[] data, uint len)
        {
            uint length = 0;
            var ret = pxiPciWrapper.WriteRegistersViaI2C(address, data, len, ref length);

            // As with reads, the count written must equal len for success.
            return ret == 0 && length == len;
        }

        /// <summary>
        /// <c>ReadData</c> will use the RegisterViaI2C transfer to read data from the target Slave ID in the device.
        /// </summary>
        /// <param slaveID=0 data=0 ui32DataLength=0>
        /// <c>slaveID</c> is the target slave id you want to read.
        /// <c>data</c> receives the data read from the device.
        /// <c>ui32DataLength</c> is the length of the data you want to read
        /// </param>
        /// <returns>Return True if the ReadData function is successed.</returns>
        /// 
        public virtual bool ReadData(byte slaveID, ref uint data, uint ui32DataLength)
        {
            uint length = 0;
            // The slave id is OR'd into the low bits of RW_DATA_ID. A slave id of 0x24 gives the
            // address 0x8124, which is how the data path is told apart from plain 8-bit register
            // addresses.
            ushort address = (ushort)(RW_DATA_ID | slaveID);
            // ui32DataLength is sent as the transfer length, but the data lands in one uint.
            var ret = pxiPciWrapper.ReadRegisterViaI2C(address, ref data, ui32DataLength, ref length);
            return ret == 0 && length == ui32DataLength;
        }

        /// <summary>
        /// <c>WriteData</c> will use the RegistersViaI2C transfer to write the data to the target Slave ID in the device.
        /// </summary>
        /// <param slaveID=0 data=0 ui32DataLength=0>
        /// <c>slaveID</c> is the target slave id you want to write.
        /// <c>data</c> is the data you want to write into the device.
        /// <c>ui32DataLength</c> is the length of the data you want to write
        /// </param>
        /// <returns>Return True if the WriteData function is successed.</returns>
        public virtual bool WriteData(byte slaveID, uint data, uint ui32DataLength)
        {
            uint length = 0;

            // Same addressing as ReadData. The transfer length is the caller's, but the payload is
            // a single uint, so at most four bytes of data go out.
            ushort address = (ushort)(RW_DATA_ID | slaveID);
            var ret = pxiPciWrapper.WriteRegistersViaI2C(address, ref data, ui32DataLength, ref length);

            return ret == 0 && length == ui32DataLength;
        }

        /// <summary>
        /// <c>SetSpiDMARxLength</c> used by customer to change the data size when 
        /// call ReadImage.  
        /// </summary>
        /// <param name="len">
        /// len is the images size. SDK will This parameter will be multipled by 1024. 
        /// For example, if the whole image is 4096kbytes, set len = 4096. 
        /// Then, while reading the image by functions ReadImage.
        /// 
        /// ex. If the len is set to 4096, which is 4096k, you will get 
        ///     the image data after readImage call. 
        /// ex. The image size is related in multiple of 1024 (1024 is 1kb).  
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool SetSpiDMARxLength(uint len)
        {
            // The length is written as a 2-byte vendor command, so only the low 16 bits of len
            // reach the device. The unit is blocks of 1024 bytes, so len 4 asks for 4096 bytes.
            return WriteVendorCommand(SET_SPI_RX_DMA_LEN, len, 2);
        }

        /// <summary>
        /// <c>StartBusrtRead</c> used by customer to change to capture mode.
        /// If the images size is set, customer can use ReadImage in the capture mode.  
        /// </summary>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool StartBusrtRead()
        {
            // The double-start guard only throws when DebugFlag is set. Otherwise a repeated start
            // is sent to the device again.
            if (burst_read_flag && DebugFlag)
                throw new InvalidOperationException("Can not start burst read twice");

            // The flag changes only after the command succeeds, so a failed start leaves the state
            // unchanged and it can be retried.
            if (!WriteVendorCommand(START_SPI_BURST_READ))
                return false;

            burst_read_flag = true;
            return true;
        }

        /// <summary>
        /// <c>ReadImage</c> get the data in length "total number of pixels (The image size)" 
        /// by using burst_read.  
        /// </summary>
        /// <param name="image">
        /// data reading from the marvin device in bytes.
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool ReadImage(byte[] image)
        {
            if (image == null)
            {
                WriteLogLine("Input Image was null");
                return false;
            }

            // The expected byte count is width times height, one byte per pixel, with bpp not used
            // here. Example: 30 x 30 gives 900.
            uint inputSize = imageWidth * imageHeight;

            // A buffer shorter than one frame is rejected before any transfer. A longer buffer is
            // allowed, and only the first frame's worth is filled.
            if (image.Length < inputSize)
                return false;

            UInt32 length = 0;

            // inputSize is passed by reference and is set back to the count actually read. A short
            // read therefore fails the size check below even when the status is 0.
            length = pxiPciWrapper.ReadImage(image, ref inputSize);

            // Despite its name, length holds the bridge status code, and 0 means success.
            return length == 0 && inputSize == imageWidth * imageHeight;

        }

        /// <summary>
        /// <c>StopBusrtRead</c> used by customer to change to preview mode.
        /// When in the write mode, customer can use WriteImage.  
        /// </summary>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool StopBusrtRead()
        {
            if (!burst_read_flag && DebugFlag)
                throw new InvalidOperationException("Can not stop burst read without start");

            if (!WriteVendorCommand(STOP_SPI_BURST_READ))
                return false;

            burst_read_flag = false;
            return true;
        }

        /// <summary>
        /// <c>WriteImage</c> used by customer to write data in length "total number of pixels (The image size)" 
        /// to the device.
        /// This function is used by buring ROM or transfer ISP command into the device.
        /// </summary>
        /// <param name="image">
        /// The data you want to write into the device.
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool WriteImage(byte[] image)
        {
            UInt32 length = 0;
            
            // Image data goes through the control pipe as a vendor request, not through the bulk
            // endpoint. The payload is copied into a new buffer, so the caller's array is never
            // handed to the bridge.
            SVendorRequestParameters_cs param = new SVendorRequestParameters_cs
            {
                pDataBuffer = new byte[image.Length],
                ui32DataLength = (uint)image.Length,
                ui32TransferDirection = 0,
                ui32Index = WRITE_IMG,
                ui32Request = 0x22,
                ui32Value = 4,
            };

            Array.Copy(image, param.pDataBuffer, image.Length);

            // A null image throws before this point, because image.Length is read while building
            // the request.
            var ret = pxiPciWrapper.SendRequestThoughControlPipe(ref param, ref length);

            return ret == 0 && length == image.Length;
        }

        /// <summary>
        /// <c>SetSpiDMATxLength</c> used by customer to change the data size when 
        /// call WriteImage.  
        /// </summary>
        /// <param name="len">
        /// len is the images size. SDK will This parameter will be multipled by 1024. 
        /// For example, if the whole image is 4096kbytes, set len = 4096. 
        /// Then, while reading the image by functions WriteImage.
        /// 
        /// ex. If the len is set to 4096, which is 4096k, you will set the image data after writeImage call. 
        /// The image size is related in multiple of 1024 (1024 is 1kb).  
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool SetSpiDMATxLength(uint len)
        {
            // Same 2-byte, 1024-byte-unit encoding as the RX length, applied to the TX DMA.
            return WriteVendorCommand(SET_SPI_TX_DMA_LEN, len, 2);
        }

        /// <summary>
        /// <c>StartBusrtWrite</c> used by customer to change to capture capture mode.
        /// When in the write mode, customer can use WriteImage.  
        /// </summary>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool StartBusrtWrite()
        {
            if (burst_write_flag && DebugFlag)
                throw new InvalidOperationException("Can not start burst write twice");

            if (!WriteVendorCommand(START_SPI_BURST_WRITE))
                return false;

            burst_write_flag = true;
            return true;
        }

        /// <summary>
        /// <c>StopBusrtWrite</c> used by customer to change to preview mode.
        /// When in the write mode, customer can use WriteImage.  
        /// </summary>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool StopBusrtWrite()
        {
            if (!burst_write_flag && DebugFlag)
                throw new InvalidOperationException("Can not stop burst write without start");

            if (!WriteVendorCommand(STOP_SPI_BURST_WRITE))
                return false;

            burst_write_flag = false;
            return true;
        }

        /// <summary>
        /// <c>SetGPIO</c> used by customer to set the GPIO value to HIGH or LOW. 
        /// Customer can also use WriteMultiRegister to write the register. 
        /// 
        /// And then customer need to set the bit of u8Selecter high or low to open the GPIO
        /// as following bit field structure :
        /// struct
        /// {
        ///		BYTE ReserV_0		:1;	// flash write protect
        ///		BYTE ReserV_1		:1; // SPI MISO MOSI
        ///		BYTE ReserV_2		:1; // SPI SENSOR SLAVE SELECT
        ///		BYTE ReserV_3		:1; // GPIO0
        ///		BYTE ReserV_Reset	:1; // Reset Low valid
        ///		BYTE ReserV_Enable	:1; // system enable high effect
        ///		BYTE ReserV_REG_SCL :1; // SCL
        ///		BYTE ReserV_REG_SDA	:1; // SDA
        ///		BYTE ReserV_4		:1; // GPIO4_Led on Pluto EVB
        ///		BYTE ReserV_5		:1; // GPIO PA7
        ///		BYTE ReserV_6		:1; // GPIO5
        ///		BYTE ReserV_7		:1; // GPIO6
        ///	};
        ///	bit 10~15 is not used    
        /// 
        /// </summary>
        /// <param name="gpio">
        /// gpio is the selector of the GPIO to set.
        /// </param>
        /// <param name="bTrue">
        /// bTrue sets the GPIO HIGH when true, LOW when false.
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool SetGPIO(byte gpio, bool bTrue)
        {
            UInt32 length = 0;
            byte[] data = new byte[4];
            data[0] = gpio;
            data[1] = bTrue ? (byte)1 : (byte)0;
            // Packs the selector into byte 0 and the level into byte 1 of a little-endian word.
            // Only the first two bytes are sent, because the length passed is 2. Example: gpio
            // 0x08 with true gives 0x00000108.
            UInt32 ui32ControlFlag = BitConverter.ToUInt32(data, 0);
            var ret = pxiPciWrapper.WriteRegistersViaI2C(GPIO_ID, ref ui32ControlFlag, 2, ref length);

            // Unlike the other register writes, this checks only the return code and not the
            // transferred length.
            return ret == 0;
        }

        /// <summary>
        /// <c>SetI2cSlaveID</c> used by customer to set the device i2c slave id.
        /// 
        /// The package from PC to the device is like following structure :
        /// struct 
        /// {{0x00,   // Vendor Request
        ///  0x02, 
        ///  0x82,  
        ///  0x82, 
        ///  Address Byte[0], 
        ///  Address Byte[1], 
        ///  Address Byte[2], 
        ///  Address Byte[3],  
        ///  0x00, 
        ///  0x02, 
        ///  0x00, 
        ///  0x00, 
        ///  Data Byte Count [0],
        ///  Data Byte Count [1],
        ///  Data Byte Count [2],
        ///  Data Byte Count [3]
        /// }
        /// 
        /// wIndex = ((AddressBytes&0x03)<<8)|SlaveID<<1
        /// AddressBytes would give the length of the address bits, but not
        /// important in this write style
        /// 
        /// ex. the general I2C write command as following call. And the slaveID is 0x24
        /// SetI2cSlaveID(0x24, 2)
        /// 
        /// ex. the special command command as following call. 
        /// The first command needs the second value eqauls to the fourth value.
        /// Expect this, other commands needs the second value can not equals to the fourth value. 
        /// SetI2cSlaveID(0x24, 2)
        /// </summary>
        /// <param name="id">
        /// id is the 7-bit i2c slave id, it will be shifted left by one bit.
        /// </param>
        /// <param name="addressBytes">
        /// addressBytes is the length of the register address.
        /// </param>
        /// <returns>Return True if function successed.</returns>
        /// 
        public virtual bool SetI2cSlaveID(UInt32 id, UInt32 addressBytes)
        {
            // The 7-bit id is shifted into the 8-bit address form that the bridge expects.
            // Example: 0x24 becomes 0x48.
            id = id << 1;
            return pxiPciWrapper.SetI2cSlaveID(id, addressBytes) == 0;
        }

        /// <summary>
        /// <c>BulkOut</c> will send the data to the device through a bulk out transfer.
        /// </summary>
        /// <param data[]>
        /// <c>data[]</c> is a byte array of the data you want to write into the device.
        /// </param>
        /// <returns>Return True if the BulkOut function is successed.</returns>
        public virtual bool BulkOut(byte[] data)
        {
            // The data is copied into a new buffer for the bridge. A null array throws at
            // data.Length.
            BulkOutParameters_cs parameters = new BulkOutParameters_cs
            {
                dataBuffer = new byte[data.Length],
                dataLength = (uint)data.Length,
            };
            Array.Copy(data, parameters.dataBuffer, data.Length);
            uint length = 0;
            var ret = pxiPciWrapper.SendBulkOutPacket(ref parameters, ref length);
            // Only the status code is checked here, and the transferred length is ignored.
            return ret == 0;
        }

        /// <summary>
        /// <c>InterruptIn</c> will get data from device through interrupt transfer. Please ensure the device have the ability.
        /// </summary>
        /// <param buffer[] ep=0x81>
        /// <c>buffer</c> buffer to save data
        /// <c>ep</c> the endpoint interrupt occur
        /// </param>
        /// <returns>Return True if the InterruptIn function is successed.</returns>
        public virtual bool InterruptIn(byte[] buffer, int ep = 0x81)
        {
            // The endpoint is passed as the address with the IN direction bit, 0x81, not as the
            // bare endpoint number. A null buffer throws at buffer.Length.
            var ret = pxiPciWrapper.ReadInterruptIn(ep, buffer, buffer.Length);
            return ret == 0;
        }

        /// <summary>
        /// <c>DebugCommand_0</c> will send the debug command 0 to let device change the I2C slave ID. If using Cypress camera, please contact us to get the firmware.
        /// </summary>
        /// <returns>Return True if the DebugCommand_0 function is successed.</returns>
        public bool DebugCommand_0()
        {
            return WriteVendorCommand(DEBUG_COMMAND_0);
        }
        /// <summary>
        /// <c>DebugCommand_1</c> will send the debug command 1 to let device start preview mode. If using Cypress camera, please contact us to get the firmware.
        /// </summary>
        /// <returns>Return True if the DebugCommand_1 function is successed.</returns>
        public bool DebugCommand_1()
        {
            return WriteVendorCommand(DEBUG_COMMAND_1);
        }
        /// <summary>
        /// <c>DebugCommand_2</c> will send the debug command 2 to let device change to normal capture mode. If using Cypress camera, please contact us to get the firmware.
        /// </summary>
        /// <returns>Return True if the DebugCommand_2 function is successed.</returns>
        public bool DebugCommand_2()
        {
            return WriteVendorCommand(DEBUG_COMMAND_2);
        }


        /// <summary>
        /// <c>SendVendorRequestViaControlPipe</c> will call the USB RequestViaControlPipe SDK function.
        /// </summary>
        /// <param param=new SVendorRequestParameters_cs{}>
        /// <c>param</c> is the vendor request to send.
        /// </param>
        /// <returns>Return True if the function RequestViaControlPipe is successed.</returns>
        public bool SendVendorRequestViaControlPipe(SVendorRequestParameters_cs param)
        {
            uint length = 0;
            var ret = pxiPciWrapper.SendRequestThoughControlPipe(ref param, ref length);

            // The transferred length is not checked. Only the bridge status decides the result.
            return ret == 0;
        }

        /// <summary>
        /// The default length is 1, with a zero payload, for bare trigger commands. The length
        /// commands pass 2.
        /// </summary>
        protected bool WriteVendorCommand(ushort address, UInt32 data = 0, uint len = 1)
        {
            uint length = 0;
            var ret = pxiPciWrapper.WriteRegistersViaI2C(address, ref data, len, ref length);

            // Success needs the full len to be acknowledged.
            return ret == 0 && length == len;
        }

        protected void WriteLogLine(string msg)
        {
            // Logging is optional. With no callback, the message is dropped.
            log?.Invoke(msg);
        }

    }
}
