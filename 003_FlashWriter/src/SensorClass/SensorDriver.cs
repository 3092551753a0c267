/*
 * Wraps one CPciMCppBridge connection opened with the libusb platform GUID, offering register
 * reads and writes plus USB vendor control requests. uint results are 0 on success or one error
 * bit (0x02 open, 0x04 close, 0x08 read, 0x10 write, 0x20 block write, 0x40 slave ID), which
 * FlashDrv ORs into its own codes. bool results are true on success. IsOpened changes only in Open
 * and Close. The vendor-request methods fill an SVendorRequestParameters_cs and send it through
 * the control pipe.
 */
using lanberen;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SensorClass
{
    public class SensorDriver
    {
        private CPciMCppBridge pxiPciWrapper;   // pxi open/close driver object
        private Guid platformGuid;              // Guid
        public bool IsOpened = false;
        public int index;

        public SensorDriver()
        {
            pxiPciWrapper = new CPciMCppBridge();
            platformGuid = CPxiGuid.GUID_OF_LIBUSB;
        }

        /// <summary>
        /// width, height, bpp and the interface choice are passed through along with the fixed
        /// values 1 and 8. A nonzero library status returns 0x02 and leaves IsOpened as it was.
        /// </summary>
        public uint Open(int width, int height, int bpp, int interfaceI2cSpi)
        {
            uint retValue = 0;

            if(pxiPciWrapper.PCI_LibUSB_Open(platformGuid, (uint)width, (uint)height, (uint)bpp, 1, 8, (uint)interfaceI2cSpi) != 0)
            {
                retValue |= 0x02;
                return retValue;
            }

            IsOpened = true;
            return retValue;
        }

        /// <summary>
        /// IsOpened is cleared only when PCI_Close reports success; otherwise 0x04 is returned.
        /// </summary>
        public uint Close()
        {
            uint retValue = 0;

            if(pxiPciWrapper.PCI_Close() != 0)
            {
                retValue |= 0x04;
                return retValue;
            }

            IsOpened = false;
            return retValue;
        }

        public short GetUsbBcd()
        {
            short retValue = pxiPciWrapper.Get_bcdUSB();
            return retValue;
        }

        /// <summary>
        /// Writes the slave sensor's sequence first, then this sensor's, stopping at the first
        /// failed write. Writes already made stay applied, so a false result can leave the pair
        /// partly configured.
        /// </summary>
        public bool EnableDualMode(SensorDriver slaveSensor)
        {
            if (slaveSensor.WriteRegister(0xef, 0x01) != 0) return false;
            if (slaveSensor.WriteRegister(0x72, 0x01) != 0) return false;
            if (slaveSensor.WriteRegister(0xef, 0x00) != 0) return false;
            if (slaveSensor.WriteRegister(0x80, 0x43) != 0) return false;
            if (WriteRegister(0xef, 0x01) != 0) return false;
            if (WriteRegister(0x72, 0x01) != 0) return false;
            return true;
        }

        /// <summary>
        /// The three writes stop at the first failure, and earlier writes stay applied.
        /// </summary>
        public bool Enable()
        {
            if (WriteRegister(0xef, 0x01) != 0) return false;
            if (WriteRegister(0x72, 0x01) != 0) return false;
            if (WriteRegister(0x7e, 0x01) != 0) return false;
            return true;
        }

        public bool Run()
        {
            return (pxiPciWrapper.Run() == 0);
        }

        public bool Stop()
        {
            return (pxiPciWrapper.Stop() == 0);
        }

        /// <summary>
        /// Success needs both a zero status and exactly one byte reported as written; anything else
        /// returns 0x10.
        /// </summary>
        public uint WriteRegister(Byte address, UInt32 data)
        {
            uint retValue = 0;
            uint lenth = 0;
            uint val = pxiPciWrapper.WriteRegisterViaI2C(address, ref data, 0x01, ref lenth);
            if (val != 0 || lenth != 1)
                retValue = 0x10;

            return retValue;
        }
        /// <summary>
        /// The frequency travels in the request's value field, with index 1, and the one-byte
        /// payload is just a zero. Returns false on any nonzero code from
        /// SendRequestThoughControlPipe.
        /// </summary>
        public bool SendControlVenderCommand_I2C_Speed(uint i2c_freq)
        {
            uint returnCode;
            uint controlVenderActualLength = 0; // Number of data that was sent

            // Parameters of Firmware Setting I2C frequency
            Byte[] buf_data = new Byte[5];

            buf_data[0] = 0x00;

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000000;     // 0 -> Host to Device
            vendorRequestParameters.ui32Request = 0x00000022;               // Firmware I2C/SPI Setting
            vendorRequestParameters.ui32Index = 0x00000001;                 // 1: I2C setting
            vendorRequestParameters.ui32Value = i2c_freq;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000001;            // Setting should be one

            // Send control command and get return code
            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);
            if (returnCode != 0) return false;
            return true;
        }

        /// <summary>
        /// Unlike the I2C variant, the frequency goes in the five-byte payload. The payload is
        /// three zero bytes from the address and length, then 0x40, then spi_freq cast to a byte,
        /// so 0x104 is sent as 0x04. Value and index are both 0.
        /// </summary>
        public bool SendControlVenderCommand_SPI_Speed(uint spi_freq)
        {
            uint returnCode;
            uint controlVenderActualLength = 0; // Number of data that was sent

            // Parameters of Firmware Setting SPI frequency
            Byte[] buf_data = new Byte[5];

            uint ui32EepromTargetAddress = 0x00000000;
            uint ui32EepromTargetLength = 0x00000000;

            buf_data[0] = (Byte)(ui32EepromTargetAddress & 0xff);
            buf_data[1] = (Byte)(ui32EepromTargetLength & 0xff);
            buf_data[2] = (Byte)((ui32EepromTargetLength & 0xff00) >> 8);
            buf_data[3] = 0x40;
            buf_data[4] = (Byte)spi_freq;

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000000;     // 0 -> Host to Device
            vendorRequestParameters.ui32Request = 0x00000025;               // Firmware I2C/SPI Setting
            vendorRequestParameters.ui32Index = 0x00000000;
            vendorRequestParameters.ui32Value = 0x00000000;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000005;            // Setting should be 5

            // Send control command and get return code
            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);
            if (returnCode != 0) return false;
            return true;
        }


        /// <summary>
        /// Sends length bytes of data to one register address. Each full 64-byte chunk is packed
        /// into sixteen uints with BitConverter (host byte order) and sent as one block, which must
        /// report 64 bytes written. A remainder under 64 is written one byte at a time through
        /// WriteRegister. For length 150, bytes 0-63 and 64-127 go as blocks and bytes 128-149 as
        /// 22 single writes. Any failure returns 0x20 at once, with earlier chunks already sent.
        /// Length 0 sends nothing and returns 0.
        /// </summary>
        public uint WriteRegisters(Byte address, Byte[] data, uint length)
        {
            uint retValue = 0;
            uint iWrite = 0;
            uint val = 0;
            uint blockSize = 64; // one time transfer limit is 64 bytes
            uint buf_size = 64;
            Byte[] buf_data = new Byte[buf_size];
            uint data_length = length;
            uint transfer_length = 0;
            uint u32_len = 0;
            int i = 0;
            uint[] data_u32  = new uint[16];

            while (data_length != 0)
            {
                // u32_len counts full blocks sent, so 64 * u32_len is the offset of the next
                // unsent byte. The remainder branch always ends the loop, because transfer_length
                // then equals data_length.
                transfer_length = ((data_length / 64) > 0) ? 64 : (data_length % 64);
                if (transfer_length == 64)
                {
                    data_u32 = new uint[16];
                    Array.Copy(data, 64 * u32_len, buf_data, 0, 64);
                    for (i = 0; i < 64 / 4; i++)
                    {
                        Byte[] t_byte = new Byte[4];
                        Array.Copy(buf_data, 4 * i, t_byte, 0, 4);
                        data_u32[i] = BitConverter.ToUInt32(t_byte, 0);
                    }
                    val = pxiPciWrapper.WriteRegistersViaI2C(address, data_u32, blockSize, ref iWrite);
                    if ((val != 0) || (iWrite != blockSize))
                    {
                        retValue = 0x20;
                        return retValue;
                    }

                    u32_len += 1;
                }
                else
                {
                    for (i = 0; i < transfer_length; i++)
                    {
                        val = WriteRegister(address, data[64 * u32_len + i]);
                        if (val != 0)
                        {
                            retValue = 0x20;
                            return retValue;
                        }
                    }
                }
                data_length -= transfer_length;
            }


            
            return retValue;
        }

        /// <summary>
        /// The second argument, 1, is passed unchanged, and a nonzero result becomes 0x40.
        /// </summary>
        public uint SetSlaveID(uint ID)
        {
            uint retValue = 0;
            uint val = 0;

            val = pxiPciWrapper.SetI2cSlaveID(ID, 1);
            if (val != 0)
            {
                retValue = 0x40;
            }
            return retValue;

        }



        /// <summary>
        /// registers[0] holds addresses and registers[1] the matching values. The loop runs over
        /// registers[0].Count, so registers[1] must be at least as long. Addresses are truncated to
        /// bytes, and the first failed write returns false with earlier writes kept.
        /// </summary>
        public bool WriteRegisters(ref List<int>[] registers)
        {
            uint val;
            for (int i = 0; i < registers[0].Count; i++)
            {
                // Execute transfer
                Byte address = (Byte)registers[0][i];
                uint data = (uint)registers[1][i];
                uint bytes = 0;
                val = pxiPciWrapper.WriteRegisterViaI2C(address, ref data, 0x01, ref bytes);
                if (val != 0 || bytes != 1)
                {
                    return false; // error
                }
            }
            return true;
        }

        public uint ReadRegister(Byte address, ref uint data)
        {
            uint retValue = 0;
            uint getByte = 0;
            uint val = pxiPciWrapper.ReadRegisterViaI2C(address, ref data, 0x01, ref getByte);
            if (val != 0 || getByte != 1)
            {
                retValue = 0x08;
            }
            return retValue;
        }

        /// <summary>
        /// Requests four bytes into data[0] and splits that word lowest byte first: 0x44332211
        /// gives Data0 0x11, Data1 0x22, Data2 0x33, Data3 0x44. The outputs are set even when
        /// fewer than four bytes arrive, and only the byte count decides the result.
        /// </summary>
        public bool ReadRegisters(Byte address, ref uint Data0, ref uint Data1, ref uint Data2, ref uint Data3)
        {
            uint[] data = new uint[3] { 0, 0, 0 };
            uint getBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 0x04, ref getBytes);
            Data0 = (data[0] & (0x000000FF));
            Data1 = ((data[0] & (0x0000FF00)) >> 8);
            Data2 = ((data[0] & (0x00FF0000)) >> 16);
            Data3 = ((data[0] & (0xFF000000)) >> 24);
            if (getBytes != 4)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same split into Data[0..3]. Data must already hold at least four bytes, since the array
        /// is filled in place.
        /// </summary>
        public bool ReadRegisters(Byte address, ref Byte[] Data)
        {
            uint[] data = new uint[3] { 0, 0, 0 };
            uint getBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 0x04, ref getBytes);
            Data[0] = (Byte)(data[0] & (0x000000FF));
            Data[1] = (Byte)((data[0] & (0x0000FF00)) >> 8);
            Data[2] = (Byte)((data[0] & (0x00FF0000)) >> 16);
            Data[3] = (Byte)((data[0] & (0xFF000000)) >> 24);
            if (getBytes != 4)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Twelve bytes are spread over the three words, and each word is split lowest byte first
        /// into Data[0..11]. Data needs twelve entries, and true requires exactly twelve bytes
        /// read.
        /// </summary>
        public bool ReadRegisters_12(Byte address, ref Byte[] Data)
        {
            uint[] data = new uint[3] { 0, 0, 0 };
            uint getBytes = 0;
            pxiPciWrapper.ReadRegistersViaI2C(address, data, 12, ref getBytes);
            Data[0] = (Byte)(data[0] & (0x000000FF));
            Data[1] = (Byte)((data[0] & (0x0000FF00)) >> 8);
            Data[2] = (Byte)((data[0] & (0x00FF0000)) >> 16);
            Data[3] = (Byte)((data[0] & (0xFF000000)) >> 24);

            Data[4] = (Byte)(data[1] & (0x000000FF));
            Data[5] = (Byte)((data[1] & (0x0000FF00)) >> 8);
            Data[6] = (Byte)((data[1] & (0x00FF0000)) >> 16);
            Data[7] = (Byte)((data[1] & (0xFF000000)) >> 24);

            Data[8] = (Byte)(data[2] & (0x000000FF));
            Data[9] = (Byte)((data[2] & (0x0000FF00)) >> 8);
            Data[10] = (Byte)((data[2] & (0x00FF0000)) >> 16);
            Data[11] = (Byte)((data[2] & (0xFF000000)) >> 24);

            if (getBytes != 12)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the read status is 0 and the reported length equals length. Failures log
        /// status and length through Debug.WriteLine, which only emits in debug builds.
        /// </summary>
        public bool ReadImage(Byte[] image, uint length)
        {
            bool initial = true;
            uint val;
            uint lenth = 0;
            val = pxiPciWrapper.ReadImage(image, ref lenth);

            initial = (val == 0 && length == lenth) ? true : false;
            if (!initial)
            {
                Debug.WriteLine(String.Format("Status {0} Lenfth {1}", val.ToString(), lenth.ToString()));
            }
            return initial;
        }

        /// <summary>
        /// A direction-1 request, the opposite of the host-to-device 0 used above, with a one-byte
        /// buffer. Returns false on a nonzero return code.
        /// </summary>
        public bool SendControlVenderCommand_EnableLED()
        {
            uint returnCode;   // Return code of sending command
            uint controlVenderActualLength = 0; // Number of data that was sent

            Byte[] buf_data = new Byte[3];

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000001;
            vendorRequestParameters.ui32Request = 0x000000BA;
            vendorRequestParameters.ui32Index = 0x00000001;
            vendorRequestParameters.ui32Value = 0x00000000;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000001;


            // Send control command and get return code
            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);

            if (returnCode != 0) return false;

            return true;
        }

        /// <summary>
        /// Returns the raw control-pipe code instead of a bool, with value carried in the index
        /// field.
        /// </summary>
        public uint ResetPinCtl(uint value)
        {
            uint returnCode;   // Return code of sending command
            uint controlVenderActualLength = 0; // Number of data that was sent

            Byte[] buf_data = new Byte[3];

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000001;
            vendorRequestParameters.ui32Request = 0x000000BB;
            vendorRequestParameters.ui32Index = value;                      // value = 0x00000001 high, = 0x00000000 high impedance
            vendorRequestParameters.ui32Value = 0x00000000;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000001;

            // Send control command and get return code
            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);

            return returnCode;
        }

        /// <summary>
        /// Returns buf_data[0] after the request whatever returnCode is; the buffer starts zeroed.
        /// </summary>
        public byte IdentifyUSB()
        {
            uint returnCode;   // Return code of sending command
            uint controlVenderActualLength = 0; // Number of data that was sent
            Byte[] buf_data = new Byte[3];

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000001;
            vendorRequestParameters.ui32Request = 0x00000075;
            vendorRequestParameters.ui32Index = 0x00000001;
            vendorRequestParameters.ui32Value = 0x00000000;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000001;

            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);
            return buf_data[0];
        }

        /// <summary>
        /// Sends the single payload byte 24 as a host-to-device request, returning false on a
        /// nonzero return code.
        /// </summary>
        public bool SendControlVenderCommand_SystemClock_24()
        {
            uint returnCode;   // Return code of sending command
            uint controlVenderActualLength = 0; // Number of data that was sent

            Byte[] buf_data = new Byte[3];
            buf_data[0] = 24;

            SVendorRequestParameters_cs vendorRequestParameters = default(SVendorRequestParameters_cs);
            vendorRequestParameters.ui32TransferDirection = 0x00000000;     // 0 -> Host to Device
            vendorRequestParameters.ui32Request = 0x000000BE;
            vendorRequestParameters.ui32Index = 0x00000000;
            vendorRequestParameters.ui32Value = 0x00000000;
            vendorRequestParameters.pDataBuffer = buf_data;
            vendorRequestParameters.ui32DataLength = 0x00000001;

            // Send control command and get return code
            returnCode = pxiPciWrapper.SendRequestThoughControlPipe(ref vendorRequestParameters, ref controlVenderActualLength);

            if (returnCode != 0) return false;
            return true;
        }

        public void SetReadImageWithHeader(bool Enable)
        {
            pxiPciWrapper.SetReadImageWithHeader(Enable);
        }


    }
}
