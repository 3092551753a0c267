/*
 * Declares managed copies of native parameter blocks and enums for camera and device platforms
 * (USB controllers, serial ports, frame grabbers, a mouse filter), so they can cross the interop
 * boundary. The structs carry no layout attribute, so C# gives them the default sequential layout:
 * field order defines the memory image and must match the native side exactly. The MarshalAs
 * attributes fix the marshaled size of individual bools, and the IntPtr fields change size with
 * process bitness. None of these types hold logic; they only carry values between callers and
 * native code.
 */
using System;
using System.Runtime.InteropServices;

namespace lanberen
{
    /// <summary>
    /// Has no members; it only shares the namespace's name.
    /// </summary>
    public class lanberen
    {

    }

    /// <summary>
    /// PLATFORM_NONE sits at -1, below the concrete platforms 0 to 2, and PLATFORM_ALL takes the
    /// next value, 3.
    /// </summary>
    internal enum LibUSB_Platform : int
    {
        PLATFORM_NONE = -1,
        PLATFORM_FX2 = 0,
        PLATFORM_FX3 = 1,
        PLATFORM_MOUSE_FILTER_DRIVER = 2,
        PLATFORM_ALL = 3
    }

    /// <summary>
    /// The values are not contiguous: REASS_MASK_UNUSED_BITS jumps to 0x10, skipping 0x04 and 0x08,
    /// so keep the explicit constants when adding members.
    /// </summary>
    internal enum LibUSB_REASS : int
    {
        REASS_DO_NOTHING = 0x00000000,
        REASS_NORMAL = 0x00000001,
        REASS_CX3_YUV422_8_2_RGB888 = 0x00000002,
        REASS_MASK_UNUSED_BITS = 0x00000010
    }

    public struct SCommPortParameters_cs
    {
        public byte ui8COMPortIndex;
        public UInt32 ui32BaudRate;
        /// <summary>
        /// I1 marshals this bool as one byte; without it the default is a four-byte Win32 BOOL,
        /// which would shift every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool bParityCheck;
        public byte ui8ByteSize;
        /// <summary>
        /// cParity is two bytes wide, unlike the single-byte ui8ByteSize and ui8StopBits around it.
        /// </summary>
        public UInt16 cParity;
        public byte ui8StopBits;
        public UInt32 ui32ReadBufferSize;
        public UInt32 ui32WriteBufferSize;
        public UInt32 ui32Timeouts;
    }

    public struct SCursorTracerAxisInfo_cs
    {
        /// <summary>
        /// With no MarshalAs attribute this bool marshals as a four-byte BOOL.
        /// </summary>
        public bool m_bIsUsed;
        public UInt32 m_ui32Address;
        public UInt32 m_ui32SourceBitH;
        public UInt32 m_ui32SourceBitL;
        public UInt32 m_ui32TargetBitH;
        public UInt32 m_ui32TargetBitL;
    }

    public struct SCursorTracerInfo_cs
    {
        public UInt32 byteNumber;
        public UInt32 bitNumber;
        public bool IsValid;
        public SCursorTracerAxisInfo_cs[] axisInfo;
    }

    public struct SCypressEZUSBFX2Parameters
    {
        public UInt32 ui32Length;
        /// <summary>
        /// UnmanagedType.Bool is the four-byte form, the same as the default, written out
        /// explicitly.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bQueryFrameRate;
    }

    public struct SDCUCParameters
    {
        public UInt32 ui32Length;
        public UInt32 ui32FIFOMode;
        public UInt32 ui32SystemClock;
        public UInt32 ui32VendorType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bQueryFrameRate;
        public byte ui8UnKnowTypeI2CId;
        public byte ui8UnKnowTypeI2CAddrLen;
    }

    public struct SMouseParameters
    {
        public UInt32 ui32Length;
        public SSFR[] ppsSFR;
        /// <summary>
        /// The count is stored apart from the ppsSFR array, so whoever fills the block has to keep
        /// the two in step.
        /// </summary>
        public UInt32 ui32NumberOfSFRs;
        public UInt32 ui32ImageWidth;
        public UInt32 ui32ImageHeight;
    }

    public struct SNIIMAQ1424Parameters
    {
        public UInt32 ui32Length;
        public UInt32 ui32RingBufferMode;
    }

    public struct SNIIMAQ1424Property_cs
    {
        public UInt32 ui32RingBufferMode;
    }

    public struct SOPDIParameters
    {
        public UInt32 ui32Length;
    }

