/*
 * Byte constants naming the Bank4 flash register addresses and the flash command codes that
 * FlashDrv writes for initialization, erase and programming.
 */
using System;

namespace Tg2Register
{
    public class Bank4
    {
        public const Byte R_FLASH_CMD = 0x00;
        public const Byte R_FLASH_PAGE_ADDR = 0x01;
        public const Byte R_FLASH_PAGE_HADDR = 0x0A;

        public class FlashCmd
        {
            public const Byte IDLE = 0x00;
            public const Byte PROGRAM = 0x02;
            public const Byte PAGE_ERASE = 0x03;
            public const Byte MASS_ERASE = 0x04;
            public const Byte FLASH_EXT_XADR = 0x06;
            public const Byte FILL_SRAM = 0x0F;
        }
    }
}
