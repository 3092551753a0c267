/*
 * Parses a key=value text file of capture-interface settings into a packed byte array. Load reads
 * it line by line, strips // comments and splits on '='. For each recognised key it writes an enum
 * code or a number into a fixed slot of a 100-byte scratch array, with 16-bit numbers taking two
 * slots high byte first, and adds the bytes that key accounts for to tokencount. The result is the
 * first tokencount bytes of that array. Slots line up with keys only when every earlier key is
 * present once; a complete file with each key once gives 17 bytes, slots 0 to 16.
 */
using System.IO;
using System;
using System.Text.RegularExpressions;
namespace Verification.Common
{
    class Cx3Reader
    {
        /// <summary>
        /// Requires the value to start with a digit, so leading spaces or signs are rejected before
        /// parsing.
        /// </summary>
        Regex regex = new Regex(@"^([0-9])+");   //for number
        Regex regex2 = new Regex(@"^([A-Za-z0-9_])+.asc");   //for display signal chart
        /// <summary>
        /// Lines from ReadLine hold no newline, so in practice only '=' splits them.
        /// </summary>
        char[] charSeparators = new char[] { '=', '\n' };

        public Cx3Reader()
        {

        }

        /// <summary>
        /// Returns the packed settings, or null after a console message when the file cannot be
        /// opened.
        /// </summary>
        public byte[] Load(string filename)
        {
            int tokencount = 0;
            byte[] localparam = new byte[100];

            TextReader textReader;
            try
            {
                textReader = new StreamReader(filename);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(".cx3 file not found");
                return null;
            }
            while (true)
            {

                string tmpRead = textReader.ReadLine();
                if (tmpRead == null)
                {
                    break;
                }

                //주석 지우기
                int idx = tmpRead.IndexOf(@"//");
                // Everything from the first "//" on is dropped, so a line holding only a comment
                // becomes empty and is skipped below.
                if (idx != -1)
                    tmpRead = tmpRead.Substring(0, idx);

                string[] tokens = tmpRead.Split(charSeparators);

                // A line is blank when every token is empty, for example "" or a line that was
                // only a comment.
                bool isEmpty = true;
                foreach (string item in tokens)
                {
                    if (item.Length != 0)
                    {
                        isEmpty = false;
                        break;
                    }
                }

                if (isEmpty)
                {
                    continue;
                }

                // Only lines with exactly one '=' are used: "a=b=c" gives 3 tokens and is reported
                // and skipped. Keys and values are not trimmed, so "dataFormat = RAW8" matches no
                // key.
                if (tokens.Length != 2)
                {
                    System.Console.WriteLine(string.Format("Invalid file format : {0}", tokens.Length));
                    continue;
                }


                // An unrecognised format name leaves slot 0 at zero, the same code as RAW8, but
                // still counts one byte.
                if (tokens[0].Equals("dataFormat"))
                {
                    if (tokens[1].Equals("RAW8")) localparam[0] = 0x00;
                    else if (tokens[1].Equals("RAW10")) localparam[0] = 0x01;
                    else if (tokens[1].Equals("RAW12")) localparam[0] = 0x02;
                    else if (tokens[1].Equals("RAW14")) localparam[0] = 0x08;
                    else if (tokens[1].Equals("RGB888")) localparam[0] = 0x03;
                    else if (tokens[1].Equals("RGB666_0")) localparam[0] = 0x04;
                    else if (tokens[1].Equals("RGB666_1")) localparam[0] = 0x14;
                    else if (tokens[1].Equals("RGB565_0")) localparam[0] = 0x05;
                    else if (tokens[1].Equals("RGB565_1")) localparam[0] = 0x15;
                    else if (tokens[1].Equals("RGB565_2")) localparam[0] = 0x25;
                    else if (tokens[1].Equals("YUV422_8_0")) localparam[0] = 0x06;
                    else if (tokens[1].Equals("YUV422_8_1")) localparam[0] = 0x16;
                    else if (tokens[1].Equals("YUV422_8_2")) localparam[0] = 0x26;
                    else if (tokens[1].Equals("YUV422_10")) localparam[0] = 0x09;
                    tokencount++;
                }

                else if (tokens[0].Equals("numDataLanes"))
                {
                    byte value;
                    if (regex.IsMatch(tokens[1]) && byte.TryParse(tokens[1], out value))
                    {
                        // Values above 255 or with trailing characters leave the slot at zero.
                        localparam[1] = value;
                    }
                    tokencount++;
                }
                else if (tokens[0].Equals("pllPrd"))
                {
                    byte value;
                    if (regex.IsMatch(tokens[1]) && byte.TryParse(tokens[1], out value))
                    {
                        localparam[2] = value;
                    }
                    tokencount++;
                }
                else if (tokens[0].Equals("pllFbd"))
                {
                    UInt32 value;
                    // 16-bit values are stored high byte first: hResolution 1920 (0x0780) puts
                    // 0x07 in slot 11 and 0x80 in slot 12. Anything above 65535 keeps only its low
                    // 16 bits.
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        localparam[3] = (byte)(value >> 8);
                        localparam[4] = (byte)(value);
                    }
                    // Two-slot keys add 2 to the count even when the value fails to parse, leaving
                    // both slots at zero.
                    tokencount += 2;
                }
                else if (tokens[0].Equals("pllFrs"))
                {
                    if (tokens[1].Equals("FRS_500_1000M")) localparam[5] = 0x00;
                    else if (tokens[1].Equals("FRS_250_500M")) localparam[5] = 0x01;
                    else if (tokens[1].Equals("FRS_125_250M")) localparam[5] = 0x02;
                    else if (tokens[1].Equals("FRS_63_125M")) localparam[5] = 0x03;
                    tokencount++;
                }
                else if (tokens[0].Equals("csiRxClkDiv"))
                {
                    if (tokens[1].Equals("DIV_8")) localparam[6] = 0x00;
                    else if (tokens[1].Equals("DIV_4")) localparam[6] = 0x01;
                    else if (tokens[1].Equals("DIV_2")) localparam[6] = 0x02;
                    tokencount++;
                }
                else if (tokens[0].Equals("parClkDiv"))
                {
                    if (tokens[1].Equals("DIV_8")) localparam[7] = 0x00;
                    else if (tokens[1].Equals("DIV_4")) localparam[7] = 0x01;
                    else if (tokens[1].Equals("DIV_2")) localparam[7] = 0x02;
                    tokencount++;
                }
                else if (tokens[0].Equals("mclkCtl"))
                {
                    UInt32 value;
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        localparam[8] = (byte)(value >> 8);
                        localparam[9] = (byte)(value);
                    }
                    tokencount += 2;

                }
                else if (tokens[0].Equals("mClkRefDiv"))
                {
                    if (tokens[1].Equals("DIV_8")) localparam[10] = 0x00;
                    else if (tokens[1].Equals("DIV_4")) localparam[10] = 0x01;
                    else if (tokens[1].Equals("DIV_2")) localparam[10] = 0x02;
                    tokencount++;
                }
                else if (tokens[0].Equals("hResolution"))
                {
                    UInt32 value;
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        localparam[11] = (byte)(value >> 8);
                        localparam[12] = (byte)(value);
                    }
                    tokencount += 2;

                }
                else if (tokens[0].Equals("fifoDelay"))
                {
                    UInt32 value;
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        localparam[13] = (byte)(value >> 8);
                        localparam[14] = (byte)(value);
                    }
                    tokencount += 2;

                }
                else if (tokens[0].Equals("phyTimeDelay"))
                {
                    UInt32 value;
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        // Only the low byte is kept, so 300 is stored as 44.
                        localparam[15] = (byte)(value);
                    }
                    tokencount++;

                }
                else if (tokens[0].Equals("sensorInputBpp"))
                {
                    UInt32 value;
                    if (regex.IsMatch(tokens[1]) && UInt32.TryParse(tokens[1], out value))
                    {
                        localparam[16] = (byte)(value);
                    }
                    tokencount++;

                }
            }
            // The reader is closed only on this path.
            textReader.Close();
            // The copy keeps slots 0 to tokencount-1 by position, not by the keys that were read.
            // A file with only hResolution gives tokencount 2 and returns slots 0 and 1 (both
            // zero), without its value in slots 11 and 12. A key that appears twice counts twice.
            byte[] localdata = new byte[tokencount];
            Array.Copy(localparam, localdata, tokencount);
            return localdata;
        }

    }
}
