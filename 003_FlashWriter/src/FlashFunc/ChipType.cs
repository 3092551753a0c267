namespace FlashFunc
{
    /// <summary>
    /// Only the constants are used. FlashDrv.SetChipType maps any value other than FPGA to
    /// REAL_CHIP.
    /// </summary>
    public class ChipType
    {
        public const int REAL_CHIP = 0x00;
        public const int FPGA = 0x01;
        private int type = REAL_CHIP;     // 0 means realchip, 1 means fpga chip
    }
} 
