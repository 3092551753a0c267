/*
 * Declares static P/Invoke bindings into two native Cdecl libraries and keeps no state of its own,
 * so every call goes straight to native code. The hidapi.dll entries cover USB HID work:
 * enumerating devices, opening one by vendor/product ID, path or usage, moving reports, and
 * reading descriptor strings. An opened device comes back as an IntPtr handle that stays valid
 * until hid_close. The hidtest.dll entries take IntPtr handles through setter functions, and
 * otherwise exchange bytes, 16- and 32-bit values and byte buffers addressed by bank, address,
 * page or offset.
 */
using System;
using System.Runtime.InteropServices;


namespace CyleRa.Model
{
    public class EVRAVIOLib
    { 
        /// <summary>
        /// These are bare file names, so Windows finds both DLLs through its normal DLL search
        /// order. A missing file shows up as DllNotFoundException on the first call into that
        /// library, not at startup.
        /// </summary>
        private const string HIDAPI_LIBRARY = "hidapi.dll";
        private const string HIDTEST_LIBRARY = "hidtest.dll";
        #region Dll Imports

        /// <summary>
        /// In hidapi, hid_init must succeed (return 0) before the other calls, and hid_exit frees
        /// the library's state once all handles are closed. Both return -1 on failure.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_init();

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_exit();

        /// <summary>
        /// Returns the head of a native linked list of device-info structs, or IntPtr.Zero when
        /// nothing matches. Passing 0 for an ID matches any vendor or product. The list must be
        /// released with hid_free_enumeration after it has been walked.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern IntPtr hid_enumerate(UInt16 vendor_id, UInt16 product_id);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void hid_free_enumeration(IntPtr devices);

        /// <summary>
        /// Returns IntPtr.Zero when no device opens. A non-zero handle must end up in hid_close and
        /// must not be used after that.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern IntPtr hid_open(UInt16 vendor_id, UInt16 product_id, string serial_number);
            
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern IntPtr hid_open_usage(UInt16 vendor_id, UInt16 product_id, UInt16 usage_page, UInt16 usage);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_close(IntPtr device);

        /// <summary>
        /// The byte[] is pinned and passed as a pointer, so length must not exceed data.Length. In
        /// hidapi, data[0] is the report ID (0 for devices without numbered reports), and the
        /// return is the number of bytes written or -1.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_write(IntPtr device, byte[] data, int length);

        /// <summary>
        /// Returns the number of bytes read, 0 when the timeout passes with no report (-1 as
        /// milliseconds waits indefinitely), or -1 on error. length must again fit inside data.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_read_timeout(IntPtr device, byte[] data, int length, int milliseconds);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_set_nonblocking(IntPtr device, int nonblock);

        /// <summary>
        /// Feature reports also start with the report ID in data[0]. For hid_get_feature_report
        /// that byte must be set before the call, and the returned count includes it.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_send_feature_report(IntPtr device, byte[] data, int length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_feature_report(IntPtr device, byte[] data, int length);

        /// <summary>
        /// These write a wide-character string into unmanaged memory the caller allocates.
        /// max_length counts characters, and wchar_t is 2 bytes on Windows, so max_length 128 needs
        /// a 256-byte buffer, which Marshal.PtrToStringUni can read back.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_manufacturer_string(IntPtr device, IntPtr string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_product_string(IntPtr device, IntPtr string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_serial_number_string(IntPtr device, IntPtr string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_indexed_string(IntPtr device, int string_index, IntPtr string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_set_debug(int debug);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_error(IntPtr device);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern IntPtr hid_error(IntPtr device);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_read(IntPtr device, byte[] data, int length);

        /// <summary>
        /// Unlike the IntPtr string getters above, these write into a managed byte[], so max_length
        /// must not exceed the array's length.
        /// </summary>
        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_manufacturer_string_encoded(IntPtr device, byte [] string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_product_string_encoded(IntPtr device, byte[] string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int hid_get_serial_number_string_encoded(IntPtr device, byte[] string_buffer, int max_length);

        [DllImport(HIDAPI_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern IntPtr hid_open_path(string path);
        
        /// <summary>
        /// Each setter takes an IntPtr, the type the hid_open functions return, and returns
        /// nothing, so the call itself does not report whether the handle was taken.
        /// </summary>
        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetI2cIoHandle(IntPtr I2cIo);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetI2cVenIoHandle(IntPtr I2cIo);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void SetHidAddress(UInt16 HidAddress);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteRegister(byte Bank, byte Addr, byte Data);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern byte ReadRegister(byte Bank, byte Addr);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteUserRegister(byte Bank, byte Addr, byte Data);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern byte ReadUserRegister(byte Bank, byte Addr);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern UInt16 ReadFormatVersion();

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void EraseFlashFrom(UInt16 page, UInt32 size);

        /// <summary>
        /// With no MarshalAs attribute, the bool return is read as a 4-byte Win32 BOOL, and any
        /// non-zero value becomes true.
        /// </summary>
        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool Reset();

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteExtUrFuncSwitch(byte val);

        /// <summary>
        /// No length is passed with buf, so the native side gets no size for it, and the array must
        /// already be large enough for whatever is written into it.
        /// </summary>
        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ReadExtUrOutputSRAM(byte[] buf, byte isrtype, UInt32 offset);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ReadExtUrOutputLength(byte[] buf, byte isrtype);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int WriteExtUrSensorReg16bit(UInt16 bank, UInt16 address, UInt16 val);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ReadExtUrSensorReg16bit(UInt16 bank, UInt16 address);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int WriteExtUrSensorReg8bit(byte bank, byte address, byte val);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern int ReadExtUrSensorReg8bit(byte bank, byte address);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteUrFunc(byte f);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteUrType(byte t);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteUrLength(UInt32 length);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void WriteUrParam(UInt16 p);

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern UInt16 ReadUrParam();

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern UInt16 ReadUrChecksum();

        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern UInt16 ReadUrFunc();

        /// <summary>
        /// data is pinned for the call and sent with an explicit datasize and offset; datasize must
        /// not exceed data.Length.
        /// </summary>
        [DllImport(HIDTEST_LIBRARY, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void Write256bData(byte [] data, UInt32 datasize, UInt32 offset);

        #endregion Dll Imports
    }
}
