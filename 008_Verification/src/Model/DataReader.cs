/*
 * Reads event status and report payloads from a sensor through the shared PageViewModels, over
 * either the "hidi2c" driver or a register interface. CheckEvent, GetDataDescription and
 * GetReportData each check the driver on every call to choose the path. GetReportData copies as
 * many values as the DataDescription filled in by GetDataDescription says.
 * FastGetReportDataFromFX3 instead sizes the payload from the first chunk itself. Register-path
 * requests go through SentHostRequest, which writes a request code and polls until the register
 * reads zero. SetEventClear writes the event type before sending the clear request.
 */
using System;
using Verification.ViewModels;
using CommonTool;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using Verification.Common;
using System.Xml.Serialization;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Media.Animation;
using System.Security.Policy;
using System.Windows.Media.Media3D;

namespace Verification.Model
{
    internal class DataReaderClass
    {
        /// <summary>
        /// Interrupt mode reads a GPIO level before touching the status register, while polling
        /// mode reads the status on every call.
        /// </summary>
        public const int REPORT_TYPE_INTERRUPT = 1;
        public const int REPORT_TYPE_POLLING = 2;
        /// <summary>
        /// Sizes tempArray, which has to hold the 128-value chunks burst-read on the register path.
        /// </summary>
        private const int RPT_LENGTH = 128;
        private const int DEFAULT_TINDEX = 1024;
        private PageViewModels _share;
        private uint[] tempArray;
        /// <summary>
        /// The level that the interrupt GPIO must read for CheckEvent to treat an event as pending.
        /// </summary>
        private int _interrupt_level = 0;
        #region public constructor


        private int _interruptHandleType = REPORT_TYPE_POLLING;
        public DataReaderClass(PageViewModels share, int interruptHandleTypeIn, int iohighlow)
        {

            _share = share;
            _interruptHandleType = interruptHandleTypeIn;
            _interrupt_level = iohighlow;
            tempArray = new uint[RPT_LENGTH];

        }
        #endregion public constructor
        #region Get data and interrupt
        /// <summary>
        /// Leaves intoStatus at 0 when no read is made. In interrupt mode the status register is
        /// read only if the GPIO read succeeds and matches the configured level. In polling mode it
        /// is read on every call. The hidi2c path reads R_OP_HOST_EVENT and the other path reads
        /// R_INTO_STATUS.
        /// </summary>
        public int CheckEvent(ref uint intoStatus)
        {
            int status = Constants.FAIL;
            int canRead = TGConstants.FALSE;
            byte data = 0;
            intoStatus = 0;
            switch (_interruptHandleType)
            {
                case REPORT_TYPE_INTERRUPT:
                    if (_share.ShareReadHostInterruptGPIO(ref data) == TGConstants.SUCCESS)
                    {
                        if (data == _interrupt_level)
                            canRead = TGConstants.TRUE;
                    }
                    break;
                case REPORT_TYPE_POLLING:
                    canRead = TGConstants.TRUE;
                    break;
            }
            if (canRead == TGConstants.TRUE)
            {
                if (_share.CheckDriverValid("hidi2c") == TGConstants.TRUE)
                    intoStatus = _share.ShareRegisterRead(TGRegisters.R_OP_HOST_EVENT);
                else
                    intoStatus = _share.ShareRegisterRead(TGRegisters.R_INTO_STATUS);
                // Readings of 0xff and 0xee are folded to 0, so callers see them as no event.
                if (intoStatus == 0xff || intoStatus == 0xee)
                    intoStatus = 0;
            }
            return status;
        }
        #endregion Get data and interrupt
        #region parameter
        public int SetINTparameter(uint eventType)
        {

            _share.ShareRegisterWrite(TGRegisters.R_OP_HOST_PARA, (byte)eventType);
            return TGConstants.SUCCESS;
        }
        /// <summary>
        /// Splits tIndex across two byte registers, low byte first: 1024 gives 0x00 then 0x04. Bits
        /// above 16 are dropped.
        /// </summary>
        public int SetJPEGparameter(uint tIndex)
        {
            _share.ShareRegisterWrite(TGRegisters.R_OP_HOST_PARA0_REG, (byte)(tIndex & 0xFF));
            _share.ShareRegisterWrite(TGRegisters.R_OP_HOST_PARA1_REG, (byte)((tIndex >> 8) & 0xFF));
            return TGConstants.SUCCESS;
        }
        #endregion  parameter
        #region GetDescrption
        /// <summary>
        /// The event type is written to R_OP_HOST_PARA before either path reads, so the description
        /// belongs to that event. The CheckDriverValid result only picks the path and is then
        /// overwritten by the read status.
        /// </summary>
        public int GetDataDescription(uint eventType, ref DataDescription descript)
        {
            int status = TGConstants.SUCCESS;

            status = _share.CheckDriverValid("hidi2c");
            SetINTparameter(eventType);
            if (status == TGConstants.TRUE)
            {
                status = GetDataDescriptionFromHID(eventType, ref descript);
            }
            else
            {
                status = GetDataDescriptionFromIO(eventType, ref descript);
            }


            return status;
        }
        #endregion GetDescrption
        /// <summary>
        /// retArray must already hold at least description.totalLength elements, because both paths
        /// copy into it without resizing.
        /// </summary>
        public int GetReportData(DataDescription description, uint eventtype, ref uint[] retArray)
        {
            int status = TGConstants.SUCCESS;
            status = _share.CheckDriverValid("hidi2c");
            if (status == TGConstants.TRUE)
            {
                status = GetReportDataFromHID(description, eventtype, ref retArray);
            }
            else
            {
                status = GetReportDataFromFX3(description, ref retArray);
            }
            return status;
        }

