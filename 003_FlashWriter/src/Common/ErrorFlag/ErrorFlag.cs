/*
 * Defines status codes as single-bit flags in three separate bit ranges, each with its own mask,
 * so one Int32 can carry driver, flash and control results together and each range can be pulled
 * out with a bitwise AND.
 */
using System;

namespace Common.ErrorFlag
{
    public class ErrorFlag
    {
       /// <summary>
       /// Bits 0–7. DRIVER_SUCCESS is zero, so it sets no bit and shows only as (code &amp;
       /// DRIVER_MASK) == 0.
       /// </summary>
       public const Int32 DRIVER_MASK = 0xFF;
        public const Int32 DRIVER_SUCCESS = 0x00;
        public const Int32 DRIVER_FAIL = 0x01;
        public const Int32 DRIVER_OPENPORT = 0x02;
        public const Int32 DRIVER_CLOSEPORT = 0x04;
        public const Int32 DRIVER_READREG = 0x08;
        public const Int32 DRIVER_WRITEREG = 0x10;
        public const Int32 DRIVER_WRITEREGS = 0x20;
        public const Int32 DRIVER_SET_SLAVEID = 0x40;

        /// <summary>
        /// Bits 8–19. Here success has its own bit, 0x100.
        /// </summary>
        public const Int32 FLASH_MASK = 0xFFF00;
        public const Int32 FLASH_SUCCESS = 0x100;
        public const Int32 FLASH_FAIL = 0x200;
        public const Int32 FLASH_OPENPORT = 0x400;
        public const Int32 FLASH_CLOSEPORT = 0x800;
        public const Int32 FLASH_WRITE_INITIALCODES = 0x1000;
        public const Int32 FLASH_PAGE_ERASE = 0x2000;
        public const Int32 FLASH_MASS_ERASE = 0x4000;
        public const Int32 FLASH_WRITE_SINGLE_PAGE = 0x8000;
        public const Int32 FLASH_SET_GELICH = 0x10000;
        public const Int32 FLASH_CHECK_HWID = 0x20000;
        public const Int32 FLASH_SET_SPEED = 0x40000;
        public const Int32 FLASH_GET_BCDUSB = 0x80000;

        /// <summary>
        /// Bits 20–28, with no success value. For example, 0x200400 &amp; CONTROL_MASK gives
        /// 0x200000 (CONTROL_OPENPORT), while the same code &amp; FLASH_MASK gives 0x400
        /// (FLASH_OPENPORT).
        /// </summary>
        public const Int32 CONTROL_MASK = 0x1FF00000;
        public const Int32 CONTROL_FAIL = 0x100000;
        public const Int32 CONTROL_OPENPORT = 0x200000;
        public const Int32 CONTROL_CLOSEPORT = 0x400000;
        public const Int32 CONTROL_CHECK_HWID = 0x800000;
        public const Int32 CONTROL_ERASE_SINGLE = 0x1000000;
        public const Int32 CONTROL_ERASE_MASS = 0x2000000;
        public const Int32 CONTROL_FLASH_PROGRAM = 0x4000000;
        public const Int32 CONTROL_NO_INITIAL_FILE = 0x8000000;
        public const Int32 CONTROL_BCD_USB = 0x10000000;
    }
}
