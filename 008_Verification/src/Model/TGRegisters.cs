/*
 * Register addresses for the sensor, grouped by bank: bank 0 addresses sit at the top level, and
 * the nested classes hold addresses in banks 11 and 13. DataReaderClass reads status from
 * R_INTO_STATUS or R_OP_HOST_EVENT. It writes requests to R_OP_HOST_REQ, with parameters in
 * R_OP_HOST_PARA through R_OP_HOST_PARA1_REG, and burst-reads payloads from R_RPT_SRAM_DATA_REG.
 */
using Verification.ViewModels;
using CommonTool;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using Verification.Common;
using System.Xml.Serialization;
using System.Windows.Interop;

namespace Verification.Model
{
    internal class TGRegisters
    {
        public const byte Bank0 = 0x00;
        public const byte Bank11 = 0x0B;
        public const byte Bank13 = 0x0D;
        #region bank0 registers      

        public const byte R_PART_ID_LSB = 0x00;
        public const byte R_PART_ID_MSB = 0x01;
        public const byte R_FW_POWER_ON_READY_0 = 0x03;
        public const byte R_INTO_STATUS = 0x04;
        public const byte R_CPU_RESET_ENL = 0x0a;//MDR_Debug
        public const byte R_RPT_SRAM_DATA_REG = 0x0f;
        public const byte R_OP_MODE_HOST = 0x10;
        public const byte R_OP_Mode_Active = 0x14;
        public const byte R_FW_Version = 0x15;//only 0x15 valid
        public const byte R_FW_Version_index = 0x17;
        public const byte R_OP_HOST_REQ = 0x21;
        public const byte R_OP_HOST_PARA = 0x22;
        public const byte R_OP_HOST_PARA0_REG = 0x23;
        public const byte R_OP_HOST_PARA1_REG = 0x24;
        /// <summary>
        /// T_INDEX_LOW_BYTE_REG and T_INDEX_HIGH_BYTE_REG share 0x23 and 0x24 with
        /// R_OP_HOST_PARA0_REG and R_OP_HOST_PARA1_REG, the pair SetJPEGparameter writes.
        /// </summary>
        public const byte T_INDEX_LOW_BYTE_REG = 0x23;
        public const byte T_INDEX_HIGH_BYTE_REG = 0x24;
        public const byte R_JPEG_QUALITY = 0x69;
        public const byte R_OP_PERSON_CLASSIFY_THD_REG = 0x6b;


        public const byte R_OP_JPEG_TRIGGER = 0x50;
        public const byte R_OP_HOST_EVENT = 0x74;
        public const byte R_OP_SENSOR_SELECT = 0x75;
        public const byte R_FW_OPTION = 0x77;
        public const byte R_FW_OPTION2 = 0x78;
        public const byte R_MS_OPTION = 0x7d;
        public const byte BANK_SEL = 0x7f;
        /// <summary>
        /// Same address as R_FW_OPTION.
        /// </summary>
        public const byte R_FW_OPTION_JPEG_Header_En = 0x77;
        //bank0 registers end
        #endregion bank0 registers



        public class Bank11Register
        {
            public const byte R_Manual_CCM_Saturation = 0x3B;

        }
        public class Bank13Register
        {
            public const byte R_CONV10_Dwise_Output_Data_Float = 0x38;
        }






    }


}
