/*
 * Drives flash programming on a sensor through one SensorDriver: OpenPort creates and opens it,
 * the erase, write and init methods issue register sequences, and ClosePort releases it. Every
 * uint result is a method-specific flag bit ORed with SensorDriver's error bits, and 0 means
 * success; a failed write during PageErase, for example, returns 0x2000 | 0x10 = 0x2010. While no
 * driver is open, each method returns only its flag. chipType, set by SetChipType, lengthens the
 * waits after erase and program on FPGA targets.
 */
using System;
using System.Threading;
using Tg2Register;
using SensorClass;

namespace FlashFunc
{
    public class FlashDrv
    {
        /// <summary>
        /// Table of three-byte entries run by WriteInitialCodes. Each entry's bytes are read
        /// through InitialCodesIndex positions as bank, value and code type. Only SetInitialCode
        /// replaces it, and only after validation.
        /// </summary>
        private Byte[][] initialCodes;
        private bool isOpened = false;
        private SensorDriver driver = null;
        private uint slaveId = 0;
        private int chipType = ChipType.REAL_CHIP;
        private int i2cSpi = -1;       //0 for i2c, 1 for spi
        public FlashDrv()
        {
            initialCodes = new Byte[][] {   new Byte[]{0x7F, 0x00, 0x00},
                                            new Byte[]{0x0B, 0x01, 0x00},
                                            new Byte[]{0x7F, 0x04, 0x00},
                                            new Byte[]{0x4F, 0x00, 0x00},
                                            new Byte[]{0x42, Bank4.FlashCmd.FLASH_EXT_XADR, 0x00},
                                            new Byte[]{0x41, 0x02, 0x00},
                                            new Byte[]{0x41, 0x00, 0x00},
                                            new Byte[]{0x4F, 0x00, 0x00},
                                            new Byte[]{0x42, 0x98, 0x00},
                                            new Byte[]{0x41, 0x02, 0x00},
                                            new Byte[]{0x41, 0x00, 0x00},
                                        };
        }

