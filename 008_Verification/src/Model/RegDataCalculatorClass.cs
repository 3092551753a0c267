/*
 * Decodes register and firmware values: 16-bit two's-complement readings scaled by a divisor;
 * sign-magnitude integers and a fixed-point number spread over byte-per-word arrays; and an 8x8
 * temperature grid remapped for sensor orientation. The methods keep no state between calls.
 */
using System;

namespace Verification.Model
{
    internal class RegDataCalculatorClass
    {
        /// <summary>
        /// Because input is already a signed Int16, both branches give input/div: 0x0190 with a div
        /// of 16 gives 25.0, and -32 gives -2.0.
        /// </summary>
        public float Calc16Bit2sComplement(Int16 input, double div)
        {
            if ((input & 0x8000) == 0)
                return (float)(input / div);
            else
                return (float)((Int16)(input - 0xFFFF - 1) / div);


        }
        /// <summary>
        /// Sign-magnitude fixed point over four little-endian bytes: bit 7 of data[3] is the sign,
        /// and the other 31 bits are the magnitude in units of 1/32. For example, {0x40,0,0,0x80}
        /// gives -2.0. An exception from a short array is caught, and 0 is returned.
        /// </summary>
        public double parseFW4ByteFloat(UInt32[] data)
        {
            double value = 0;
            try
            {
                bool isNegative = ((data[3] & 0x80) == 0x80);
                Int64 temp = ((data[3] & 0x7F) << 24) + ((data[2] & 0xFF) << 16) + ((data[1] & 0xFF) << 8) + (data[0] & 0xFF);
                value = temp / 32.0;
                if (isNegative) value = -1 * value;
            }
            catch
            {
            }

            return value;
        }
        /// <summary>
        /// Sign-magnitude over two bytes, with bit 7 of data[1] as the sign: {0x10,0x81} gives
        /// -272. A short array returns 0.
        /// </summary>
        public int parseFW2ByteInt(UInt32[] data)
        {
            int value = 0;
            try
            {
                bool isNegative = ((data[1] & 0x80) == 0x80);
                int temp = (int)(((data[1] & 0x7F) << 8) + (data[0] & 0xFF));
                value = temp;
                if (isNegative) value = -1 * value;
            }
            catch
            {
            }

            return value;
        }
        /// <summary>
        /// Bit 7 is the sign and bits 0-6 are the magnitude, with higher bits ignored: 0x85 gives
        /// -5, and 0x80 gives 0.
        /// </summary>
        public int parseFW1ByteInt(UInt32 data)
        {
            int value = 0;
            try
            {
                bool isNegative = ((data & 0x80) == 0x80);
                int temp = (int)(data & 0x7F);
                value = temp;
                if (isNegative) value = -1 * value;
            }
            catch
            {
            }

            return value;
        }

        /// <summary>
        /// Builds 64 signed 16-bit values from low/high byte pairs, 32 from each input array (each
        /// array needs 64 words). Each value is divided by 16 and written into TempValue according
        /// to orient: 0 reverses the order, 2 keeps it, 1 sends row r, column c to row 7-c, column
        /// r, and 3 sends it to row c, column 7-r. Example for orient 1: index 1 (row 0, column 1)
        /// lands at index 48.
        /// </summary>
        public void ParseToData(float[] TempValue, UInt32[] To_0_31, UInt32[] To_32_63, int orient)
        {
            int i = 0, rownum = 0, colnum = 0;
            int squareNum = 8;
            int pixelNum = squareNum * squareNum;
            Int16[] PTATValueBy16 = new Int16[64];

            for (i = 0; i < (pixelNum >> 1); i++)
            {
                PTATValueBy16[i] = (Int16)((To_0_31[i * 2 + 0]) | (To_0_31[i * 2 + 1] << 8));
            }
            for (i = 0; i < (pixelNum >> 1); i++)
            {
                PTATValueBy16[i + (pixelNum >> 1)] =
                    (Int16)((To_32_63[i * 2 + 0]) | (To_32_63[i * 2 + 1] << 8));
            }

            for (i = 0; i < pixelNum; i++)
            {
                switch (orient)
                {
                    case 0:
                        TempValue[pixelNum - i - 1] = Calc16Bit2sComplement(PTATValueBy16[i], 16f);
                        break;
                    case 1:
                        rownum = i / squareNum;
                        colnum = i % squareNum;
                        TempValue[((squareNum - 1) - colnum) * squareNum + rownum] = Calc16Bit2sComplement(PTATValueBy16[i], 16f);
                        break;
                    case 2:
                        TempValue[i] = Calc16Bit2sComplement(PTATValueBy16[i], 16f);
                        break;
                    case 3:
                        for (i = 0; i < pixelNum; i++)
                        {
                            rownum = i / squareNum;
                            colnum = i % squareNum;
                            TempValue[colnum * squareNum + ((squareNum - 1) - rownum)] = Calc16Bit2sComplement(PTATValueBy16[i], 16f);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only orient 0 writes TempValueByRegisters, copying TempValue in reverse order; the other
        /// orient values leave it unchanged.
        /// </summary>
        public void ToDataToLogPOV(float[] TempValue, float[] TempValueByRegisters, int orient)
        {
            int i = 0;
            int squareNum = 8;
            int pixelNum = squareNum * squareNum;
            UInt16[] PTATValueBy16 = new UInt16[64];

            for (i = 0; i < pixelNum; i++)
            {
                switch (orient)
                {
                    case 0:
                        TempValueByRegisters[pixelNum - i - 1] = TempValue[i];
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                }
            }
        }



    }
}
