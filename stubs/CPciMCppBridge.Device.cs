// Stand-in for the lost native half of CPciMCppBridge (006_part), the USB/I2C/SPI bridge to the
// sensor board. No board is here: this half keeps the board's registers in memory, shared by
// every bridge as they share one board, and answers image reads, bulk-out and vendor requests
// with the lengths asked for. Register access needs an open bridge. Register 0x7F selects the
// bank that the other registers of a transfer belong to, and reads the same in every bank. The
// board's sensor holds part ID 0x7685 in bank 0 registers 0x00 (low byte) and 0x01, the part the
// program and flash writer expect.
// Compiled into lanberen.
using System;
using System.Collections.Generic;
using TYEXLUSB;

namespace lanberen
{
    public static class CPxiGuid
    {
        public static readonly Guid GUID_OF_LIBUSB = new Guid("5A0C3F2E-7B41-4E8D-9C36-2F1B8D4A6E90");
    }

    public partial class CPciMCppBridge
    {
        private const uint STATUS_SUCCESS = 0, STATUS_FAILED = 1;
        private const uint BANK_REGISTER = 0x7F;
        // Keyed by bank << 16 | address.
        private static readonly Dictionary<uint, uint> boardRegisters = new Dictionary<uint, uint> { { 0x00, 0x85 }, { 0x01, 0x76 } };
        private static uint bank;
        private bool isOpen;
        private uint slaveId;

        public CPciMCppBridge() : this(IntPtr.Zero)
        {
        }

        public uint PCI_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel)
        {
            return FX3_SetGpif(ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, 8, 1, false, true);
        }

        public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode, uint image_pack_num, bool bHVsync_ActiveLow, bool bFwCheckSize)
        {
            return FX3_SetGpif(ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, gpif_width, image_pack_num, bHVsync_ActiveLow, bFwCheckSize);
        }

        public uint FX3_SetGpif(uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint ui32GpifWidth, uint ui32ImagePackNum, bool hvsync_activelow, bool fwCheckSize)
        {
            m_ui32ImageWidth = ui32ImageWidth;
            m_ui32ImageHeight = ui32ImageHeight;
            m_ui32BitsPerPixel = ui32BitsPerPixel;
            m_ui32ImageDataSize = ui32ImageWidth * ui32ImageHeight * ((ui32BitsPerPixel + 7) / 8);
            isOpen = true;
            return STATUS_SUCCESS;
        }

        public uint FX3_SetSpiMode(uint ui32SPIMode)
        {
            return isOpen ? STATUS_SUCCESS : STATUS_FAILED;
        }

        public uint PCI_Close()
        {
            ReleaseResources();
            return STATUS_SUCCESS;
        }

        public void ReleaseResources()
        {
            isOpen = false;
        }

        public uint Run()
        {
            return isOpen ? STATUS_SUCCESS : STATUS_FAILED;
        }

        public uint Stop()
        {
            return STATUS_SUCCESS;
        }

        public short Get_bcdUSB()
        {
            return 0x300;
        }

        public uint SetI2cSlaveID(uint ui32SlaveID, uint ui32AddressBytes)
        {
            slaveId = ui32SlaveID;
            return STATUS_SUCCESS;
        }

        public uint ReadRegisterViaI2C(uint ui32Address, ref uint ui32Data, uint ui32DataLength, ref uint ui32Done)
        {
            uint[] data = { 0 };
            uint status = ReadRegistersViaI2C(ui32Address, data, Math.Min(ui32DataLength, 4), ref ui32Done);
            ui32Data = data[0];
            return status;
        }

        public uint WriteRegisterViaI2C(uint ui32Address, ref uint ui32Data, uint ui32DataLength, ref uint ui32Done)
        {
            return WriteRegistersViaI2C(ui32Address, new[] { ui32Data }, Math.Min(ui32DataLength, 4), ref ui32Done);
        }

        public uint WriteRegistersViaI2C(uint ui32Address, ref uint ui32Data, uint ui32DataLength, ref uint ui32Done)
        {
            return WriteRegisterViaI2C(ui32Address, ref ui32Data, ui32DataLength, ref ui32Done);
        }

        /// <summary>
        /// Byte n of the transfer is register ui32Address + n, packed little-endian four to a word.
        /// </summary>
        public uint ReadRegistersViaI2C(uint ui32Address, uint[] pui32Data, uint ui32DataLength, ref uint ui32Done)
        {
            ui32Done = 0;
            if (!isOpen)
                return STATUS_FAILED;
            lock (boardRegisters)
            {
                Array.Clear(pui32Data, 0, pui32Data.Length);
                for (uint n = 0; n < ui32DataLength; n++)
                {
                    uint value = bank;
                    if (ui32Address + n != BANK_REGISTER)
                        boardRegisters.TryGetValue(bank << 16 | ui32Address + n, out value);
                    pui32Data[n / 4] |= (value & 0xFF) << (int)(8 * (n % 4));
                }
            }
            ui32Done = ui32DataLength;
            return STATUS_SUCCESS;
        }

        public uint WriteRegistersViaI2C(uint ui32Address, uint[] pui32Data, uint ui32DataLength, ref uint ui32Done)
        {
            ui32Done = 0;
            if (!isOpen)
                return STATUS_FAILED;
            lock (boardRegisters)
            {
                uint transferBank = bank;
                for (uint n = 0; n < ui32DataLength; n++)
                {
                    uint value = (pui32Data[n / 4] >> (int)(8 * (n % 4))) & 0xFF;
                    if (ui32Address + n == BANK_REGISTER)
                        bank = value;
                    else
                        boardRegisters[transferBank << 16 | ui32Address + n] = value;
                }
            }
            ui32Done = ui32DataLength;
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Gives one frame of the size opened (bytes per pixel rounded up), or what fits in image.
        /// </summary>
        public uint ReadImage(byte[] image, ref uint ui32Length)
        {
            if (!isOpen)
            {
                ui32Length = 0;
                return STATUS_FAILED;
            }
            ui32Length = Math.Min(m_ui32ImageDataSize, (uint)image.Length);
            Array.Clear(image, 0, (int)ui32Length);
            return STATUS_SUCCESS;
        }

        public void SetReadImageWithHeader(bool bEnable)
        {
        }

        public void SetImageReassemble(uint ui32Mode)
        {
        }

        public uint SendBulkOutPacket(ref BulkOutParameters_cs parameters, ref uint ui32Done)
        {
            ui32Done = isOpen ? parameters.dataLength : 0;
            return isOpen ? STATUS_SUCCESS : STATUS_FAILED;
        }

        public uint ReadInterruptIn(int endpoint, byte[] buffer, int length)
        {
            return isOpen ? STATUS_SUCCESS : STATUS_FAILED;
        }

        /// <summary>
        /// The board is a QSPI slave that is ready; other requests carry no data back.
        /// </summary>
        public uint SendRequestThoughControlPipe(ref SVendorRequestParameters_cs parameters, ref uint ui32Done)
        {
            ui32Done = 0;
            if (!isOpen)
                return STATUS_FAILED;
            if (parameters.ui32TransferDirection == (uint)USB_TRANSFER_DIRECTION.DEVICE_TO_HOST
                && parameters.ui32Request == (uint)VEND_REQUEST.VEND_REQUEST_QSPI_GET_STATUS)
                parameters.pDataBuffer[0] = 2;
            ui32Done = parameters.ui32DataLength;
            return STATUS_SUCCESS;
        }
    }
}
