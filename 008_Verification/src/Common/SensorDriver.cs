using lanberen;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static lanberen.CPciMCppBridge;

namespace Verification.Common
{
    /// <summary>
    /// Wraps one board link reached over libusb. Every call returns false (or a negative or zero
    /// value) on a nonzero wrapper status rather than throwing.
    /// </summary>
    public class SensorDriver
    {
        CPciMCppBridge pxiPciWrapper;
        Guid platformGuid;
        public bool IsOpened = false;
        /// <summary>
        /// Bytes per burst read chunk. It starts at 64 and is raised to 128 only by
        /// SendControlVenderCommand_USB_Speed when the device reports bcdUSB 0x300.
        /// </summary>
        private uint max_lens = 64;
        public SensorDriver()
        {
            pxiPciWrapper = new CPciMCppBridge();
            platformGuid = CPxiGuid.GUID_OF_LIBUSB;
        }
        /// <summary>
        /// Works over a bridge made elsewhere, such as the QSPI driver, which is a bridge itself.
        /// </summary>
        protected SensorDriver(CPciMCppBridge bridge)
        {
            pxiPciWrapper = bridge;
            platformGuid = CPxiGuid.GUID_OF_LIBUSB;
        }
        /// <summary>
        /// Opens a new connection with the specified width, height, bpp, and interface ID.
        /// </summary>
        /// <param name="width">The width of the new connection.</param>
        /// <param name="height">The height of the new connection.</param>
        /// <param name="bpp">The bits per pixel of the new connection.</param>
        /// <param name="interfaceI2cSpi">The interface ID to use for the new connection. Refer to Pipe.h for the meaning of each ID.</param>
        /// <returns>True if the connection is successfully opened, false otherwise.</returns>
        public bool Open(int width, int height, int bpp, uint interfaceI2cSpi)
        {
            // A second call on an already-open driver returns true without reopening, so a size or
            // interface change needs Close first.
            if (IsOpened == false)
            {
                // The extra arguments 1 and 8 are passed as-is to the wrapper. Any nonzero status
                // leaves IsOpened false.
                if (pxiPciWrapper.PCI_LibUSB_Open(platformGuid, (uint)width, (uint)height, (uint)bpp, 1, 8, interfaceI2cSpi) != 0)
                    return false;
                IsOpened = true;
            }
            return true;
        }

        /// <summary>
        /// Opens a connection with the specified width, height, and bits per pixel (bpp) values.
        /// </summary>
        /// <param name="width">The width of the connection.</param>
        /// <param name="height">The height of the connection.</param>
        /// <param name="bpp">The bits per pixel (bpp) value of the connection.</param>
        /// <returns>True if the connection is successfully opened, false otherwise.</returns>
        public bool Open(int width, int height, int bpp)
        {
            uint ret = 0;
            // Unlike the four-argument overload, this one does not check IsOpened and will call
            // the wrapper again on an open link.
            ret = pxiPciWrapper.PCI_LibUSB_Open(platformGuid, (uint)width, (uint)height, (uint)bpp, 0);
            if (ret != 0)
                return false;
            IsOpened = true;
            return true;
        }

        /// <summary>
        /// Closes the sensor driver.
        /// </summary>
        /// <returns>True if the sensor driver is successfully closed, false otherwise.</returns>
        public bool Close()
        {
            // IsOpened stays true if the wrapper reports a failure, so a retry of Close is still
            // possible.
            if (pxiPciWrapper.PCI_Close() != 0)
                return false;
            else
                IsOpened = false;
            return true;

        }
        /// <summary>
        /// Configures this driver and the given slave for paired capture. Writes stop at the first
        /// failure, which can leave the slave partly configured.
        /// </summary>
        public bool EnableDualMode(SensorDriver slaveSensor)
        {
            // Register 0xEF is written before the other writes and looks like a bank select, so
            // the following address depends on it. Keep each 0xEF write ahead of the writes that
            // follow it.
            if (!slaveSensor.WriteRegister(0xEF, (uint)1)) return false;
            if (!slaveSensor.WriteRegister(0x72, (uint)1)) return false;

            // Switches the slave back to bank 0 before the trigger write to 0x80.
            if (!slaveSensor.WriteRegister(0xEF, (uint)0)) return false;
            //trigger +skip
            if (!slaveSensor.WriteRegister(0x80, (uint)(0x40 | 0x03))) return false;
            //group trigger SAI
            if (!WriteRegister(0xEF, (uint)1)) return false;
            if (!WriteRegister(0x72, (uint)1)) return false;



            return true;
        }
        public bool Enable()
        {
            // Bank 1 must be selected first, because 0x72 and 0x7E are written in that bank.
            if (!WriteRegister(0xEF, (uint)1)) return false;
            if (!WriteRegister(0x72, (uint)1)) return false;
            if (!WriteRegister(0x7E, (uint)1)) return false;
            return true;
        }

