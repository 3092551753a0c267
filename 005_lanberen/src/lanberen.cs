/*
 * Declares the data shapes and constant tables shared with native code about a capture device.
 * BulkOutParameters_cs pairs a byte buffer with its length. SOBJParam_cs is a sequential,
 * fixed-size record of up to ten tracked objects, with each array marshalled inline at its
 * SizeConst. ToUI_TotalData_cs gathers object results for the UI. The constant classes give status
 * codes, image formats, property types and paths, pan control modes, USB direction, and
 * interpolation, color filter and display modes; code elsewhere compares values against them.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace lanberen
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BulkOutParameters_cs
	{
		public byte[] dataBuffer;
		public uint dataLength;

        /// <summary>
        /// Sizes the buffer and its length together, so a length of 512 gives a 512-byte buffer and
        /// dataLength of 512.
        /// </summary>
        public BulkOutParameters_cs(uint length)
        {
            dataLength = length;
            dataBuffer = new byte[dataLength];
        }
	};

	class PlatformConsoleDlg_struct
	{
		
		 public PlatformConsoleDlg_struct() 
		{

		}
	};

    /// <summary>
    /// Holds per-object data for up to ten objects; index i in each ten-entry array refers to the
    /// same object i.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SOBJParam_cs
    {
        /// <summary>
        /// UnmanagedType.Bool marshals each flag as a 4-byte Win32 BOOL, not as a 1-byte C# bool.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Bool)]
        public bool[] obj_alive;

        /// <summary>
        /// A byte, so the count stays within 0 to 255.
        /// </summary>
        public byte validObjNum;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.U4)]
        public UInt32[] objFrmCnt;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.U4)]
        public UInt32[] objectSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.U4)]
        public UInt32[] AOI;

        /// <summary>
        /// x and y of each object in turn: object i at [2 * i] and [2 * i + 1].
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.R8)]
        public double[] center;

        /// <summary>
        /// Has the same 20-double size as center, so it fits the same two-values-per-object
        /// pairing.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.R8)]
        public double[] caliCenter;

        /// <summary>
        /// Each System.Drawing.Rectangle is marshalled inline as four ints: X, Y, Width and Height.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public Rectangle[] rectBoundary;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.I4)]
        public int[] mObjectMoment;

        /// <summary>
        /// Marshalling needs each inline array's length to equal its SizeConst, so only a
        /// member_size of 10 matches this layout; other sizes only suit managed use.
        /// </summary>
        public SOBJParam_cs(int member_size)
        {
            obj_alive = new bool[member_size];
            validObjNum = 0;
            objFrmCnt = new UInt32[member_size];
            objectSize = new UInt32[member_size];
            AOI = new UInt32[member_size];
            // Each object holds a pair, so 10 objects hold 10 × 2 = 20 doubles, the count in
            // SizeConst above.
            center = new double[member_size * 2];
            caliCenter = new double[member_size * 2];
            rectBoundary = new Rectangle[member_size];
            mObjectMoment = new int[member_size];
        }
    };



    /// <summary>
    /// Has no StructLayout attribute, so it lays out sequentially by default but declares no
    /// MarshalAs sizes for its array.
    /// </summary>
    public struct ToUI_TotalData_cs
    {

        public int validObjNum;
        public ToUI_ObjectData_cs[] objectData;

        public double objectXmax;
        public double objectYmax;
       

        /// <summary>
        /// objectData gets member_size entries, each at its type's default, and the counts and
        /// maxima start at zero.
        /// </summary>
        public ToUI_TotalData_cs(int member_size)
        {
            validObjNum = 0;
            objectData = new ToUI_ObjectData_cs[member_size];
            objectXmax = 0;
            objectYmax = 0;
        }
    };


	/// <summary>
	/// Apart from success at zero, each status is a distinct bit: 1, 2, 4 and 8.
	/// </summary>
	public class CEvravioPciStatus
	{
		public const uint PCI_STATUS_SUCCESSFUL = 0x00000000;
		public const uint PCI_STATUS_FAILED = 0x00000001;
		public const uint PCI_STATUS_NOT_SUPPORTED = 0x00000002;
        public const uint PCI_STATUS_INVALID_PARAMETER = 0x00000004;
		public const uint PCI_STATUS_INSUFFICIENT_MEMORY = 0x00000008;
	}

	public class CEvravioDciStatus
	{

		public const uint DCI_STATUS_SUCCESSFUL = 0x00000000;
		public const uint DCI_STATUS_FAILED = 0x00000001;
		public const uint DCI_STATUS_NOT_SUPPORTED = 0x00000002;
		public const uint DCI_STATUS_INVALID_PARAMETER = 0x00000004;
		public const uint DCI_STATUS_INSUFFICIENT_MEMORY = 0x00000008;


		/// <summary>
		/// Each of these image types is a distinct single bit, from 0x1 up to 0x10000.
		/// </summary>
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RAW = 0x00000001;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RGB_332 = 0x00000002;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RGB_444 = 0x00000004;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RGB_555 = 0x00000008;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RGB_565 = 0x00000010;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_RGB_888 = 0x00000020;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_YCBCR = 0x00000100;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_JPEG = 0x00010000;

		/// <summary>
		/// Unlike the single-bit values above, these two are large multi-bit codes, so compare them
		/// for equality and do not test them as flags.
		/// </summary>
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_YUY2 = 0x59555932;
		public const uint DEVICE_CTRL_IMAGE_DATA_TYPE_MJPG = 0x4D4A5047;

		public const uint DEVICE_CTRL_PROPERTY_ENUMERATED_TYPES = 0x00000001;
		public const uint DEVICE_CTRL_PROPERTY_ENUMERATED_PROPERTIES = 0x00000002;
		public const uint DEVICE_CTRL_PROPERTY_CONFIGURE_STATUS = 0x00000004;

		public const uint DEVICE_CTRL_PROPERTY_TYPE_DAC = 0x00000001;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_GAIN = 0x00000002;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_LPF = 0x00000004;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_NE = 0x00000008;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_NOV = 0x00000010;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_NP = 0x00000020;
		public const uint DEVICE_CTRL_PROPERTY_TYPE_NY = 0x00000040;

		/// <summary>
		/// The sub types are sequential values 0, 1 and 2, not bits.
		/// </summary>
		public const uint DEVICE_CTRL_PROPERTY_SUB_TYPE_SINGLE_PATH = 0x00000000;
		public const uint DEVICE_CTRL_PROPERTY_SUB_TYPE_DOUBLE_PATH = 0x00000001;
		public const uint DEVICE_CTRL_PROPERTY_SUB_TYPE_BAYER_PATTERN = 0x00000002;

		/// <summary>
		/// PATH_ALL is zero, so a bitwise AND test can never detect it; the other paths are single
		/// bits from 1 to 0x20.
		/// </summary>
		public const uint DEVICE_CTRL_PROPERTY_PATH_ALL = 0x00000000;
		public const uint DEVICE_CTRL_PROPERTY_PATH_EVEN = 0x00000001;
		public const uint DEVICE_CTRL_PROPERTY_PATH_ODD = 0x00000002;
		public const uint DEVICE_CTRL_PROPERTY_PATH_B = 0x00000004;
		public const uint DEVICE_CTRL_PROPERTY_PATH_GB = 0x00000008;
		public const uint DEVICE_CTRL_PROPERTY_PATH_GR = 0x00000010;
		public const uint DEVICE_CTRL_PROPERTY_PATH_R = 0x00000020;
	}

	public class CEvravioDciPanExtCtrlStatus
	{
		public const uint PAN_EXT_CTRL_DEVICE_MODE_SPI = 0x00000000;
		public const uint PAN_EXT_CTRL_DEVICE_MODE_PS2 = 0x00000001;
		public const uint PAN_EXT_CTRL_DEVICE_MODE_USB = 0x00000002;

		public const uint PAN_EXT_CTRL_PS2_STREAM_MODE_2D_2B = 0x00000000;
		public const uint PAN_EXT_CTRL_PS2_STREAM_MODE_3D_3B = 0x00000001;
		public const uint PAN_EXT_CTRL_PS2_STREAM_MODE_3D_5B = 0x00000002;
	}

	public class CEvravioWpfCtrlStatus
	{
		public const uint WPF_CTRL_STATUS_SUCCESSFUL = 0x00000000;
		public const uint WPF_CTRL_STATUS_FAILED = 0x00000001;

	}

	public class CEvravioPciUSBDirection
	{
		/// <summary>
		/// OUT is 0 and IN is 1.
		/// </summary>
		public const int USBD_TRANSFER_DIRECTION_OUT = 0;
		public const int USBD_TRANSFER_DIRECTION_IN = 1;
	}


	public class CEvravioInterpolationMode
	{

		public const int INTERPOLATION_MODE_BG_GR = 0x1;
		public const int INTERPOLATION_MODE_GB_RG = 0x2;
		public const int INTERPOLATION_MODE_GR_BG = 0x4;
		public const int INTERPOLATION_MODE_RG_GB = 0x8;
		public const int INTERPOLATION_MODE_RG_GB_565 = 0x10;
		public const int INTERPOLATION_MODE_GB_RG_565 = 0x20;
		public const int INTERPOLATION_MODE_YCB_YCR = 0x40;
		public const int INTERPOLATION_MODE_CBY_CRY = 0x80;
		public const int INTERPOLATION_MODE_CRY_CBY = 0x100;
		public const int INTERPOLATION_MODE_YCR_YCB = 0x200;
		/// <summary>
		/// 0x60 is GB_RG_565 (0x20) combined with YCB_YCR (0x40), so a bitwise AND test for either
		/// of those also matches RGB_888; compare for equality instead.
		/// </summary>
		public const int INTERPOLATION_MODE_RGB_888 = 0x60;
	}

	public class CEvravioColorFilter
	{
		/// <summary>
		/// The filters are sequential values 0 to 3, not bit flags.
		/// </summary>
		public const int COLOR_FILTER_R = 0x0;
		public const int COLOR_FILTER_GR = 0x1;
		public const int COLOR_FILTER_GB = 0x2;
		public const int COLOR_FILTER_B = 0x3;
	}

	public class CEvravioDisplayMode
	{
		/// <summary>
		/// The modes are sequential values 0 to 2, so each mode is a single choice and cannot be
		/// combined.
		/// </summary>
		public const int DISPLAY_MODE_COLOR = 0x0;
		public const int DISPLAY_MODE_FILTER = 0x1;
		public const int DISPLAY_MODE_GRAY = 0x2;
	}

}