    public struct SPAC207Parameters
    {
        public UInt32 ui32Length;
    }

    public struct SPAC7302Parameters
    {
        public UInt32 ui32Length;
    }

    public struct SPAP7501Parameters
    {
        public UInt32 ui32Length;
    }

    public struct SPAP7601Parameters
    {
        public UInt32 ui32Length;
    }

    public struct SPCI_OPEN_EX_cs
    {
        public UInt32 ui32Length;
        public Guid sPlatformID;
        public UInt32 ui32ImageWidth;
        public UInt32 ui32ImageHeight;
        public UInt32 ui32BitsPerPixel;
        public UInt32 ui32ResourceID;
        /// <summary>
        /// IntPtr fields take four bytes in a 32-bit process and eight in a 64-bit one, so the size
        /// of this struct depends on bitness.
        /// </summary>
        public IntPtr pPlatformCtrl;
        public IntPtr pPlatformConsoleDlg;
    }

    public struct SParamOfDevicePropertyDlg_cs
    {
        public Guid m_gPlatformGuid;
        public Guid m_gDeviceGuid;
        public uint m_ui32ImageWidth;
        public uint m_ui32ImageHeight;
        public uint m_ui32ImageDataSize;
        public uint m_ui32BitsPerPixel;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bBackupRegisterSettings;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bRestoreRegisterSettings;
        public uint m_ui32ImageDataType;
        public Int32 m_iIndexOfImageDataType;
        public Int32 m_iIndexOfRegisterBytes;
    }

    public struct SSFR
    {
        public UInt32 ui32Length;
        public UInt32 ui32Index;
        public UInt32 ui32Address;
        public UInt32 ui32Mask;
        public UInt32 ui32Operation;
    }

    public struct SSerialPortParameters
    {
        public UInt32 ui32Length;
        /// <summary>
        /// This is an untyped pointer, so the block it refers to is not marshaled along with this
        /// struct.
        /// </summary>
        public IntPtr pvoidCommPortParameters;
    }

    public struct SUIWrapperParam_cs
    {
        public uint ui32ImageWidth;
        public uint ui32ImageHeight;
        public uint ui32BitsPerPixel;
        public uint ui32BitsPerPixelOrig;
        public IntPtr pui16RawImageDataBuffer_cs;
        public IntPtr pui16RawImageData_cs;
        public IntPtr pui8RawImageData_cs;
        public IntPtr pui8DisplayBuffer_cs;
        public IntPtr pui8ColorFilter_cs;
        public uint ui32InterpolationMode;
        public uint ui32ImageDataType;
        public uint ui32ImageDataSize;
    }

    public struct SUSBMouseFilterParameters
    {
        public UInt32 ui32Length;
    }

    public struct SVendorRequestParametersEx_cs
    {
        public UInt32 ui32Function;
        public UInt32 ui32TransferDirection;
        public UInt32 ui32ReservedBits;
        public UInt32 ui32Request;
        public UInt32 ui32Value;
        public UInt32 ui32Index;
        /// <summary>
        /// ui32DataLength is held separately from the array and is not derived from
        /// pDataBuffer.Length.
        /// </summary>
        public Byte[] pDataBuffer;
        public UInt32 ui32DataLength;
    }

    public struct SVendorRequestParameters_cs
    {
        public UInt32 ui32TransferDirection;
        public UInt32 ui32Request;
        public UInt32 ui32Value;
        public UInt32 ui32Index;
        public Byte[] pDataBuffer;
        public UInt32 ui32DataLength;
    }

    public struct ToUI_ObjectData_cs
    {
        public int ID;
        public double x;
        public double y;
    }

    public struct _i2c_info_cs
    {
        /// <summary>
        /// All three flags use the four-byte BOOL form, so the struct marshals to twelve bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool I2C_400k;
        [MarshalAs(UnmanagedType.Bool)]
        public bool I2C_wo_stop;
        [MarshalAs(UnmanagedType.Bool)]
        public bool I2C_read_wo_stop;
    }

    public enum _if_type_cs : int
    {
        TYPE_2W_SPI = 0,
        TYPE_4W_SPI = 1,
        TYPE_I2C = 2
    }

    public struct _interface_info_cs
    {
        /// <summary>
        /// This field is a byte, while _if_type_cs is int-based. Its values 0 to 2 fit in a byte,
        /// but assigning one needs an explicit cast.
        /// </summary>
        public byte if_type;
        public byte i2c_id;
        public byte i2c_id_rs1;
    }
}