        public bool Run()
        {
            return pxiPciWrapper.Run() == 0;
        }

        public bool Stop()
        {
            return pxiPciWrapper.Stop() == 0;
        }

        /// <summary>
        /// Writes 1 byte register content to the sensor via I2C with the specified address.
        /// </summary>
        /// <param name="address">The register address to write.</param>
        /// <param name="data">The input data.</param>
        /// <returns>True if the data is successfully written to the sensor, false otherwise.</returns>
        public bool WriteRegister(byte address, uint data)
        {
            uint returnByte = 0;
            uint ret = pxiPciWrapper.WriteRegisterViaI2C(address, ref data, 1, ref returnByte);
            if (ret != 0)
                return false;

            // Success requires both a zero status and exactly one byte acknowledged.
            return returnByte == 1;
        }
        /// <summary>
        /// Sets the ID of the slave device for I2C communication.
        /// </summary>
        /// <param name="ID">The ID of the slave device.</param>
        /// <returns>True if the ID was successfully set, false otherwise.</returns>
        /// <remarks>
        /// This method sets the ID of the slave device for I2C communication. The ID should be a unique identifier for the specific device.
        /// If the method returns false, it means that the ID could not be set.
        /// </remarks>
        public bool SetSlaveID(uint ID)
        {
            uint ret = 0;
            ret = pxiPciWrapper.SetI2cSlaveID(ID, 1);
            if (ret != 0)
                return false;
            return true;
        }
        /// <summary>
        /// Writes multiple registers to the sensor driver.
        /// </summary>
        /// <param name="registers">List of registers to write. Only keepy register[0] and register[1] parts are written.</param>
        /// <returns>True if all registers are successfully written, false otherwise.</returns>
        public bool WriteRegisters(ref List<int>[] registers)
        {
            uint ret;

            for (int i = 0; i < registers[0].Count; ++i)
            {
                byte address = (byte)registers[0][i];
                uint writeData = (uint)registers[1][i];
                uint returnByte = 0;
                ret = pxiPciWrapper.WriteRegisterViaI2C(address, ref writeData, 1, ref returnByte);

                if ((ret != 0) || (returnByte != 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes multiple bytes of data to the specified register using burst mode.
        /// </summary>
        /// <param name="data">The data to be written.</param>
        /// <param name="address">The address of the register to write to.</param>
        /// <param name="length">The number of bytes of data to write.</param>
        /// <returns>True if the operation is successful, false otherwise.</returns>
        public bool WriteRegistersByLenBurst(byte[] data, uint address, uint length)
        {

            bool ret = false;
            uint retLen = 0;
            uint ret_pci = 0;
            uint i = 0;
            uint blockLen = 512;
            uint tempSize = 512;
            uint leftLen = length;
            uint thisTimeWriteLen = 0;
            uint written = 0;
            uint tempDataAddress = 0;

            // Each block is packed little-endian into 128 uints, four data bytes per word.
            uint[] tempData = new uint[tempSize / 4];
            while (leftLen != 0)
            {
                // This is blockLen whenever at least a full block remains, otherwise the tail
                // length.
                thisTimeWriteLen = leftLen / blockLen > 0 ? blockLen : (leftLen % blockLen);

                if (thisTimeWriteLen == blockLen)
                {
                    for (i = 0; i < blockLen / 4; i++)
                    {
                        // written counts full blocks sent, so it also gives the offset of the tail
                        // bytes: blockLen * written.
                        tempDataAddress = i * 4 + written * blockLen;
                        tempData[i] = (uint)((data[tempDataAddress]) + (data[tempDataAddress + 1] << 8) + (data[tempDataAddress + 2] << 16) + (data[tempDataAddress + 3] << 24));
                    }
                    ret_pci = pxiPciWrapper.WriteRegistersViaI2C((byte)address, tempData, blockLen, ref retLen);

                    if (ret_pci != 0 || retLen != blockLen)
                    {
                        return false;
                    }
                    written++;
                    ret = true;
                }
                else
                {
                    for (int j = 0; j < thisTimeWriteLen; j++)
                    {
                        ret = WriteRegister((byte)address, data[blockLen * written + j]);
                        if (ret == false)
                        {
                            return false;
                        }
                    }
                }
                leftLen -= thisTimeWriteLen;
            }
            // A length of 0 skips the loop and returns false.
            return ret;
        }
        /// <summary>
        /// Reads the data from a register on the sensor driver.
        /// </summary>
        /// <param name="address">The register address to read.</param>
        /// <param name="data">Reference parameter to store the read data.</param>
        /// <returns>True if the register read is initiated successfully, otherwise false.</returns>
        public bool ReadRegister(byte address, ref uint data)
        {
            uint returnBytes = 0;

            uint ret = pxiPciWrapper.ReadRegisterViaI2C(address, ref data, 1, ref returnBytes);
            if (ret != 0)
            {
                return false;
            }

            return returnBytes == 1;
        }
        /// <summary>
        /// Reads multiple registers from the PXI PCI wrapper.
        /// </summary>
        /// <param name="address">The address of the registers to read from.</param>
        /// <param name="Data0">The destination for the first register data.</param>
        /// <param name="Data1">The destination for the second register data.</param>
        /// <param name="Data2">The destination for the third register data.</param>
        /// <param name="Data3">The destination for the fourth register data.</param>
        /// <returns>True if all registers are read successfully, false otherwise.</returns>
        /// <remarks>
        /// This method reads 4 consecutive registers from the specified address and assigns their values to the provided output variables.
        /// The register data is retrieved using the <see cref="pxiPciWrapper.ReadRegistersViaI2C"/> method.
        /// </remarks>
        public bool ReadRegisters(byte address, ref uint Data0, ref uint Data1, ref uint Data2, ref uint Data3)
        {
            // The wrapper packs 4 bytes into data[0], so only that word is decoded.
            uint[] data = new uint[3];
            uint returnBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 4, ref returnBytes);

            // The values are unpacked even when the read fails, so the outputs can hold stale
            // zeros whenever false is returned.
            Data0 = (data[0] & 0x000000ff);
            Data1 = (data[0] & 0x0000ff00) >> 8;
            Data2 = (data[0] & 0x00ff0000) >> 16;
            Data3 = (data[0] & 0xff000000) >> 24;

            if (returnBytes != 4)
                return false;

            return true;
        }
        /// <summary>
        /// Reads a specified number of registers from the given address and stores the data in the provided array.
        /// </summary>
        /// <param name="Data">The array to store the read data.</param>
        /// <param name="start_addr">The starting address of the registers to read.</param>
        /// <param name="Len">The total number of registers to read.</param>
        /// <returns>True if the operation is successful, otherwise false.</returns>
        public bool ReadRegistersByLen(ref uint[] Data, uint start_addr, uint Len)
        {
            int i, j, k;
            uint[] data;
            uint times = 0;
            uint leftLen = 0;
            uint returnByte = 0;
            uint max_len = 64;
            bool ret = true;

            times = Len / max_len;
            data = new uint[max_len];

            leftLen = Len % max_len;

            for (k = 0; k < times; k++)
            {
                // Chunk k starts at start_addr + 64k. With start_addr 0x10 and Len 150, the reads
                // are 0x10, 0x50, and then a 22-byte tail at 0x90.
                uint blockAddr = start_addr + (uint)k * max_len;

                pxiPciWrapper.ReadRegistersViaI2C((byte)blockAddr, data, max_len, ref returnByte);
                if (returnByte != max_len)
                {
                    Console.WriteLine("ReturnBytes {0} != Len {1}, from 0x{2:X} ", returnByte, max_len, blockAddr);
                    return false;
                }
                // The wrapper returns 4 bytes per uint, little-endian, so byte n of the chunk is
                // (data[n/4] >> 8*(n%4)) & 0xff.
                for (i = 0; i < (max_len / 4); i++)
                    for (j = 0; j < 4; j++)
                        Data[max_len * k + (4 * i + j)] = (data[i] >> (8 * j)) & 0xff;
            }

            if (leftLen != 0)
            {
                // After the loop, k equals times, so the writes below land right after the full
                // chunks.
                uint leftAddr = start_addr + times * max_len;
                pxiPciWrapper.ReadRegistersViaI2C((byte)leftAddr, data, leftLen, ref returnByte);
                if (returnByte != leftLen)
                {
                    Console.WriteLine("ReturnBytes {0} != left {1}, from 0x{2:X} ", returnByte, leftLen, leftAddr);
                    return false;
                }
                for (i = 0; i < (leftLen / 4); i++)
                    for (j = 0; j < 4; j++)
                        Data[max_len * k + (4 * i + j)] = (data[i] >> (8 * j)) & 0xff;

                // Here i has already stepped past the whole words, so this loop fills the last 1
                // to 3 bytes from the partial word.
                if ((leftLen % 4) != 0)
                {
                    for (j = 0; j < (leftLen % 4); j++)
                    {
                        Data[max_len * k + (4 * i + j)] = (data[i] >> (8 * j)) & 0xff;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Reads registers by length in burst mode.
        /// </summary>
        /// <param name="Data">The array to store the read register values.</param>
        /// <param name="start_addr">The starting address of the registers to read.</param>
        /// <param name="Len">The total number of registers to read.</param>
        /// <returns>True if the operation is successful, false otherwise.</returns>
        public bool ReadRegistersByLenBurst(ref uint[] Data, uint start_addr, uint Len)
        {

            int i, j;
            uint[] data;
            uint returnByte = 0;
            uint read_every_time_byte_number = max_lens;
            uint thisTimeReadLen;
            uint left_len_total = 0;
            uint done_len_total = 0;

            uint i_max_num = (uint)4;
            uint j_max_num = (uint)4;


            data = new uint[read_every_time_byte_number / 4];

            left_len_total = Len;
            while (done_len_total < left_len_total)
            {
                if ((left_len_total - done_len_total) > read_every_time_byte_number)
                    thisTimeReadLen = read_every_time_byte_number;
                else
                    thisTimeReadLen = left_len_total - done_len_total;

                // The chunk address is start_addr + done_len_total, truncated to a byte, so reads
                // past 0xFF wrap to low addresses.
                pxiPciWrapper.ReadRegistersViaI2C((byte)(start_addr + done_len_total), data, thisTimeReadLen, ref returnByte);
                if (returnByte != thisTimeReadLen)
                {
                    Console.WriteLine("ReturnBytes {0} != Len {1}, from 0x{2:X} ", returnByte, thisTimeReadLen, start_addr);
                    return false;
                }
                // The word count is rounded up. For example, 10 bytes span 3 words, and only 2
                // bytes of the last word are used.
                uint thisTimesDataNump4 = thisTimeReadLen / 4;
                if ((thisTimeReadLen % 4) != 0)
                    thisTimesDataNump4++;
                for (i = 0; i < thisTimesDataNump4; i++)
                {
                    // Only the final partial word uses fewer than 4 bytes.
                    if (i == (thisTimesDataNump4 - 1) && (thisTimeReadLen % 4) != 0)
                        j_max_num = thisTimeReadLen % 4;
                    else
                        j_max_num = i_max_num;

                    for (j = 0; j < j_max_num; j++)
                        Data[done_len_total + (4 * i + j)] = (data[i] >> (8 * j)) & 0xff;

                }
                done_len_total += thisTimeReadLen;
            }
            return true;
        }

        /// <summary>
        /// Data must hold at least 4 bytes. It is filled before the status is checked.
        /// </summary>
        public bool ReadRegisters(byte address, ref byte[] Data)
        {
            uint[] data = new uint[3];
            uint returnBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 4, ref returnBytes);

            Data[0] = (byte)(data[0] & 0x000000ff);
            Data[1] = (byte)((data[0] & 0x0000ff00) >> 8);
            Data[2] = (byte)((data[0] & 0x00ff0000) >> 16);
            Data[3] = (byte)((data[0] & 0xff000000) >> 24);

            if (returnBytes != 4)
                return false;

            return true;
        }

        /// <summary>
        /// Reads 12 consecutive registers into three packed words, so Data must hold at least 12
        /// bytes.
        /// </summary>
        public bool ReadRegisters_12(byte address, ref byte[] Data)
        {
            uint[] data = new uint[3];
            uint returnBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 12, ref returnBytes);

            Data[0] = (byte)(data[0] & 0x000000ff);
            Data[1] = (byte)((data[0] & 0x0000ff00) >> 8);
            Data[2] = (byte)((data[0] & 0x00ff0000) >> 16);
            Data[3] = (byte)((data[0] & 0xff000000) >> 24);
            Data[4] = (byte)(data[1] & 0x000000ff);
            Data[5] = (byte)((data[1] & 0x0000ff00) >> 8);
            Data[6] = (byte)((data[1] & 0x00ff0000) >> 16);
            Data[7] = (byte)((data[1] & 0xff000000) >> 24);
            Data[8] = (byte)(data[2] & 0x000000ff);
            Data[9] = (byte)((data[2] & 0x0000ff00) >> 8);
            Data[10] = (byte)((data[2] & 0x00ff0000) >> 16);
            Data[11] = (byte)((data[2] & 0xff000000) >> 24);
            if (returnBytes != 12)
                return false;

            return true;
        }

        public bool ReadImage(byte[] image, uint length)
        {
            bool result = true;
            uint returnLength = 0;
            uint ret = pxiPciWrapper.ReadImage(image, ref returnLength);
            // Fails unless the wrapper returns exactly the caller's expected length, so a short
            // frame counts as a failure.
            result = ret == 0 && length == returnLength;
            return result;
        }
        public bool SendControlVenderCommand_EnableLED()
        {

            uint ret = 0;
            byte[] packet = new byte[3];
            uint returnByte = 0;

            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 1;
            parameter.ui32Request = 0xBA;
            parameter.ui32Index = 0x1;
            parameter.ui32Value = 0x0;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            // Any bytes the device returns in the packet are ignored. Only the status is used.
            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            if (ret != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Reports true only for a USB 3 link and then enlarges the burst read chunk. Otherwise
        /// max_lens keeps its current value.
        /// </summary>
        public bool SendControlVenderCommand_USB_Speed()
        {
            bool ret = false;
            short speed = pxiPciWrapper.Get_bcdUSB();
            if (speed == 0x300)
            {
                max_lens = 128;
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Returns packet[0] even when the request fails, in which case the value is 0.
        /// </summary>
        public byte IdentifyUSB()
        {
            uint ret = 0;
            byte[] packet = new byte[3];
            uint returnByte = 0;

            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 1;
            parameter.ui32Request = 0x75;
            parameter.ui32Index = 0x01;
            parameter.ui32Value = 0x0;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            return packet[0];
        }
        public bool SendControlVenderCommand_SystemClock_24()
        {
            uint ret = 0;
            byte[] packet = new byte[3];
            uint returnByte = 0;

            // The single payload byte carries the value 24, which the method name ties to the
            // clock in MHz.
            packet[0] = 24;

            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 0;
            parameter.ui32Request = 0xBE;
            parameter.ui32Index = 0x0;
            parameter.ui32Value = 0x0;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            if (ret != 0)
                return false;

            return true;
        }


        public void SetReadImageWithHeader(bool Enable)
        {
            pxiPciWrapper.SetReadImageWithHeader(Enable);
        }


        /// <summary>
        /// burst_len unit is the data length.
        ///  For example, if the spi_freq is set to 12MHz, burst_len is set to 4, and the word_size is 2,
        /// then it will burst 8 bytes and transfer them with a 12MHz clock.
        /// After that, there will be a 38ns delay before the next transmission begins.
        /// </summary>
        /// <param name="burst_len"></param>
        /// <param name="spi_freq"></param>
        /// <returns></returns>
        public bool SendControlVenderCommand_SPI_Speed(uint burst_len, uint spi_freq)//MHZ
        {
            uint ret;
            uint returnByte = 0;
            byte[] packet = new byte[5];
            // Both fields are fixed at 0. cpha_cpol is sent little-endian across packet[1..2].
            uint word_size = 0;// 0 -not_word,1-1,2-2,3-4,4-8
            uint  cpha_cpol = 0;//3-cphacpol11
            packet[0] = (byte)(word_size & 0xff);
            packet[1] = (byte)(cpha_cpol & 0xff);
            packet[2] = (byte)((cpha_cpol & 0xff00) >> 8);
            // burst_len and spi_freq are truncated to one byte each, so values above 255 wrap.
            packet[3] = (byte)burst_len;
            packet[4] = (byte)spi_freq;
            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 0;
            parameter.ui32Request = 0x25;
            parameter.ui32Index = 0x0;
            parameter.ui32Value = 0x0;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 5;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            if (ret != 0)
                return false;

            return true;
        }
        //burst_len unit is  register number.
        //40ns delay between register time
        public bool SendControlVenderCommand_I2C_Speed(uint burst_len, uint i2c_freq)//MHZ
        {
            uint ret;
            uint returnByte = 0;
            byte[] packet = new byte[5];
            packet[0] = 0;
            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 0;
            parameter.ui32Request = 0x22;
            parameter.ui32Index = 0x1;
            parameter.ui32Value = i2c_freq;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            if (ret != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns 0 on success and -1 on failure. highLow is left unchanged on failure.
        /// </summary>
        public int SendControlVenderCommand_GetGPIOState(uint gpionum, ref byte highLow)
        {
            uint ret = 1;
            byte[] packet = new byte[1];
            uint returnByte = 0;
            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 1;
            parameter.ui32Request = 0x74;
            parameter.ui32Index = gpionum;
            parameter.ui32Value = 0;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);
            if (ret != 0)
                return -1;
            // This reads the same array as packet, filled in place by the wrapper.
            highLow = parameter.pDataBuffer[0];
            return 0;
        }

        /// <summary>
        /// The wrapper status is discarded, so a failed configuration goes unreported.
        /// </summary>
        public void SendControlVenderCommand_GPIO_Config(byte gpionum, byte ioDir, byte defaultValue)
        {
            uint ret;
            byte[] packet = new byte[3];
            uint returnByte = 0;
            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 0;
            parameter.ui32Request = 0x73;
            parameter.ui32Index = gpionum;
            parameter.ui32Value = 0;
            parameter.pDataBuffer = packet;
            packet[0] = ioDir;
            packet[1] = defaultValue;
            // Only ioDir and defaultValue are sent. The third packet byte is never transmitted.
            parameter.ui32DataLength = 2;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);
        }
        /// <summary>
        /// Returns packet[0] even if the request fails.
        /// </summary>
        public byte SendControlVenderCommand_Get_FX3_PartNo()
        {
            uint ret = 0;
            byte[] packet = new byte[1];
            uint returnByte = 0;

            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 1;
            parameter.ui32Request = 0x91;
            parameter.ui32Index = 0x0;
            parameter.ui32Value = 0x400;
            parameter.pDataBuffer = packet;
            parameter.ui32DataLength = 1;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            return packet[0];
        }
        public bool SendControlVenderCommand_MIPI_configuration(byte[] mipi_setting)
        {
            uint ret = 0;
            uint returnByte = 0;

            SVendorRequestParameters_cs parameter;
            parameter = new SVendorRequestParameters_cs();
            parameter.ui32TransferDirection = 0;
            parameter.ui32Request = 0x011;
            parameter.ui32Index = 0x0100;
            parameter.ui32Value = 0x0700;
            parameter.pDataBuffer = mipi_setting;
            // The whole array is sent, so its length decides the transfer size.
            parameter.ui32DataLength = (uint)mipi_setting.Length;

            ret = pxiPciWrapper.SendRequestThoughControlPipe(ref parameter, ref returnByte);

            if (ret != 0)
                return false;

            return true;

        }
        public void setnewgpif(uint width, uint height, uint bpp)
        {
        }
        /// <summary>
        /// Callers should read this after the USB speed check, since that check can change the
        /// value.
        /// </summary>
        public uint getMaxLensPerLine()
        {
            return this.max_lens;
        }
    }
}
