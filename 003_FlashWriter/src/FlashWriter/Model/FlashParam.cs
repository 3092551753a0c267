using System.Collections.Generic;

namespace FlashWriter.Model
{
    public class FlashParam
    {
        public const int TO_DO_ERASE_SINGLE = 1;
        public const int TO_DO_ERASE_MASS = 2;
        public const int TO_DO_PROGRAM = 3;
        public const int TO_DO_SKIP = 4;
        /// <summary>
        /// The controls' CRC job; no button asks for it and the controls do nothing for it.
        /// </summary>
        public const int FLASH_CRCATP = 5;

        public int toDo = 0;

        public List<int> startPageList = new List<int>();
        public List<string> pathList = new List<string>();
        public byte[][] initialCommands = null;     // initial commands to send after pre-defined commands / Matrix(command, align)

        public FlashParam() { }

        /// <summary>
        /// Always returns 1. Binaries are stored as parallel entries in startPageList and pathList.
        /// </summary>
        public int AddBinary(int startPage, string filePath)
        {
            int result = 1;
            startPageList.Add(startPage);
            pathList.Add(filePath);
            return result;
        }

        /// <summary>
        /// Adds a page with no path, so pathList stays empty for erase jobs.
        /// </summary>
        public int AddErasePages(int page)
        {
            int result = 1;
            startPageList.Add(page);
            return result;
        }

        /// <summary>
        /// Stores the reference, so a later change to the caller's array is also seen here.
        /// </summary>
        public int ReplaceInitialCommands(byte[][] initialCommandsIn)
        {
            int result = 1;
            initialCommands = initialCommandsIn;
            result = 0;
            return result;
        }
    }

    /// <summary>
    /// Connection settings for the controls; ViewModelReinit replaces the whole object.
    /// </summary>
    public class FlashMiscParam
    {
        // base parameters
        public int _is_spi = 0;
        public uint _slaveid = 0;   // uint slave_id

        // to hwid device
        public uint _hwID = 0;

        // to hid class
        public string _pid = "";
        public string _vid = "";
        public int _is_RealChip = 0;     // realchip:0 , fpga:1
        public int _speed = 0;

        public FlashMiscParam() { }
    }
}
