/*
 * Converts enum values to and from their member names, and holds the program's constant sets as
 * nested enums: bank addresses, number bases for radio buttons, command, report and usage
 * identifiers, and touchpad kinds. Both static converters work on any enum type, including these
 * nested ones.
 */
using System;
using System.Windows.Controls;

namespace CyleRa.Model
{
    class EnumHelper
    {
        //For enum string conversion enum->string as string enum_name
        public static string ConvertEnumToString(Enum eEnum)
        {
            // Returns null for a value that matches no member; where members share a value, as
            // TP_USAGE_ID does with 0x0D, which of their names comes back is not fixed.
            return Enum.GetName(eEnum.GetType(), eEnum);
        }
        public static T ConvertStringToEnum<T>(string value)
        {
            // Parsing is case-sensitive; an unknown name throws ArgumentException, and a numeric
            // string such as "3" parses to that value.
            return (T)Enum.Parse(typeof(T), value);    //It need to assign to variable.
        }

        //Bank Addresses
        public enum DEV_BANK_ADDRESS
        {
            USER_BANK0 = 0x77,
            BANK0 = 0x00,
            BANK1 = 0x01,
            BANK2 = 0x02,
            BANK3 = 0x03,
            BANK4 = 0x04,
            BANK5 = 0x05,
            BANK6 = 0x06,
            BANK7 = 0x07,
        }

        // Base Radio buttons
        public enum BASE_TYPE_RADIO_BTN
        {
            HexRadioButton = 0,
            DecRadioButton,
            BinRadioButton,
            /// <summary>
            /// Implicitly 3, which equals the count of the three real buttons before it.
            /// </summary>
            MaxRadioButton
        };

        public enum TP_COMMAND_ID
        {
            COMMAND_CODE = 0x0305,
            CMD_DEV_TYPE = 0x01AA,
            CMD_VEN_ID = 0x01A0,
            CMD_DEV_ID = 0x01A1,
            CMD_DEV_VER = 0x0102,
        }

        public enum TP_REPORT_ID
        {
            RID_COMMAND_RW = 0x0D,
            RID_BURST_RW = 0x41,
            RID_SYST_REG_RW = 0x42,
            RID_USER_REG_RW = 0x43,
        }

        public enum TP_USAGE_ID
        {
            TP_USAGE_PAGE = 0xFF00,
            TP_USAGE = 0x01,
            TP_VEN_USAGE_PAGE = 0x0D,
            TP_VEN_USAGE = 0x05,
            TP_VEN2_USAGE_PAGE = 0x0D,
            TP_VEN2_USAGE = 0x0E,

            //For MS Precision Touchpad
            TP_VEN3_USAGE_PAGE = 0x01,
            TP_VEN3_USAGE = 0x02,
        }

        // 20211110 add
        public enum PXI_TOUCHPAD_TPYE
        {
            PXI_CLICKPAD = 0,
            /// <summary>
            /// Values follow declaration order from 0, so PXI_FORCEPAD_PEN is 7; inserting a member
            /// shifts every later value.
            /// </summary>
            PXI_NORMALPAD,
            PXI_FORCEPAD,
            PXI_LIGHTINGPAD_NUMBERPAD,
            //20220705 add for CFP
            PXI_CLICKPAD_FP,
            PXI_CLICKPAD_LED,
            PXI_CLICKPAD_PEN,
            PXI_FORCEPAD_PEN,
        };
    }
}