        /// <summary>
        /// Assembles a little-endian value: elements 0x10,0x02,0x00,0x00 give 0x0210 = 528. Each
        /// element is shifted whole, so each one has to hold a single byte value.
        /// </summary>
        private uint _array_to_variable(uint[] array, int offset, int length)
        {
            uint retvalue = 0;
            for (int i = offset; i < offset + length; i++)
                retvalue += (array[i] << (8 * (i - offset)));
            return retvalue;
        }
        /// <summary>
        /// Same little-endian assembly for raw bytes. With length 4 the int can come out negative
        /// when the top byte is 0x80 or more, before callers cast it to uint.
        /// </summary>
        private int _array_to_variable(byte[] array, int offset, int length)
        {
            int retvalue = 0;
            for (int i = offset; i < offset + length; i++)
                retvalue += (array[i] << (8 * (i - offset)));
            return retvalue;
        }
        /// <summary>
        /// Sends REQ_DATA_INIT and, once the request register clears, burst-reads 32 values from
        /// the report SRAM register. These are split into eight 4-byte little-endian fields in
        /// DataDescription order. If the request times out, that status is returned and descript is
        /// left untouched.
        /// </summary>
        private int GetDataDescriptionFromIO(uint eventType, ref DataDescription descript)
        {
            uint[] buffer = new uint[32];
            int status = -1;


            status = SentHostRequest(TGRegisters.R_OP_HOST_REQ, HostReq.REQ_DATA_INIT);
            if (status != TGConstants.SUCCESS)
                return status;
            _share.ShareRegisterBrustRead(buffer, TGRegisters.R_RPT_SRAM_DATA_REG, 32);



            descript.totalLoop = (uint)_array_to_variable(buffer, 0, 4);
            descript.totalLength = (uint)_array_to_variable(buffer, 4, 4);
            descript.maxSizePerPacket = (uint)_array_to_variable(buffer, 8, 4);
            descript.dataformat = (uint)_array_to_variable(buffer, 12, 4);
            descript.T2 = (uint)_array_to_variable(buffer, 16, 4);
            descript.T3 = (uint)_array_to_variable(buffer, 20, 4);
            descript.T4 = (uint)_array_to_variable(buffer, 24, 4);
            descript.T5 = (uint)_array_to_variable(buffer, 28, 4);
            status = TGConstants.SUCCESS;

            return status;
        }
        /// <summary>
        /// A positive return from HIDGetVendorReportLength means the report arrived, and the same
        /// eight-field layout is then decoded. Zero or negative values are returned as they are,
        /// with descript untouched.
        /// </summary>
        private int GetDataDescriptionFromHID(uint eventType, ref DataDescription descript)
        {
            byte[] buffer = new byte[256];
            int status = -1;

            status = _share.HIDGetVendorReportLength(ref buffer, (byte)(eventType));
            if (status > 0)
            {
                descript.totalLoop = (uint)_array_to_variable(buffer, 0, 4);
                descript.totalLength = (uint)_array_to_variable(buffer, 4, 4);
                descript.maxSizePerPacket = (uint)_array_to_variable(buffer, 8, 4);
                descript.dataformat = (uint)_array_to_variable(buffer, 12, 4);
                descript.T2 = (uint)_array_to_variable(buffer, 16, 4);
                descript.T3 = (uint)_array_to_variable(buffer, 20, 4);
                descript.T4 = (uint)_array_to_variable(buffer, 24, 4);
                descript.T5 = (uint)_array_to_variable(buffer, 28, 4);
                status = TGConstants.SUCCESS;
            }
            return status;

        }
        /// <summary>
        /// Busy-waits for times_ms * 10000 loop iterations, so the real time spent depends on CPU
        /// speed.
        /// </summary>
        private void _func_delay_Nms(uint times_ms)
        {
            uint i = 0, j;
            j = times_ms * 10000;
            while (true)
            {
                i++;
                if (i > j)
                    break;
            }
        }
        /// <summary>
        /// The register is read back at the same address that was written, and zero there ends the
        /// wait with success. If it is still nonzero after more than 5000 polls, each preceded by
        /// one _func_delay_Nms(1) spin, the method returns 2.
        /// </summary>
        public int SentHostRequest(byte address, uint data)
        {
            uint temp = 0xff;
            int cnt = 0;
            int status = TGConstants.SUCCESS;
            _share.ShareRegisterWrite(address, (byte)data);
            while (true)
            {

                _func_delay_Nms(1);
                temp = _share.ShareRegisterRead(address);
                if (temp != 0)
                {
                    cnt++;
                    if (cnt > 5000)
                    {
                        status = 2;
                        return status;
                    }
                }
                else
                {
                    break;
                }

            }


            return TGConstants.SUCCESS;
        }
        /// <summary>
        /// Copies the payload in chunks of at most 128 values and issues REQ_DATA_REQUEST before
        /// each one: a totalLength of 300 reads 128, 128 and 44. A request timeout stops the loop
        /// and returns its status, leaving retArray partly filled.
        /// </summary>
        private int GetReportDataFromFX3(DataDescription description, ref uint[] retArray)
        {
            int status = TGConstants.SUCCESS;

            uint i = 0;
            uint j;
            uint total;
            total = 128;

            while (i < description.totalLength)
            {
                status = SentHostRequest(TGRegisters.R_OP_HOST_REQ, HostReq.REQ_DATA_REQUEST);
                if (status != TGConstants.SUCCESS)
                    return status;
                if (!((description.totalLength - i) < total))
                    j = total;
                else
                    j = description.totalLength - i;
                _share.ShareRegisterBrustRead(tempArray, TGRegisters.R_RPT_SRAM_DATA_REG, j);
                Array.Copy(tempArray, 0, retArray, i, j);
                i = i + j;
            }
            status = TGConstants.SUCCESS;
            return status;
        }
        /// <summary>
        /// Gives the payload length from the event type and the count in the first word: 3
        /// detections give 3 * 10 + 2 = 32. Some events have a fixed length regardless of the
        /// count, and unknown events give 0.
        /// </summary>
        private uint FastLength_check(uint isrval, uint num)
        {
            uint length_value = 0;
            switch (isrval)
            {
                case TGEvents.DETECTION_EVENT:
                    length_value = num * 10 + 2;
                    break;
                case TGEvents.SEGMENTATION_EVENT:
                    length_value = 150;
                    break;
                case TGEvents.SKELETON_EVENT:
                    length_value = num * 116 + 2;
                    break;
                case TGEvents.FACIAL_KEYPOINT_EVENT:
                    length_value = 142;
                    break;
                case TGEvents.HAND_KEYPOINT_EVENT:
                    length_value = 138;
                    break;
                case TGEvents.SKELETON_PLUS_EVENT:
                    length_value = num * 70 + 2;
                    break;
                case TGEvents.DETECTION_PLUS_EVENT:
                    length_value = num * 24 + 2;
                    break;
                case TGEvents.PPG0_EVENT:
                    return 4;
                case TGEvents.PPG1_EVENT:
                    return 8;
                case TGEvents.FACEID_EVENT:
                    return 0x8136;
                case TGEvents.FACEID_NO_FACE_EVENT:
                    return 1;
                default:
                    break;
            }

            return length_value;
        }
        /// <summary>
        /// Reads 256-byte vendor reports until totalLength bytes have been copied. A nonzero status
        /// from the HID call, which has retried already, ends the read and is returned.
        /// </summary>
        private int GetReportDataFromHID(DataDescription description, uint eventtype, ref uint[] retArray)
        {
            byte[] buffer = new byte[256];
            uint Index = 0;
            uint RemainCount = description.totalLength;
            uint totalsize = 0;
            ushort gstatus = 0;
            while (RemainCount != 0)
            {
                // Index, the number of bytes copied so far, is passed with each request.
                gstatus = (ushort)_share.HIDGetVendorReport(ref buffer, Index, (byte)eventtype);
                if (gstatus == 0)
                {
                    // The last slice copies only what remains: a totalLength of 600 copies 256,
                    // 256 and then 88.
                    if (!(RemainCount < 256))
                        totalsize = 256;
                    else
                        totalsize = RemainCount;
                    Array.Copy(buffer, 0, retArray, Index, totalsize);
                    Index = Index + totalsize;
                    RemainCount = RemainCount - totalsize;
                }
                else
                    break;
            }
            return gstatus;
        }
        /// <summary>
        /// Returns the status of the clear request, so a timeout value of 2 reaches the caller; the
        /// initial CLEAR_FAIL value is always replaced.
        /// </summary>
        public int SetEventClear(uint eventType)
        {
            int status = Constants.CLEAR_FAIL;

            _share.ShareRegisterWrite(TGRegisters.R_OP_HOST_PARA, (byte)eventType);
            status = SentHostRequest(TGRegisters.R_OP_HOST_REQ, HostReq.REQ_STATE_CLR);

            return status;
        }
        /// <summary>
        /// Reads 16 values starting at register 0x50 into buf, between setting the event parameter
        /// to NONE and clearing NONE. buf must hold at least 16 elements. Returns SUCCESS whatever
        /// the request status.
        /// </summary>
        public int GetExceptionInfo(uint[] buf)
        {
            SetINTparameter(TGEvents.NONE);
            _share.ShareRegisterBrustRead(buf, 0x50, 16);
            SetEventClear(TGEvents.NONE);
            return TGConstants.SUCCESS;
        }
        /// <summary>
        /// Reads the first 128 values, then FastLength_check turns isrval and tempArray[0] into the
        /// total. retArray is replaced with a new array of that size. Each later chunk of at most
        /// 128 values needs another REQ_FAST_DATA_REQUEST. A total of 0 leaves retArray empty.
        /// </summary>
        public int FastGetReportDataFromFX3(uint isrval, ref uint[] retArray)
        {
            int status = TGConstants.SUCCESS;

            uint i = 0;
            uint j;
            uint data_desp;

            status = SentHostRequest(TGRegisters.R_OP_HOST_REQ, HostReq.REQ_FAST_DATA_REQUEST);
            if (status != TGConstants.SUCCESS)
                return status;
            _share.ShareRegisterBrustRead(tempArray, TGRegisters.R_RPT_SRAM_DATA_REG, 128);
            data_desp = FastLength_check(isrval, tempArray[0]);
            retArray = new uint[data_desp];
            // The first read already holds up to 128 values, so a 32-value payload is copied whole
            // and the loop below never runs.
            if (data_desp < 128)
                j = data_desp;
            else
                j = 128;
            Array.Copy(tempArray, 0, retArray, i, j);
            i = i + j;


            while (i < data_desp)
            {
                if (!((data_desp - i) < 128))
                    j = 128;
                else
                    j = data_desp - i;
                status = SentHostRequest(TGRegisters.R_OP_HOST_REQ, HostReq.REQ_FAST_DATA_REQUEST);
                if (status != TGConstants.SUCCESS)
                    return status;
                _share.ShareRegisterBrustRead(tempArray, TGRegisters.R_RPT_SRAM_DATA_REG, j);
                Array.Copy(tempArray, 0, retArray, i, j);
                i = i + j;
            }
            status = TGConstants.SUCCESS;
            return status;
        }
    }
    #region internal class
    /// <summary>
    /// Filled in field order from the 32-byte description, each field 4 bytes little-endian.
    /// totalLength sets how much GetReportData copies.
    /// </summary>
    internal class DataDescription
    {
        public uint totalLoop;
        public uint totalLength;
        public uint maxSizePerPacket;
        public uint dataformat;
        public uint T2, T3, T4, T5;
    }
    #endregion internal class
}