        /// <summary>
        /// Copies the input into fresh three-byte rows and adopts the copy only if every row has
        /// exactly three bytes, returning 0. Otherwise initialCodes stays as it was and 1 is
        /// returned. A null table or null row throws inside the try and also yields 1. Because the
        /// rows are copied, later edits to the caller's arrays have no effect.
        /// </summary>
        private int SetInitialCode(Byte[][] initialCodeIn)
        {
            int retValue = 0;
            int ret = 1;
            try
            {
                int initialCodeLen = initialCodeIn.Length;
                Byte[][] tempInitialCodes = new Byte[initialCodeLen][];
                for (retValue =0; retValue < initialCodeLen; retValue++)
                {
                    tempInitialCodes[retValue] = new Byte[3];
                    if (initialCodeIn[retValue].Length != 3)
                    {
                        break;
                    }
                    Array.Copy(initialCodeIn[retValue], 0, tempInitialCodes[retValue], 0, 3);
                }
                if (retValue == initialCodeLen)
                {
                    initialCodes = tempInitialCodes;
                    ret = 0;
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Writes 0x6 to register 127, then value to register 0x74, pausing 1 ms after each. Any
        /// failed write returns 0x10000 ORed with the driver's error bits.
        /// </summary>
        public uint seti2cgelich(uint value)
        {
            uint retValue = 0;
            uint tmpValue = 0x10000;
            if (driver == null)
            {
                return tmpValue;
            }
            if ((retValue = driver.WriteRegister(127, 0x6)) == 0)
                Thread.Sleep(1);
            else
                goto errorOccurred;
            if ((retValue = driver.WriteRegister(0x74, value)) == 0)
                Thread.Sleep(1);
            else
                goto errorOccurred;
            tmpValue = 0;
            errorOccurred:
            return tmpValue | retValue;

        }

        /// <summary>
        /// Any value other than ChipType.FPGA is treated as a real chip.
        /// </summary>
        public void SetChipType(int chipTypeIn)
        {
            chipType = (chipTypeIn == ChipType.FPGA) ? ChipType.FPGA : ChipType.REAL_CHIP;
        }

        /// <summary>
        /// Returns 0x400 without touching an existing driver, so ClosePort must come first before
        /// reopening. After a successful Open the code waits 500 ms before setting the slave ID,
        /// and it remembers the bus choice for SetSpeed. On failure the driver is closed and
        /// dropped, giving 0x400 | 0x02 = 0x402.
        /// </summary>
        public uint OpenPort(int i2cSpiIn, uint slaveIdIn)
        {
            uint retValue = 0;
            uint tmpValue = 0x400;
            if (driver != null)
            {
                return (tmpValue | retValue);
            }
            if (driver == null)
            {
                driver = new SensorDriver();
                if ((retValue = driver.Open(30, 30, 8, i2cSpiIn)) == 0)
                {
                    Thread.Sleep(500);
                    driver.SetSlaveID(slaveIdIn);
                    slaveId = slaveIdIn;
                    i2cSpi = i2cSpiIn;
                    isOpened = true;
                    tmpValue = 0;
                }
                else
                {
                    driver.Close();
                    driver = null;
                    isOpened = false;
                    tmpValue = 0x400;
                }

            }
            return (tmpValue | retValue);
        }

        /// <summary>
        /// If Close fails the driver is kept, so a later ClosePort can retry; the result is then
        /// 0x800 | 0x04 = 0x804.
        /// </summary>
        public uint ClosePort()
        {
            uint retValue = 0;
            uint tmpValue = 0x800;
            if (driver == null)
                return (tmpValue | retValue);
            if ((retValue = driver.Close()) == 0)
            {
                driver = null;
                isOpened = false;
                tmpValue = 0;
            }
            return (tmpValue | retValue);
        }

        public uint GetBcdValue(ref short bcd)
        {
            uint retValue = 0;
            uint tmpValue = 0x80000;
            if (driver == null)
                return (tmpValue | retValue);
            bcd = driver.GetUsbBcd();
            tmpValue = 0;
            return (tmpValue | retValue);
        }

        /// <summary>
        /// i2cSpi 0 sends the I2C speed command and 1 sends the SPI one.
        /// </summary>
        public uint SetSpeed(uint speed)
        {
            uint retValue = 0;
            uint tmpValue = 0x40000;
            if (driver == null)
                return (tmpValue | retValue);
            if (i2cSpi == 0)
                driver.SendControlVenderCommand_I2C_Speed(speed);
            else if (i2cSpi == 1)
                driver.SendControlVenderCommand_SPI_Speed(speed);

            tmpValue = 0;
            return (tmpValue | retValue);
        }

        /// <summary>
        /// Reads registers 0 and 1 after writing 0 to register 127, and combines them with register
        /// 1 as the high byte: 0x85 and 0x76 give 0x7685. Only 0x7680 and 0x7685 clear the flag;
        /// any other value returns 0x20000 with no driver bits.
        /// </summary>
        public uint CheckHWID(uint hwidIn)
        {
            uint retValue = 0;
            uint tmpValue = 0x20000;
            uint[] hwid_tmp =  new uint[2];
            uint hwid_value = 0;
            if (driver == null)
                return (tmpValue | retValue);
            if ((retValue = driver.WriteRegister(127, 0)) != 0)
                goto errorOccured;
            if ((retValue = driver.ReadRegister(0, ref hwid_tmp[0])) != 0)
                goto errorOccured;      
            if ((retValue = driver.ReadRegister(1, ref hwid_tmp[1])) != 0)
                goto errorOccured;
            hwid_value = ((hwid_tmp[1] << 8) + hwid_tmp[0]);
            if ( hwid_value == 0x7680 || hwid_value == 0x7685)
                tmpValue = 0;
            errorOccured:
            return (tmpValue | retValue);
        }

        /// <summary>
        /// Runs initialCodes in order. Type 0 writes the value field to the register address held
        /// in the bank field. Type 1 sleeps (value &lt;&lt; 8) | bank milliseconds, so value 0x01
        /// with bank 0xF4 waits 500 ms and logs "DL 0x01F4"; other types are skipped. Each step is
        /// appended to the log on a new line, so the text starts with a newline. The log is
        /// returned even when a write fails, and then it ends with the failed entry.
        /// </summary>
        public uint WriteInitialCodes(ref String writeCommands)
        {
            uint retValue = 0;
            uint tmpValue = 0x1000;
            Byte bank = 0;
            uint codeValue = 0;
            Byte codeType = 0;  //0 for bank codes, 1 for delay
            int initialCodesLength = initialCodes.Length;
            String tmpString = "";
            if (driver == null)
                return (tmpValue | retValue);
            for (int i = 0; i < initialCodesLength; i++)
            {
                bank = initialCodes[i][(int)InitialCodesIndex.BANK];
                codeValue = initialCodes[i][(int)InitialCodesIndex.REGISTER_VALUE];
                codeType = initialCodes[i][(int)InitialCodesIndex.CODE_TYPE];
                switch (codeType)
                {
                    case 0:
                        tmpString = String.Format("{0}\n{1:X2} {2:X2}", tmpString, bank, codeValue);
                        if ((retValue = driver.WriteRegister(bank, codeValue)) != 0)
                            goto errorOccured;
                        
                        break;
                    case 1:
                        tmpString = String.Format("{0}\nDL 0x{1:X4}", tmpString, (initialCodes[i][(int)InitialCodesIndex.REGISTER_VALUE] << 8) | initialCodes[i][(int)InitialCodesIndex.BANK]);
                        Thread.Sleep((initialCodes[i][(int)InitialCodesIndex.REGISTER_VALUE] << 8) | initialCodes[i][(int)InitialCodesIndex.BANK]);
                        break;
                }
            }
            tmpValue = 0;
            errorOccured:
            writeCommands = tmpString;
            return (tmpValue | retValue);
        }

        /// <summary>
        /// Returns 0x1000 and leaves msg alone if no driver is open or the table is rejected.
        /// Otherwise the new table replaces the old one before it runs.
        /// </summary>
        public uint WriteInitialCodes(Byte[][] initialCodeIn, ref String msg)
        {
            uint returnCode = 0x1000;
            if (driver == null)
                return returnCode;
            if (SetInitialCode(initialCodeIn) != 0)
                return returnCode;
            returnCode = WriteInitialCodes(ref msg);
            return returnCode;
            
        }

        /// <summary>
        /// Erase sequence: register 127 is set to 4, the command goes to IDLE, and the page address
        /// is split into low and high bytes (page 0x123 gives 0x23 and 0x01). Then PAGE_ERASE is
        /// issued, followed by a 150 ms wait (200 ms on FPGA) and IDLE again. A failure stops the
        /// sequence where it is, leaving the command register as last written.
        /// </summary>
        public uint PageErase(int page)
        {
            uint retValue = 0;
            uint tmpValue = 0x2000;
            if (driver == null)
                return (tmpValue | retValue);
            if ((retValue = driver.WriteRegister(127, 4)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_PAGE_ADDR, (uint)(page & 0xFF))) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_PAGE_HADDR, (uint)((page >> 8) & 0xFF))) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.PAGE_ERASE)) != 0)
                goto errorOccured;
            if(chipType == ChipType.FPGA)
                Thread.Sleep(200);
            else
                Thread.Sleep(150);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            tmpValue = 0;
            errorOccured:
            return (tmpValue | retValue);
        }   

        /// <summary>
        /// Same shape as PageErase but with MASS_ERASE, after writing 0 to the page address and 199
        /// to register 0x05. The wait is 150 ms, or 1000 ms on FPGA.
        /// </summary>
        public uint MassErase()
        {
            uint retValue = 0;
            uint tmpValue = 0x4000;
            if (driver == null)
                return (tmpValue | retValue);
            if ((retValue = driver.WriteRegister(127, 4)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_PAGE_ADDR, 0x00)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(0x05, 199)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.MASS_ERASE)) != 0)
                goto errorOccured;
            if (chipType == ChipType.FPGA)
                Thread.Sleep(1000);
            else
                Thread.Sleep(150);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            tmpValue = 0;
            errorOccured:
            return (tmpValue | retValue);
        }
        /// <summary>
        /// Loads the page buffer, then programs it. FILL_SRAM is issued, and register 127 is
        /// switched to 0x0F for the data burst at address 0. It then goes back to 4 for IDLE, the
        /// page address, PROGRAM and a 150 ms wait (300 ms on FPGA) before IDLE. length bytes are
        /// read from data, so data must hold at least that many.
        /// </summary>
        public uint WriteSinglePage(Byte[] data, int length, int page)
        {
            uint retValue = 0;
            uint tmpValue = 0x8000;
            if (driver == null)
                return (tmpValue | retValue);
            
            if ((retValue = driver.WriteRegister(127, 4)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.FILL_SRAM)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(127, 0x0F)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegisters(0x00, data, (uint)length)) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(127, 4)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_PAGE_ADDR, (uint)page )) != 0)
                goto errorOccured;
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_PAGE_HADDR, (uint)((page >> 8) & 0xFF))) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.PROGRAM)) != 0)
                goto errorOccured;
            Thread.Sleep(1);
            if (chipType == ChipType.FPGA)
                Thread.Sleep(300);
            else
                Thread.Sleep(150);
            if ((retValue = driver.WriteRegister(Bank4.R_FLASH_CMD, Bank4.FlashCmd.IDLE)) != 0)
                goto errorOccured;
            tmpValue = 0;
            errorOccured:
            return (tmpValue | retValue);
        }

        

    }
}
